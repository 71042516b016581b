// Stand-in for R2API: prefab cloning, language tokens, content addition and the network
// compatibility attribute, handing everything on to the game stand-in's content.
using System;
using RoR2;
using RoR2.Audio;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;

namespace R2API
{
    public static class PrefabAPI
    {
        /// <summary>A copy that is a prefab: it receives no messages until instantiated.</summary>
        public static GameObject InstantiateClone(this GameObject g, string nameToSet, bool registerNetwork = true)
        {
            // registerNetwork is ignored here, while R2API registers the clone as a network prefab
            // when it is true.
            var clone = UnityEngine.Object.InstantiateAsset(g);
            clone.name = nameToSet;
            return clone;
        }
    }

    public static class LanguageAPI
    {
        public static void Add(string key, string value) => Language.english[key] = value;
    }

    /// <summary>Everything added here goes into one content pack that the game loads.</summary>
    public static class ContentAddition
    {
        private static ContentPack pack;

        private static ContentPack Pack
        {
            get
            {
                if (pack == null)
                {
                    pack = new ContentPack { identifier = "R2API" };
                    ContentManager.AddContentPack(pack);
                }
                return pack;
            }
        }

        public static bool AddEntityState(Type entityState, out bool wasAdded)
        {
            wasAdded = !Pack.entityStateTypes.Contains(entityState);
            if (wasAdded)
                Pack.entityStateTypes.Add(entityState);
            return wasAdded;
        }

        public static bool AddNetworkSoundEventDef(NetworkSoundEventDef def) => Add(Pack.networkSoundEventDefs, def);
        public static bool AddProjectile(GameObject prefab) => Add(Pack.projectilePrefabs, prefab);
        public static bool AddBody(GameObject prefab) => Add(Pack.bodyPrefabs, prefab);
        public static bool AddMaster(GameObject prefab) => Add(Pack.masterPrefabs, prefab);
        public static bool AddSurvivorDef(SurvivorDef def) => Add(Pack.survivorDefs, def);
        public static bool AddSkillDef(SkillDef def) => Add(Pack.skillDefs, def);
        public static bool AddSkillFamily(SkillFamily family) => Add(Pack.skillFamilies, family);

        private static bool Add<T>(System.Collections.Generic.List<T> list, T item)
        {
            if (item == null || list.Contains(item))
                return false;
            list.Add(item);
            return true;
        }
    }
}

namespace R2API.Utils
{
    public enum CompatibilityLevel
    {
        NoNeedForSync,
        EveryoneMustHaveMod
    }

    public enum VersionStrictness
    {
        DifferentModVersionsAreOk,
        EveryoneNeedSameModVersion
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public class NetworkCompatibility : Attribute
    {
        public CompatibilityLevel CompatibilityLevel { get; }
        public VersionStrictness VersionStrictness { get; }

        public NetworkCompatibility(CompatibilityLevel compatibility = CompatibilityLevel.EveryoneMustHaveMod,
            VersionStrictness versionStrictness = VersionStrictness.DifferentModVersionsAreOk)
        {
            CompatibilityLevel = compatibility;
            VersionStrictness = versionStrictness;
        }
    }
}
