// Stand-in for Jotunn.Extensions.ConfigFileExtensions.BindConfigInOrder: binds a setting so that
// settings windows show it in the order it was bound. With sectionOrder its section is numbered by
// the order sections were first bound ("1 - General Settings"); with settingOrder it gets an
// Order tag counting down within its section; synced marks it admin-only (server-synchronised) in
// a ConfigurationManagerAttributes tag.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx.Configuration;
using Jotunn.Configs;

namespace Jotunn.Extensions
{
    public static partial class ConfigFileExtensions
    {
        internal sealed partial class BindOrder
        {
            public readonly List<string> Sections = new List<string>();
            public readonly Dictionary<string, int> SettingsInSection = new Dictionary<string, int>();
        }

        private static readonly ConditionalWeakTable<ConfigFile, BindOrder> Orders = new ConditionalWeakTable<ConfigFile, BindOrder>();

        public static ConfigEntry<T> BindConfigInOrder<T>(
            this ConfigFile config,
            string section,
            string name,
            T value,
            string description,
            bool synced = true,
            bool sectionOrder = true,
            bool settingOrder = true,
            AcceptableValueBase acceptableValues = null,
            ConfigurationManagerAttributes configAttributes = null)
        {
            var order = Orders.GetOrCreateValue(config);
            int sectionIndex = order.Sections.IndexOf(section);
            if (sectionIndex < 0)
            {
                order.Sections.Add(section);
                sectionIndex = order.Sections.Count - 1;
            }
            string boundSection = sectionOrder ? $"{sectionIndex + 1} - {section}" : section;

            order.SettingsInSection.TryGetValue(boundSection, out int count);
            order.SettingsInSection[boundSection] = count + 1;

            var attributes = configAttributes ?? new ConfigurationManagerAttributes();
            attributes.IsAdminOnly = synced;
            if (settingOrder) attributes.Order = -count;

            return config.Bind(boundSection, name, value, new ConfigDescription(description, acceptableValues, attributes));
        }
    }
}
