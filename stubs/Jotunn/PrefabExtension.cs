// Stand-in for Jotunn.PrefabExtension.FixReferences: a mod's prefab may hold placeholder
// references named "JVLmock_<name>" that stand for the game's own assets; each one is replaced by
// the game asset of that type and name. Walks the object's fields (through nested plain objects,
// arrays and lists) and, with recursive, every component of a GameObject and of its children.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Jotunn.Managers;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Jotunn
{
    public static partial class PrefabExtension
    {
        public const string MockPrefix = "JVLmock_";

        public static void FixReferences(this object objectToFix, bool recursive = false)
        {
            if (objectToFix == null) return;
            if (objectToFix is GameObject gameObject)
            {
                var components = recursive ? gameObject.GetComponentsInChildren<Component>(true) : gameObject.GetComponents<Component>();
                foreach (var component in components)
                {
                    if (component != null) FixFields(component, new HashSet<object>(ReferenceEqualityComparer.Instance), 0);
                }
                return;
            }
            FixFields(objectToFix, new HashSet<object>(ReferenceEqualityComparer.Instance), 0);
        }

        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private static void FixFields(object target, HashSet<object> seen, int depth)
        {
            if (target == null || depth > 8 || !seen.Add(target)) return;
            for (var type = target.GetType(); type != null && type != typeof(Object) && type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(Fields | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsLiteral) continue;
                    object value = field.GetValue(target);
                    object fixedValue = FixValue(value, field.FieldType, seen, depth);
                    if (!ReferenceEquals(fixedValue, value)) field.SetValue(target, fixedValue);
                }
            }
        }

        // The value to keep: a mock swapped for the game's asset; arrays, lists and plain objects
        // fixed in place.
        private static object FixValue(object value, Type declared, HashSet<object> seen, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object unityObject:
                    return Resolve(unityObject);
                case string _:
                    return value;
                case IList list when !(value is Array array && array.Rank > 1):
                    for (int i = 0; i < list.Count; i++)
                    {
                        object element = list[i];
                        object fixedElement = FixValue(element, element?.GetType(), seen, depth + 1);
                        if (!ReferenceEquals(fixedElement, element)) list[i] = fixedElement;
                    }
                    return value;
                default:
                    var type = value.GetType();
                    if (!type.IsPrimitive && !type.IsEnum && !type.IsValueType && !(value is Delegate) && type.Namespace?.StartsWith("System") != true)
                        FixFields(value, seen, depth + 1);
                    return value;
            }
        }

        private static Object Resolve(Object candidate)
        {
            if (candidate == null || !candidate.name.StartsWith(MockPrefix, StringComparison.Ordinal)) return candidate;
            string name = candidate.name.Substring(MockPrefix.Length);
            var real = PrefabManager.Cache.GetPrefab(candidate.GetType(), name);
            if (real == null)
            {
                Logger.LogWarning($"Mock {candidate.GetType().Name} '{name}' has no game asset of that name");
                return candidate;
            }
            return real;
        }
    }
}
