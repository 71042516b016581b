// Stand-in for UnityEngine: GameObject with components, active state and scene/asset status (plain re-implementation for running without Unity).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeFlag = true;
        internal bool assetFlag;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform, false);
            Engine.objects.Add(this);
        }

        public Transform transform { get; }
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => activeFlag;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parentTransform)
                {
                    if (!t.gameObject.activeFlag)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        // True when this object's hierarchy is an asset (loaded from a bundle or made by InstantiateAsset): it gets no messages.
        internal bool isAsset
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parentTransform)
                {
                    if (t.gameObject.assetFlag)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public void SetActive(bool value)
        {
            if (activeFlag != value)
            {
                // Unity sends OnEnable and OnDisable when activation changes, but this stub sends
                // neither. Deactivating calls nothing, and activating only awakes behaviours that
                // were never awoken.
                activeFlag = value;
                if (value)
                {
                    Engine.AwakeTree(this);
                }
            }
        }

        internal void Attach(Component c, bool awake)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb)
            {
                Engine.behaviours.Add(mb);
                if (awake)
                {
                    Engine.TryAwake(mb);
                }
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return transform;
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c, true);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    list.Add(t);
                }
            }
            return list.ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            if (includeInactive || activeInHierarchy)
            {
                CollectInChildren(this, list, includeInactive);
            }
            return list.ToArray();
        }

        private static void CollectInChildren<T>(GameObject go, List<T> into, bool includeInactive)
        {
            into.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.children)
            {
                if (includeInactive || child.gameObject.activeFlag)
                {
                    CollectInChildren(child.gameObject, into, includeInactive);
                }
            }
        }
    }
}
