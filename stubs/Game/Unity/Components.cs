// Stand-in for UnityEngine: value-keeping components and assets (Rigidbody, colliders, renderers, meshes, materials, textures, Animator) with no physics or rendering (plain re-implementation for running without Unity).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        [SerializeField] private bool m_IsKinematic;
        [SerializeField] private CollisionDetectionMode m_CollisionDetection;

        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        [field: SerializeField] public bool useGravity { get; set; } = true;
        [field: SerializeField] public RigidbodyConstraints constraints { get; set; }

        public bool isKinematic
        {
            get => m_IsKinematic;
            set
            {
                m_IsKinematic = value;
                CheckMode();
            }
        }

        public CollisionDetectionMode collisionDetectionMode
        {
            get => m_CollisionDetection;
            set
            {
                m_CollisionDetection = value;
                CheckMode();
            }
        }

        // Unity keeps the value but warns: kinematic bodies only support Discrete and ContinuousSpeculative.
        private void CheckMode()
        {
            if (m_IsKinematic && (m_CollisionDetection == CollisionDetectionMode.Continuous || m_CollisionDetection == CollisionDetectionMode.ContinuousDynamic))
            {
                Debug.LogWarning($"Rigidbody '{name}': collision detection mode {m_CollisionDetection} is not supported on kinematic bodies (use ContinuousSpeculative)");
            }
        }

        public bool freezeRotation
        {
            get => (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation;
            set => constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation;
        }
    }

    public class Collider : Component
    {
    }

    public class SphereCollider : Collider
    {
        [field: SerializeField] public float radius { get; set; } = 0.5f;
    }

    public class CapsuleCollider : Collider
    {
        [field: SerializeField] public float radius { get; set; } = 0.5f;
        [field: SerializeField] public float height { get; set; } = 2f;
    }

    public class Renderer : Component
    {
        [SerializeField] private Material[] m_Materials = new Material[0];

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        [field: SerializeField] public Mesh sharedMesh { get; set; }
    }

    public class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }

    public class Material : Object
    {
        public Material(Shader shader)
        {
            this.shader = shader;
            name = "";
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
        }

        public Shader shader { get; set; }
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> cache = new Dictionary<string, Shader>();

        private Shader()
        {
        }

        public static Shader Find(string name)
        {
            if (!cache.TryGetValue(name, out Shader s))
            {
                cache[name] = s = new Shader { name = name };
            }
            return s;
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public sealed class Sprite : Object
    {
        private Sprite()
        {
        }

        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, name = texture ? texture.name : "" };
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text ?? "";
        }

        public string text { get; }
    }

    public class Animator : Behaviour
    {
        private readonly List<string> layers = new List<string> { "Base Layer" };
        private readonly Dictionary<int, string> states = new Dictionary<int, string>();
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public float speed { get; set; } = 1f;

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) => states[Math.Max(layer, 0)] = stateName;
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1) => Play(stateName, layer);
        public void SetFloat(string name, float value) => floats[name] = value;

        public int GetLayerIndex(string layerName)
        {
            int i = layers.IndexOf(layerName);
            if (i < 0)
            {
                layers.Add(layerName);
                i = layers.Count - 1;
            }
            return i;
        }
    }
}
