// Stand-in for UnityEngine: Object identity, null semantics, Instantiate (deep copy with reference remapping) and Destroy (plain re-implementation for running without Unity).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        private static int nextId;
        private int instanceId = ++nextId;
        private string objectName = "";
        internal bool destroyed;

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        public override string ToString() => name;
        public override int GetHashCode() => instanceId;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;

        public static implicit operator bool(Object o) => (object)o != null && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed;
            bool bNull = (object)b == null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj) => Engine.DeferDestroy(obj, 0f);
        public static void Destroy(Object obj, float t) => Engine.DeferDestroy(obj, t);
        public static void DestroyImmediate(Object obj) => DestroyNow(obj);

        /// <summary>
        /// The body is empty here. In Unity this marks the root object to survive scene loads,
        /// while Engine.Reset in this stub destroys it like any other scene object.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        // Stand-in only: a copy that is an asset (a prefab) from the start, so it receives no messages.
        internal static GameObject InstantiateAsset(GameObject original) => Clone(original, null, false, null, true);

        public static T Instantiate<T>(T original) where T : Object
        {
            return Clone(original, null, false, null);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return Clone(original, parent, worldPositionStays, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Clone(original, null, false, (position, rotation));
        }

        internal static void DestroyNow(Object obj)
        {
            // Unity refuses to destroy a Transform and logs an error, whereas this stub ignores
            // the request without any message.
            if (!obj || obj is Transform)
            {
                return;
            }
            if (obj is GameObject go)
            {
                var all = new List<GameObject>();
                Collect(go, all);
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        if (c is MonoBehaviour mb)
                        {
                            Engine.CallOnDestroy(mb);
                        }
                    }
                }
                go.transform.parentTransform?.children.Remove(go.transform);
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.components)
                    {
                        c.destroyed = true;
                    }
                    g.destroyed = true;
                }
                Engine.dirty = true;
            }
            else if (obj is Component comp)
            {
                if (comp is MonoBehaviour mb)
                {
                    Engine.CallOnDestroy(mb);
                }
                comp.gameObject.components.Remove(comp);
                comp.destroyed = true;
                Engine.dirty = true;
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform child in go.transform.children)
            {
                Collect(child.gameObject, into);
            }
        }

        private sealed class RefComparer : IEqualityComparer<Object>
        {
            public bool Equals(Object a, Object b) => ReferenceEquals(a, b);
            public int GetHashCode(Object o) => RuntimeHelpers.GetHashCode(o);
        }

        private static T Clone<T>(T original, Transform parent, bool worldStays, (Vector3 pos, Quaternion rot)? place, bool asAsset = false) where T : Object
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var map = new Dictionary<Object, Object>(new RefComparer());
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy;
                if (original is Material mat)
                {
                    copy = new Material(mat);
                }
                else if (original is ScriptableObject)
                {
                    copy = ScriptableObject.CreateInstance(original.GetType());
                    CopyFields(original, copy, original.GetType(), map);
                }
                else
                {
                    copy = (Object)original.MemberwiseClone();
                    copy.instanceId = ++nextId;
                }
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }

            var pairs = new List<(Component src, Component dst)>();
            Engine.building++;
            GameObject root;
            try
            {
                root = BuildCopy(source, parent, worldStays, place, map, pairs);
            }
            finally
            {
                Engine.building--;
            }
            root.assetFlag |= asAsset;
            Engine.AwakeTree(root);
            return (T)map[original];
        }

        private static GameObject BuildCopy(GameObject source, Transform parent, bool worldStays, (Vector3 pos, Quaternion rot)? place, Dictionary<Object, Object> map, List<(Component src, Component dst)> pairs)
        {
            GameObject root = BuildSkeleton(source, map, pairs);
            root.name = source.name + "(Clone)";
            Transform rt = root.transform, st = source.transform;
            if (place.HasValue)
            {
                rt.localPosition = place.Value.pos;
                rt.localRotation = place.Value.rot;
            }
            else if (parent == null || worldStays)
            {
                rt.localPosition = st.position;
                rt.localRotation = st.rotation;
                if (worldStays)
                {
                    rt.localScale = st.lossyScale;
                }
            }
            if (parent != null)
            {
                rt.SetParent(parent, worldStays);
            }
            foreach (var (src, dst) in pairs)
            {
                if (src is Behaviour sb)
                {
                    ((Behaviour)dst).enabled = sb.enabled;
                }
                CopyFields(src, dst, src.GetType(), map);
            }
            return root;
        }

        private static GameObject BuildSkeleton(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name) { layer = src.layer, tag = src.tag, activeFlag = src.activeSelf };
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (Component c in src.components)
            {
                if (!(c is Transform))
                {
                    var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    go.Attach(copy, false);
                    map[c] = copy;
                    pairs.Add((c, copy));
                }
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject cc = BuildSkeleton(child.gameObject, map, pairs);
                cc.transform.SetParent(go.transform, false);
            }
            return go;
        }

        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        // Serialized fields declared on this very type (public or [SerializeField], not [NonSerialized], of a serializable kind).
        private static FieldInfo[] SerializedFields(Type t)
        {
            if (!fieldCache.TryGetValue(t, out FieldInfo[] fields))
            {
                var list = new List<FieldInfo>();
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized && !f.IsInitOnly && IsSerializable(f.FieldType))
                    {
                        list.Add(f);
                    }
                }
                fieldCache[t] = fields = list.ToArray();
            }
            return fields;
        }

        internal static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                // Unity does not serialize arrays or lists whose elements are themselves arrays or
                // lists. This check accepts them, so such fields are copied by Instantiate here
                // even though Unity would drop them.
                return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializable(t.GetGenericArguments()[0]);
            }
            if (t.IsInterface || t.IsAbstract || t.IsPointer || typeof(Delegate).IsAssignableFrom(t) || t.Assembly == typeof(object).Assembly)
            {
                return false;
            }
            return IsUnityStruct(t) || (t.Attributes & TypeAttributes.Serializable) != 0;
        }

        private static bool IsUnityStruct(Type t) => t.IsValueType && t.Namespace != null && t.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal);

        private static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map)
        {
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                foreach (FieldInfo f in SerializedFields(t))
                {
                    f.SetValue(dst, CloneValue(f.GetValue(src), f.FieldType, map));
                }
            }
        }

        private static object CloneValue(object value, Type declared, Dictionary<Object, Object> map)
        {
            if (value == null)
            {
                // Like Unity's serializer: null strings, arrays, lists and [Serializable] classes come back empty.
                if (declared == typeof(string))
                {
                    return "";
                }
                if (declared.IsArray)
                {
                    return Array.CreateInstance(declared.GetElementType(), 0);
                }
                bool isObject = typeof(Object).IsAssignableFrom(declared);
                return isObject || declared.IsAbstract ? null : New(declared);
            }
            if (value is string || declared.IsPrimitive || declared.IsEnum || IsUnityStruct(declared))
            {
                return value;
            }
            if (value is Object o)
            {
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            }
            if (value is Array arr)
            {
                Type et = declared.GetElementType();
                Array copy = Array.CreateInstance(et, arr.Length);
                for (int i = 0; i < arr.Length; i++)
                {
                    copy.SetValue(CloneValue(arr.GetValue(i), et, map), i);
                }
                return copy;
            }
            if (value is IList list && declared.IsGenericType)
            {
                Type et = declared.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(declared);
                foreach (object item in list)
                {
                    copy.Add(CloneValue(item, et, map));
                }
                return copy;
            }
            object result = New(declared);
            CopyFields(value, result, declared, map);
            return result;
        }

        private static object New(Type t)
        {
            bool hasCtor = t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
            return hasCtor ? Activator.CreateInstance(t, true) : System.Runtime.Serialization.FormatterServices.GetUninitializedObject(t);
        }
    }
}
