// Stand-in for BepInEx.Configuration.TomlTypeConverter: turns setting values into the text
// written in the .cfg file and back (numbers in the invariant culture, enums by name, strings
// with escapes, KeyboardShortcut in its "LeftControl + F6" form).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace BepInEx.Configuration
{
    public partial class TypeConverter
    {
        public Func<object, Type, string> ConvertToString { get; set; }
        public Func<string, Type, object> ConvertToObject { get; set; }
    }

    public static partial class TomlTypeConverter
    {
        private static readonly Dictionary<Type, TypeConverter> Converters = new Dictionary<Type, TypeConverter>
        {
            [typeof(string)] = new TypeConverter { ConvertToString = (o, t) => Escape((string)o), ConvertToObject = (s, t) => Unescape(s) },
            [typeof(bool)] = new TypeConverter { ConvertToString = (o, t) => (bool)o ? "true" : "false", ConvertToObject = (s, t) => bool.Parse(s) },
            [typeof(KeyboardShortcut)] = new TypeConverter
            {
                ConvertToString = (o, t) => ((KeyboardShortcut)o).Serialize(),
                ConvertToObject = (s, t) => KeyboardShortcut.Deserialize(s),
            },
        };

        // Numbers all go through IConvertible with the invariant culture.
        private static readonly HashSet<Type> Numbers = new HashSet<Type>
        {
            typeof(byte), typeof(sbyte), typeof(short), typeof(ushort), typeof(int), typeof(uint),
            typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal),
        };

        public static bool AddConverter(Type type, TypeConverter converter)
        {
            // A null type fails here with a NullReferenceException from CanConvert, and a null
            // converter is stored as given. BepInEx throws ArgumentNullException for either one
            // and logs a warning when it refuses a duplicate.
            if (CanConvert(type)) return false;
            Converters[type] = converter;
            return true;
        }

        public static bool CanConvert(Type type) =>
            type.IsEnum || Numbers.Contains(type) || Converters.ContainsKey(type);

        public static string ConvertToString(object value, Type valueType)
        {
            if (valueType.IsEnum) return value.ToString();
            if (Numbers.Contains(valueType))
                return value is float f ? f.ToString("R", CultureInfo.InvariantCulture)
                    : value is double d ? d.ToString("R", CultureInfo.InvariantCulture)
                    : Convert.ToString(value, CultureInfo.InvariantCulture);
            if (Converters.TryGetValue(valueType, out var converter)) return converter.ConvertToString(value, valueType);
            throw new InvalidOperationException($"Cannot convert from type {valueType}");
        }

        public static object ConvertToValue(string value, Type valueType)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            if (valueType.IsEnum) return Enum.Parse(valueType, value.Trim(), true);
            if (Numbers.Contains(valueType)) return Convert.ChangeType(value.Trim(), valueType, CultureInfo.InvariantCulture);
            if (Converters.TryGetValue(valueType, out var converter)) return converter.ConvertToObject(value, valueType);
            throw new InvalidOperationException($"Cannot convert to type {valueType.Name}");
        }

        public static T ConvertToValue<T>(string value) => (T)ConvertToValue(value, typeof(T));
        public static string ConvertToString<T>(T value) => ConvertToString(value, typeof(T));

        // Keeps a string on its one line: backslashes, line breaks, tabs and quotes are escaped.
        private static string Escape(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            var sb = new StringBuilder(text.Length + 2);
            // Only backslash, line feed, carriage return, tab and double quote are escaped here.
            // BepInEx's Escape also writes \0, \a, \b, \v, \f and \' escapes.
            foreach (char c in text)
            {
                switch (c)
                {
                    case '\\': sb.Append(@"\\"); break;
                    case '\n': sb.Append(@"\n"); break;
                    case '\r': sb.Append(@"\r"); break;
                    case '\t': sb.Append(@"\t"); break;
                    case '"': sb.Append("\\\""); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        private static string Unescape(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            // Values may be written in quotes by hand.
            if (text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"') text = text.Substring(1, text.Length - 2);
            var sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c != '\\' || i + 1 == text.Length) { sb.Append(c); continue; }
                char next = text[++i];
                // Only \n, \r and \t become control characters again in this stub, whereas BepInEx
                // also decodes \0, \a, \b, \v and \f.
                switch (next)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    default: sb.Append(next); break;
                }
            }
            return sb.ToString();
        }
    }
}
