// Stand-in for Unity's Resources folder (prefab descriptors, text assets, .asset settings, placeholder art) and for Instantiate's copying.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Resources
    {
        internal static Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
        static string s_Root;

        // stand-in: the folder Resources.Load reads (default: Resources beside the program)
        public static string Root
        {
            get { return s_Root ?? Path.Combine(AppContext.BaseDirectory, "Resources"); }
            set { s_Root = value; s_Cache.Clear(); }
        }

        internal static string FullPath(string path) { return Path.Combine(Root, path.Trim('/')); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type type)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string key = type.FullName + ":" + path;
            Object o;
            if (s_Cache.TryGetValue(key, out o) && o != null) return o;
            o = LoadUncached(path, type);
            if (o != null) s_Cache[key] = o;
            return o;
        }

        static Object LoadUncached(string path, Type type)
        {
            string full = FullPath(path);
            // Any path asked for as Sprite, Texture2D or Texture yields a new blank 100×100
            // texture, wrapped in a Sprite when a Sprite is asked for, whether or not a file
            // exists there, and the result is then cached by Load; Unity returns null when no such
            // asset is at the path.
            if (type == typeof(Sprite) || type == typeof(Texture2D) || type == typeof(Texture))
            {
                Texture2D tex = new Texture2D(100, 100) { name = Path.GetFileName(path.TrimEnd('/')) };
                return type == typeof(Sprite) ? Sprite.Create(tex, new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f)) : (Object)tex;
            }
            // An AudioClip carrying only the name and path is returned for any path, existing or
            // not; Unity returns null for a clip that is not there.
            if (type == typeof(AudioClip)) return new AudioClip { name = Path.GetFileName(path), m_Path = path };
            bool any = type == typeof(Object);
            if ((any || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) && File.Exists(full + ".prefab"))
            {
                GameObject go = LoadPrefab(path);
                return type == typeof(GameObject) || any ? go : go.GetComponent(type);
            }
            if ((any || typeof(ScriptableObject).IsAssignableFrom(type)) && File.Exists(full + ".asset"))
            {
                return LoadAsset(full + ".asset", any ? null : type);
            }
            if (any || type == typeof(TextAsset))
            {
                // Only .json, .txt and .bytes files load as a TextAsset here, tried in that order;
                // Unity also accepts other text extensions such as .xml, .csv and .html.
                foreach (string ext in new[] { ".json", ".txt", ".bytes" })
                {
                    if (File.Exists(full + ext)) return new TextAsset(File.ReadAllBytes(full + ext)) { name = Path.GetFileName(path) };
                }
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = FullPath(path);
            if (!Directory.Exists(dir)) return new T[0];
            List<T> list = new List<T>();
            string folder = path.Trim('/');
            foreach (string stem in Directory.GetFiles(dir).Where(f => !f.EndsWith(".meta")).Select(Path.GetFileNameWithoutExtension).Distinct().OrderBy(s => s, StringComparer.Ordinal))
            {
                T o = Load<T>(folder.Length > 0 ? folder + "/" + stem : stem);
                if (o != null) list.Add(o);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Nothing is unloaded in this stub and the result is just a new AsyncOperation; Unity
        /// frees the loaded assets that nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

        // .asset: JSON of the ScriptableObject's fields; its type is the file's name unless the JSON says "$type"
        static Object LoadAsset(string file, Type type)
        {
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file)))
            {
                JsonElement t;
                if (type == null)
                {
                    string name = doc.RootElement.TryGetProperty("$type", out t) ? t.GetString() : Path.GetFileNameWithoutExtension(file);
                    type = PrefabLoader.FindType(name);
                    if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type)) return null;
                }
                ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
                so.name = Path.GetFileNameWithoutExtension(file);
                PrefabLoader.SetMembers(so, doc.RootElement, null, file);
                EngineLoop.SendLifecycle(so, "Awake");
                EngineLoop.SendLifecycle(so, "OnEnable");
                return so;
            }
        }

        static GameObject LoadPrefab(string path)
        {
            string key = "prefab:" + path.Trim('/');
            Object cached;
            if (s_Cache.TryGetValue(key, out cached)) return (GameObject)cached;
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(FullPath(path) + ".prefab"), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
            {
                return new PrefabLoader(path).Build(doc.RootElement, key);
            }
        }

        internal static GameObject LoadPrefabAt(string path) { return File.Exists(FullPath(path) + ".prefab") ? LoadPrefab(path) : null; }
    }

    // Reads a prefab descriptor into a GameObject tree that is not in the scene (a prefab asset).
    internal class PrefabLoader
    {
        static Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
        static Type[] s_All;

        string m_Path;
        List<(JsonElement, GameObject)> m_Nodes = new List<(JsonElement, GameObject)>();
        HashSet<(Component, string)> m_Set = new HashSet<(Component, string)>();

        internal PrefabLoader(string path) { m_Path = path; }

        internal static Type FindType(string name)
        {
            Type t;
            if (s_Types.TryGetValue(name, out t)) return t;
            try
            {
                if (!AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "Game")) Assembly.Load("Game");
            }
            catch (IOException)
            {
            }
            if (s_All == null || !s_All.Any(x => x.Name == name)) s_All = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a =>
            {
                try { return a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); }
            }).ToArray();
            t = s_All.FirstOrDefault(x => x.FullName == name) ?? s_All.FirstOrDefault(x => x.Name == name && typeof(Object).IsAssignableFrom(x)) ?? s_All.FirstOrDefault(x => x.Name == name);
            s_Types[name] = t;
            return t;
        }

        internal GameObject Build(JsonElement root, string cacheKey)
        {
            GameObject go = Create(root, null);
            Resources.s_Cache[cacheKey] = go;
            foreach ((JsonElement node, GameObject obj) in m_Nodes)
            {
                JsonElement fields;
                if (node.TryGetProperty("fields", out fields)) SetFields(obj, fields);
            }
            foreach ((JsonElement node, GameObject obj) in m_Nodes) AutoBind(obj);
            return go;
        }

        GameObject Create(JsonElement node, Transform parent)
        {
            JsonElement v;
            GameObject go = new GameObject(node.TryGetProperty("name", out v) ? v.GetString() : "GameObject", false, true);
            if (node.TryGetProperty("tag", out v)) go.tag = v.GetString();
            if (node.TryGetProperty("active", out v)) go.m_ActiveSelf = v.GetBoolean();
            if (parent != null) go.transform.SetParent(parent, false);
            m_Nodes.Add((node, go));
            if (node.TryGetProperty("components", out v))
            {
                foreach (JsonElement c in v.EnumerateArray())
                {
                    Type t = FindType(c.GetString());
                    if (t == null || t.IsAbstract || !typeof(Component).IsAssignableFrom(t)) Debug.LogError(m_Path + ": unknown component type " + c.GetString());
                    else if (!go.m_Components.Any(x => x.GetType() == t)) go.AddComponent(t);
                }
            }
            if (node.TryGetProperty("children", out v))
            {
                foreach (JsonElement c in v.EnumerateArray()) Create(c, go.transform);
            }
            return go;
        }

        void SetFields(GameObject go, JsonElement fields)
        {
            foreach (JsonProperty p in fields.EnumerateObject())
            {
                int dot = p.Name.LastIndexOf('.');
                string typeName = dot < 0 ? null : p.Name.Substring(0, dot), member = p.Name.Substring(dot + 1);
                Component target = null;
                foreach (Component c in go.m_Components)
                {
                    if (typeName == null ? Member(c.GetType(), member) != null : c.GetType().Name == typeName || c.GetType().FullName == typeName) { target = c; break; }
                }
                if (target == null && typeName != null)
                {
                    Type t = FindType(typeName);
                    if (t != null) target = go.GetComponent(t);
                }
                if (target == null)
                {
                    Debug.LogError(m_Path + ": no component for field " + p.Name + " on " + go.name);
                    continue;
                }
                if (Set(target, member, p.Value, go, m_Path)) m_Set.Add((target, member));
            }
        }

        // a serialized field (public or [SerializeField]) or a public settable property, most derived first
        static MemberInfo Member(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, flags);
                if (f != null && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))) return f;
                PropertyInfo p = t.GetProperty(name, flags);
                if (p != null && p.SetMethod != null && p.SetMethod.IsPublic) return p;
            }
            return null;
        }

        internal static bool Set(object target, string member, JsonElement value, GameObject owner, string path)
        {
            MemberInfo m = Member(target.GetType(), member);
            if (m == null)
            {
                Debug.LogError(path + ": " + target.GetType().Name + " has no serialized field " + member);
                return false;
            }
            FieldInfo f = m as FieldInfo;
            Type type = f != null ? f.FieldType : ((PropertyInfo)m).PropertyType;
            object v;
            try
            {
                v = Convert(value, type, owner, path);
            }
            catch (Exception e)
            {
                Debug.LogError(path + ": bad value for " + member + ": " + e.Message);
                return false;
            }
            if (f != null) f.SetValue(target, v);
            else ((PropertyInfo)m).SetValue(target, v);
            return true;
        }

        internal static void SetMembers(object target, JsonElement obj, GameObject owner, string path)
        {
            foreach (JsonProperty p in obj.EnumerateObject())
            {
                if (p.Name != "$type") Set(target, p.Name, p.Value, owner, path);
            }
        }

        static float[] Floats(JsonElement v) { return v.EnumerateArray().Select(e => e.GetSingle()).ToArray(); }

        static object Convert(JsonElement v, Type type, GameObject owner, string path)
        {
            if (v.ValueKind == JsonValueKind.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            if (type == typeof(bool)) return v.GetBoolean();
            if (type.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(type, v.GetString(), true) : Enum.ToObject(type, v.GetInt64());
            if (type.IsPrimitive) return System.Convert.ChangeType(v.GetDouble(), type, CultureInfo.InvariantCulture);
            if (v.ValueKind == JsonValueKind.Array)
            {
                if (type == typeof(Vector2)) { float[] a = Floats(v); return new Vector2(a[0], a[1]); }
                if (type == typeof(Vector3)) { float[] a = Floats(v); return new Vector3(a[0], a[1], a.Length > 2 ? a[2] : 0); }
                if (type == typeof(Color)) { float[] a = Floats(v); return new Color(a[0], a[1], a[2], a.Length > 3 ? a[3] : 1); }
                if (type == typeof(Rect)) { float[] a = Floats(v); return new Rect(a[0], a[1], a[2], a[3]); }
                if (type == typeof(RectOffset)) { float[] a = Floats(v); return new RectOffset((int)a[0], (int)a[1], (int)a[2], (int)a[3]); }
                if (type == typeof(AnimationCurve)) return new AnimationCurve(v.EnumerateArray().Select(k => { float[] a = Floats(k); return new Vector2(a[0], a[1]); }).ToList());
                Type elem = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
                if (elem != null)
                {
                    List<JsonElement> items = v.EnumerateArray().ToList();
                    IList list = type.IsArray ? (IList)Array.CreateInstance(elem, items.Count) : (IList)Activator.CreateInstance(type);
                    for (int i = 0; i < items.Count; i++)
                    {
                        object e = Convert(items[i], elem, owner, path);
                        if (type.IsArray) list[i] = e;
                        else list.Add(e);
                    }
                    return list;
                }
            }
            if (typeof(Object).IsAssignableFrom(type) && v.ValueKind == JsonValueKind.String)
            {
                string s = v.GetString();
                if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type)) return Resources.Load(s, type);
                GameObject go = null;
                if (s.Contains("Prefabs/") || File.Exists(Resources.FullPath(s) + ".prefab")) go = Resources.LoadPrefabAt(s);
                else if (owner != null) go = s == "." ? owner : owner.transform.Find(s)?.gameObject;
                if (go == null) throw new ArgumentException("nothing at " + s);
                return type == typeof(GameObject) ? go : (object)go.GetComponent(type) ?? throw new ArgumentException(s + " has no " + type.Name);
            }
            if (v.ValueKind == JsonValueKind.Object && !typeof(Object).IsAssignableFrom(type))
            {
                object o = Activator.CreateInstance(type, true);
                SetMembers(o, v, owner, path);
                return o;
            }
            throw new FormatException(v.GetRawText() + " is not a " + type.Name);
        }

        // a serialized GameObject/Component field left null binds to the nearest descendant of the field's name
        void AutoBind(GameObject go)
        {
            foreach (Component c in go.m_Components)
            {
                foreach (FieldInfo f in Cloner.SerializedFields(c.GetType()))
                {
                    Type t = f.FieldType;
                    if (t != typeof(GameObject) && !typeof(Component).IsAssignableFrom(t)) continue;
                    if (m_Set.Contains((c, f.Name)) || (f.GetValue(c) as Object) != null) continue;
                    object found = FindDescendant(go.transform, f.Name, t);
                    if (found != null) f.SetValue(c, found);
                }
            }
        }

        static object FindDescendant(Transform root, string name, Type type)
        {
            Queue<Transform> queue = new Queue<Transform>(root.m_Children);
            while (queue.Count > 0)
            {
                Transform t = queue.Dequeue();
                if (t.name == name)
                {
                    object o = type == typeof(GameObject) ? t.gameObject : (object)t.gameObject.GetComponent(type);
                    if (o != null) return o;
                }
                foreach (Transform c in t.m_Children) queue.Enqueue(c);
            }
            return null;
        }
    }

    // Instantiate: copies an object tree with its components' serialized fields, re-pointing references inside the tree.
    internal static class Cloner
    {
        static Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        // Unity's serialized fields: public or [SerializeField], not static/readonly/[NonSerialized], down to the engine base classes
        internal static FieldInfo[] SerializedFields(Type type)
        {
            FieldInfo[] result;
            if (s_Fields.TryGetValue(type, out result)) return result;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(ScriptableObject) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                    if (Serializable(f.FieldType)) list.Add(f);
                }
            }
            s_Fields[type] = result = list.ToArray();
            return result;
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
            return !t.IsAbstract && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t) && !t.FullName.StartsWith("System.")
                && t.IsDefined(typeof(SerializableAttribute), false);
        }

        internal static Object Clone(Object original, Transform parent)
        {
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject root = Build(srcGo.transform, map);
            root.name = srcGo.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> p in map.ToList())
            {
                if (p.Key is Component) CopyFields(p.Key, p.Value, map);
            }
            foreach (KeyValuePair<Object, Object> p in map)
            {
                if (p.Key is Behaviour b) ((Behaviour)p.Value).m_Enabled = b.m_Enabled;
            }
            if (parent != null) root.transform.SetParent(parent, false);
            foreach (KeyValuePair<Object, Object> p in map)
            {
                if (p.Value is GameObject g) g.m_InScene = true;
            }
            if (parent == null) SceneRoots.s_Roots.Add(root);
            EngineLoop.LiveChanged(root, false);
            return map[original];
        }

        static GameObject Build(Transform src, Dictionary<Object, Object> map)
        {
            GameObject srcGo = src.gameObject;
            GameObject go = new GameObject(srcGo.name, false, src is RectTransform);
            go.tag = srcGo.tag;
            go.m_ActiveSelf = srcGo.m_ActiveSelf;
            map[srcGo] = go;
            map[src] = go.m_Transform;
            foreach (Component c in srcGo.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.m_GameObject = go;
                go.m_Components.Add(n);
                map[c] = n;
            }
            foreach (Transform child in src.m_Children)
            {
                Transform t = Build(child, map).m_Transform;
                t.m_Parent = go.m_Transform;
                go.m_Transform.m_Children.Add(t);
            }
            return go;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(src.GetType()))
            {
                object v = f.GetValue(src);
                // Each UnityEvent field gets a new empty event, so no listeners set on the
                // original, persistent ones included, reach the copy; Unity's Instantiate copies
                // the persistent listeners with the rest of the serialized data.
                if (v is UnityEventBase)
                {
                    f.SetValue(dst, Activator.CreateInstance(v.GetType(), true));
                    continue;
                }
                f.SetValue(dst, Copy(v, map, 0));
            }
        }

        static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            // A null in a field of a plain [Serializable] class stays null in the copy, while
            // Unity's serializer never leaves such a field null and gives the clone a new instance
            // there.
            if (v == null) return null;
            Object o = v as Object;
            if (o != null)
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || (t.IsValueType && t.Assembly == typeof(Object).Assembly)) return v;
            if (v is UnityEventBase) return Activator.CreateInstance(t, true);
            if (depth > 7) return null;
            Array arr = v as Array;
            if (arr != null)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(Copy(arr.GetValue(i), map, depth + 1), i);
                return copy;
            }
            IList list = v as IList;
            if (list != null)
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object e in list) copy.Add(Copy(e, map, depth + 1));
                return copy;
            }
            object n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null || t.IsValueType
                ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            foreach (FieldInfo f in SerializedFields(t)) f.SetValue(n, Copy(f.GetValue(v), map, depth + 1));
            return n;
        }
    }
}
