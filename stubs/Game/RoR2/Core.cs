// Stand-in for the game (RoR2): utilities, teams, language, content, sound, effects and other
// plain parts that only keep the values they are given or log what would be seen.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.Audio;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public static class Util
    {
        public static uint PlaySound(string soundString, GameObject gameObject)
        {
            return string.IsNullOrEmpty(soundString) ? 0 : AkSoundEngine.PostEvent(soundString, gameObject);
        }

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward)
        {
            return forward == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(forward);
        }

        public static bool CheckRoll(float percentChance) => percentChance > 0f && UnityEngine.Random.value * 100f < percentChance;

        /// <summary>
        /// There is no world geometry here: the ray hits the nearest hurtbox of another body.
        /// </summary>
        public static bool CharacterRaycast(GameObject bodyObject, Ray ray, out RaycastHit hitInfo, float maxDistance,
            LayerMask layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            float best = maxDistance;
            bool any = false;
            foreach (var hurtBox in HurtBox.All())
            {
                if (hurtBox.healthComponent && hurtBox.healthComponent.gameObject == bodyObject)
                    continue;
                var center = hurtBox.transform.position;
                float along = Vector3.Dot(center - ray.origin, ray.direction);
                float miss = (ray.origin + ray.direction * along - center).sqrMagnitude;
                float r = hurtBox.radius;
                if (along < 0f || miss > r * r)
                    continue;
                float distance = along - Mathf.Sqrt(r * r - miss);
                if (distance <= best)
                {
                    best = distance;
                    any = true;
                    hitInfo = new RaycastHit { point = ray.GetPoint(distance), distance = distance, normal = -ray.direction };
                }
            }
            return any;
        }

    }

    /// <summary>
    /// The layer numbers are fixed here, whereas the game looks each one up from its layer name.
    /// </summary>
    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => 1 << intVal;

        public static readonly LayerIndex world = new LayerIndex { intVal = 11 };
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 22 };
        public static readonly LayerIndex postProcess = new LayerIndex { intVal = 20 };
    }

    public enum TeamIndex : sbyte
    {
        None = -1,
        Neutral = 0,
        Player = 1,
        Monster = 2
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }

    public class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }

    public static class InstanceTracker
    {
        private static class Of<T>
        {
            public static readonly List<T> list = new List<T>();
        }

        public static void Add<T>(T instance) => Of<T>.list.Add(instance);
        public static void Remove<T>(T instance) => Of<T>.list.Remove(instance);
        public static List<T> GetInstancesList<T>() => Of<T>.list;
    }

    public static class Language
    {
        public static readonly Dictionary<string, string> english = new Dictionary<string, string>();

        public static string GetString(string token) =>
            token != null && english.TryGetValue(token, out var text) ? text : token;
    }

    public static class LegacyResourcesAPI
    {
        public static T Load<T>(string path) where T : UnityEngine.Object
        {
            var asset = GameContent.Bundle.LoadAsset<T>(path);
            if (!asset)
                Debug.LogWarning($"No game asset at {path}");
            return asset;
        }
    }

    public class BuffDef : ScriptableObject
    {
        public bool canStack;
    }

    public static class RoR2Content
    {
        public static class Buffs
        {
            public static readonly BuffDef HiddenInvincibility = Make("HiddenInvincibility");

            private static BuffDef Make(string name)
            {
                var def = ScriptableObject.CreateInstance<BuffDef>();
                def.name = name;
                return def;
            }
        }
    }

    public class NetworkSoundEventDef : ScriptableObject
    {
        public string eventName;
        public NetworkSoundEventIndex index = NetworkSoundEventIndex.Invalid;
    }

    public class UnlockableDef : ScriptableObject
    {
    }

    public class SurvivorDef : ScriptableObject
    {
        public string cachedName;
        public GameObject bodyPrefab;
        public GameObject displayPrefab;
        public string displayNameToken;
        public string descriptionToken;
        public string outroFlavorToken;
        public string mainEndingEscapeFailureFlavorToken;
        public Color primaryColor;
        public float desiredSortPosition;
        public UnlockableDef unlockableDef;
    }

    public class SkinDef : ScriptableObject
    {
        public string nameToken;
        public Sprite icon;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos;
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins;
    }

    public class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public bool ignoreOverlays;
        }

        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        /// <summary>Kept off the inspector as the game does; read by reflection where needed.</summary>
        [SerializeField]
        private bool disableFade;
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
        public Transform modelBaseTransform;
    }

    public struct EffectData
    {
        public Vector3 origin;
        public Quaternion rotation;
        public float scale;
        public GameObject rootObject;
    }

    public static class EffectManager
    {
        /// <summary>
        /// Nothing is spawned or sent here; the game instantiates the effect prefab and, when
        /// transmit is set, sends it to the other clients.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            Debug.Log($"effect {(effectPrefab ? effectPrefab.name : "none")} at {effectData.origin} scale {effectData.scale:0.##}");
        }

        public static void SimpleSoundEffect(NetworkSoundEventIndex soundEventIndex, Vector3 soundPosition, bool transmit)
        {
            var def = ContentManager.FindNetworkSoundEventDef(soundEventIndex);
            if (def)
                AkSoundEngine.PostEvent(def.eventName, null, soundPosition);
        }
    }

    public static class TeleportHelper
    {
        public static void TeleportBody(CharacterBody body, Vector3 targetFootPosition)
        {
            body.transform.position = targetFootPosition;
            Debug.Log($"{body.name} teleported to {targetFootPosition}");
        }
    }
}

