// Stand-in for the Unity engine's AssetBundle. The real bundles are binary; this one reads the
// project's placeholder text format, one instruction a line (# comments, blank lines ignored):
//   asset <Type> <name>                start an asset (GameObject, Sprite, Texture2D, Material,
//                                      Mesh, AudioClip, TextAsset or a ScriptableObject type)
//   object <path>                      child GameObject at path a/b/c under the asset's root
//   component <path> <Type>            add a component (path "." = the root)
//   set <path> <Type> <a.b.c> = <value> set a field/property (any visibility), through nested
//                                      objects; for a ScriptableObject asset: path "." and Type "-"
// Values: numbers, true/false, strings (rest of line, optional quotes), enum names (A|B for
// flags), @name (another asset of the bundle), null, (x,y,z[,w]) vectors/colours/rotations,
// [v, v, ...] arrays or lists. Types are found by simple or full name in every loaded assembly.
// GameObject assets are prefabs: not in the scene, no Awake/Update until instantiated.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public partial class AssetBundle : Object
    {
        public static readonly List<AssetBundle> Loaded = new List<AssetBundle>();
        public List<Object> u_assets = new List<Object>();

        /// <summary>
        /// A bundle loaded from memory or from a stream gets an empty name here, while Unity's
        /// bundle carries the name it was built with.
        /// </summary>
        public static AssetBundle LoadFromMemory(byte[] binary) => binary == null ? null : Parse(Encoding.UTF8.GetString(binary), "");
        public static AssetBundle LoadFromStream(Stream stream)
        {
            if (stream == null) return null;
            using var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, true);
            return Parse(reader.ReadToEnd(), "");
        }

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
        public Object LoadAsset(string name, Type type)
        {
            // A null or empty name gives null here, whereas Unity throws an ArgumentException.
            if (string.IsNullOrEmpty(name)) return null;
            string shortName = Path.GetFileNameWithoutExtension(name);
            foreach (bool exact in new[] { true, false })
                foreach (Object asset in u_assets)
                {
                    if (exact ? asset.name != name : !string.Equals(asset.name, shortName, StringComparison.OrdinalIgnoreCase)) continue;
                    Object found = AsType(asset, type);
                    if (found != null) return found;
                }
            return null;
        }
        public T[] LoadAllAssets<T>() where T : Object => u_assets.Select(a => AsType(a, typeof(T))).Where(a => a != null).Cast<T>().ToArray();

        public static Object AsType(Object asset, Type type)
        {
            if (type.IsInstanceOfType(asset)) return asset;
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }

        // ---- the placeholder format ----
        public static AssetBundle Parse(string text, string bundleName)
        {
            var bundle = new AssetBundle { name = bundleName };
            var sets = new List<(Object asset, string path, string type, string member, string value, int line)>();
            Object current = null;
            bool building = Frames.BuildingAssets;
            Frames.BuildingAssets = true;
            try
            {
                string[] lines = text.Replace("\r", "").Split('\n');
                for (int n = 0; n < lines.Length; n++)
                {
                    string line = lines[n].Trim();
                    if (line.Length == 0 || line.StartsWith("#")) continue;
                    string[] w = line.Split((char[])null, 4, StringSplitOptions.RemoveEmptyEntries);
                    // A bad line is logged as a warning and skipped, so the bundle still loads
                    // with whatever the other lines built.
                    try
                    {
                        switch (w[0])
                        {
                            case "asset":
                                current = CreateAsset(w[1], line.Substring(line.IndexOf(w[1], 6) + w[1].Length).Trim());
                                bundle.u_assets.Add(current);
                                break;
                            case "object":
                                Child((GameObject)current, w[1], true);
                                break;
                            case "component":
                                Transform at = Child((GameObject)current, w[1], true);
                                Type ct = FindType(w[2], typeof(Component)) ?? throw new Exception("no component type " + w[2]);
                                at.gameObject.AddComponent(ct);
                                break;
                            case "set":
                                int eq = line.IndexOf('=');
                                string[] head = line.Substring(0, eq).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                                sets.Add((current, head[1], head[2], head[3], line.Substring(eq + 1).Trim(), n + 1));
                                break;
                            default:
                                throw new Exception("unknown instruction " + w[0]);
                        }
                    }
                    catch (Exception e) { Debug.LogWarning($"AssetBundle {bundleName} line {n + 1}: {e.Message}"); }
                }
            }
            finally { Frames.BuildingAssets = building; }

            // Values are set once every asset exists, so @name may point forward.
            foreach (var s in sets)
            {
                try
                {
                    object target;
                    if (s.type == "-") target = s.asset;
                    else
                    {
                        Transform t = Child((GameObject)s.asset, s.path, false) ?? throw new Exception("no object " + s.path);
                        Type ct = FindType(s.type, typeof(Component)) ?? throw new Exception("no component type " + s.type);
                        target = t.gameObject.GetComponent(ct) ?? throw new Exception("no " + s.type + " on " + s.path);
                    }
                    SetPath(target, s.member.Split('.'), 0, s.value, bundle);
                }
                catch (Exception e) { Debug.LogWarning($"AssetBundle {bundleName} line {s.line}: {e.Message}"); }
            }
            // Each parse adds a new bundle, even when the same text was loaded before, whereas
            // Unity refuses to load a bundle whose contents are already loaded and gives null.
            Loaded.Add(bundle);
            return bundle;
        }

        public static Object CreateAsset(string typeName, string name)
        {
            Type type = FindType(typeName, typeof(Object)) ?? throw new Exception("no asset type " + typeName);
            Object o;
            // Textures and sprites built below are always 4 by 4, and every material uses the
            // Standard shader, whatever the real asset would hold.
            if (type == typeof(GameObject)) o = new GameObject(name);
            else if (typeof(ScriptableObject).IsAssignableFrom(type)) o = ScriptableObject.CreateInstance(type);
            else if (type == typeof(Texture2D)) o = new Texture2D(4, 4);
            else if (type == typeof(Sprite)) o = Sprite.Create(new Texture2D(4, 4) { name = name }, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            else if (type == typeof(Material)) o = new Material(Shader.Find("Standard"));
            else o = (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }

        public static Transform Child(GameObject root, string path, bool create)
        {
            Transform t = root.transform;
            if (path == "." || path == "") return t;
            foreach (string part in path.Split('/'))
            {
                Transform next = t.Find(part);
                if (next == null)
                {
                    if (!create) return null;
                    next = new GameObject(part).transform;
                    next.SetParentRaw(t);
                }
                t = next;
            }
            return t;
        }

        public static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();
        public static Type FindType(string name, Type baseType)
        {
            string key = baseType.FullName + ":" + name;
            if (s_types.TryGetValue(key, out var found)) return found;
            var candidates = new List<Type>();
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                candidates.AddRange(types.Where(t => (t.FullName == name || t.Name == name) && baseType.IsAssignableFrom(t)));
            }
            // Prefer an exact full name, then the engine's or the game's (global namespace) type.
            found = candidates.FirstOrDefault(t => t.FullName == name)
                 ?? candidates.FirstOrDefault(t => t.Namespace == "UnityEngine")
                 ?? candidates.FirstOrDefault(t => t.Namespace == null)
                 ?? candidates.FirstOrDefault();
            s_types[key] = found;
            return found;
        }

        public static MemberInfo FindMember(Type type, string name)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null; t = t.BaseType)
            {
                MemberInfo m = (MemberInfo)t.GetField(name, all) ?? t.GetProperty(name, all);
                if (m != null) return m;
            }
            throw new Exception($"no member {name} on {type.Name}");
        }

        public static object SetPath(object target, string[] parts, int i, string raw, AssetBundle bundle)
        {
            MemberInfo m = FindMember(target.GetType(), parts[i]);
            Type mt = m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType;
            object value;
            if (i == parts.Length - 1) value = Convert(raw, mt, bundle);
            else
            {
                object child = Get(m, target) ?? (mt == typeof(string) ? "" : Activator.CreateInstance(mt, true));
                value = SetPath(child, parts, i + 1, raw, bundle);
            }
            if (m is FieldInfo fi) fi.SetValue(target, value); else ((PropertyInfo)m).SetValue(target, value);
            return target;
        }
        public static object Get(MemberInfo m, object target) => m is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)m).GetValue(target);

        public static object Convert(string raw, Type type, AssetBundle bundle)
        {
            raw = raw.Trim();
            if (raw == "null") return null;
            var inv = CultureInfo.InvariantCulture;
            if (type == typeof(string)) return raw.Length >= 2 && raw[0] == '"' && raw[raw.Length - 1] == '"' ? raw.Substring(1, raw.Length - 2) : raw;
            if (raw.StartsWith("@"))
            {
                Object asset = bundle.LoadAsset(raw.Substring(1), typeof(Object)) ?? throw new Exception("no asset " + raw);
                return AsType(asset, type) ?? throw new Exception($"{raw} is not a {type.Name}");
            }
            if (type.IsEnum)
            {
                long bits = 0;
                foreach (string p in raw.Split('|')) bits |= System.Convert.ToInt64(Enum.Parse(type, p.Trim(), true));
                return Enum.ToObject(type, bits);
            }
            if (type == typeof(bool)) return bool.Parse(raw);
            if (type.IsPrimitive || type == typeof(decimal)) return System.Convert.ChangeType(double.Parse(raw, inv), type, inv);
            if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                string inner = raw.Trim('[', ']');
                var items = SplitTop(inner).Select(s => Convert(s, et, bundle)).ToList();
                if (type.IsArray) { var arr = Array.CreateInstance(et, items.Count); for (int k = 0; k < items.Count; k++) arr.SetValue(items[k], k); return arr; }
                var list = (System.Collections.IList)Activator.CreateInstance(type);
                foreach (object o in items) list.Add(o);
                return list;
            }
            if (raw.StartsWith("("))
            {
                float[] v = raw.Trim('(', ')').Split(',').Select(s => float.Parse(s.Trim(), inv)).ToArray();
                float V(int k, float d) => k < v.Length ? v[k] : d;
                if (type == typeof(Vector2)) return new Vector2(V(0, 0), V(1, 0));
                if (type == typeof(Vector3)) return new Vector3(V(0, 0), V(1, 0), V(2, 0));
                if (type == typeof(Color)) return new Color(V(0, 0), V(1, 0), V(2, 0), V(3, 1));
                if (type == typeof(Quaternion)) return v.Length == 4 ? new Quaternion(v[0], v[1], v[2], v[3]) : Quaternion.Euler(V(0, 0), V(1, 0), V(2, 0));
            }
            throw new Exception($"cannot read '{raw}' as {type.Name}");
        }

        // Splits "a, (1,2), [b, c]" at top-level commas.
        public static List<string> SplitTop(string s)
        {
            var parts = new List<string>(); int depth = 0, start = 0;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '(' || c == '[') depth++;
                else if (c == ')' || c == ']') depth--;
                else if (c == ',' && depth == 0) { parts.Add(s.Substring(start, i - start)); start = i + 1; }
            }
            if (s.Substring(start).Trim().Length > 0) parts.Add(s.Substring(start));
            return parts.Select(p => p.Trim()).Where(p => p.Length > 0).ToList();
        }
    }
}