namespace RoR2.Audio
{
    public enum NetworkSoundEventIndex
    {
        Invalid = -1
    }

}

namespace RoR2.WwiseUtils
{
    /// <summary>
    /// The names are only kept here, while the game's SoundbankLoader loads the listed banks when
    /// it starts.
    /// </summary>
    public class SoundbankLoader : MonoBehaviour
    {
        public string[] soundbankStrings;
    }
}

namespace RoR2.ContentManagement
{
    public class ContentPack
    {
        public string identifier;
        public readonly List<Type> entityStateTypes = new List<Type>();
        public readonly List<NetworkSoundEventDef> networkSoundEventDefs = new List<NetworkSoundEventDef>();
        public readonly List<GameObject> projectilePrefabs = new List<GameObject>();
        public readonly List<GameObject> bodyPrefabs = new List<GameObject>();
        public readonly List<GameObject> masterPrefabs = new List<GameObject>();
        public readonly List<SurvivorDef> survivorDefs = new List<SurvivorDef>();
        public readonly List<SkillDef> skillDefs = new List<SkillDef>();
        public readonly List<SkillFamily> skillFamilies = new List<SkillFamily>();
    }

    /// <summary>
    /// What the game reads: the packs handed in, loaded once the plugins have started. Loading
    /// gives each network sound event its index.
    /// </summary>
    public static class ContentManager
    {
        private static readonly List<ContentPack> packs = new List<ContentPack>();
        private static readonly List<NetworkSoundEventDef> soundEvents = new List<NetworkSoundEventDef>();

        public static void AddContentPack(ContentPack pack) => packs.Add(pack);

        public static void LoadContent()
        {
            soundEvents.Clear();
            soundEvents.AddRange(packs.SelectMany(p => p.networkSoundEventDefs));
            for (int i = 0; i < soundEvents.Count; i++)
                soundEvents[i].index = (NetworkSoundEventIndex)i;
            Debug.Log($"Content loaded: {packs.Sum(p => p.bodyPrefabs.Count)} bodies, {packs.Sum(p => p.survivorDefs.Count)} survivors, " +
                      $"{packs.Sum(p => p.skillDefs.Count)} skills, {packs.Sum(p => p.entityStateTypes.Count)} entity states, " +
                      $"{soundEvents.Count} network sound events, {packs.Sum(p => p.projectilePrefabs.Count)} projectiles, " +
                      $"{packs.Sum(p => p.masterPrefabs.Count)} masters");
        }

        public static NetworkSoundEventDef FindNetworkSoundEventDef(NetworkSoundEventIndex index) =>
            index >= 0 && (int)index < soundEvents.Count ? soundEvents[(int)index] : null;

        public static IEnumerable<SurvivorDef> survivorDefs => packs.SelectMany(p => p.survivorDefs);
        public static IEnumerable<GameObject> masterPrefabs => packs.SelectMany(p => p.masterPrefabs);
        public static IEnumerable<GameObject> projectilePrefabs => packs.SelectMany(p => p.projectilePrefabs);
        public static IEnumerable<Type> entityStateTypes => packs.SelectMany(p => p.entityStateTypes);
        public static IEnumerable<NetworkSoundEventDef> networkSoundEventDefs => packs.SelectMany(p => p.networkSoundEventDefs);
    }
}

/// <summary>Stand-in for Wwise: posting an event logs it.</summary>
public static class AkSoundEngine
{
    /// <summary>
    /// A fixed 1 comes back here, whereas Wwise returns a playing ID for each post and 0 when the
    /// event cannot be posted.
    /// </summary>
    public static uint PostEvent(string eventName, GameObject gameObject)
    {
        Debug.Log($"sound {eventName} on {(gameObject ? gameObject.name : "nothing")}");
        return 1;
    }

    public static uint PostEvent(string eventName, GameObject gameObject, Vector3 position)
    {
        Debug.Log($"sound {eventName} at {position}");
        return 1;
    }

    /// <summary>
    /// This succeeds when the file exists and gives a bool, whereas Wwise's LoadBank returns an
    /// AKRESULT.
    /// </summary>
    public static bool LoadBank(string path)
    {
        bool ok = System.IO.File.Exists(path);
        if (ok)
            Debug.Log($"sound bank {System.IO.Path.GetFileName(path)} loaded");
        else
            Debug.LogError($"sound bank {path} not found");
        return ok;
    }
}

public class AkGameObj : MonoBehaviour
{
}

public class ChildLocator : MonoBehaviour
{
    [Serializable]
    public struct NameTransformPair
    {
        public string name;
        public Transform transform;
    }

    public NameTransformPair[] transformPairs = new NameTransformPair[0];

    public Transform FindChild(string childName)
    {
        foreach (var pair in transformPairs)
            if (pair.name == childName)
                return pair.transform;
        return null;
    }
}
