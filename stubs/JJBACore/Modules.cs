// Replacement for the core plugin's modules (JJBAMod.Modules): assets, sound banks, language,
// content registration, prefab, skill and skin helpers, extra skill slots and shared effects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Audio;
using RoR2.CharacterAI;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using Object = UnityEngine.Object;

namespace JJBAMod.Modules
{
    public static class Asset
    {
        private static readonly List<string> folders = new List<string>();

        public static void AddBundleFolder(string folder)
        {
            if (!folders.Contains(folder))
                folders.Add(folder);
        }

        /// <summary>Loads the bundle file of that name from the first registered folder that has it.</summary>
        public static AssetBundle LoadAssetBundle(string bundleName)
        {
            foreach (var folder in folders)
            {
                var path = Path.Combine(folder, bundleName);
                if (File.Exists(path))
                    return AssetBundle.LoadFromFile(path);
            }
            Log.Error($"asset bundle {bundleName} not found in {string.Join(", ", folders)}");
            return null;
        }

        public static GameObject LoadCrosshair(string crosshairName) =>
            LegacyResourcesAPI.Load<GameObject>($"Prefabs/Crosshair/{crosshairName}Crosshair");

        public static void ConvertAllRenderersToHopooShader(GameObject objectToConvert)
        {
            if (!objectToConvert)
                return;
            var shader = Shader.Find("Hopoo Games/Deferred/Standard");
            foreach (var renderer in objectToConvert.GetComponentsInChildren<Renderer>(true))
                foreach (var material in renderer.sharedMaterials ?? new Material[0])
                    if (material)
                        material.shader = shader;
        }

        public static GameObject CreateProjectileGhostPrefab(AssetBundle assetBundle, string ghostName)
        {
            var ghost = assetBundle.LoadAsset<GameObject>(ghostName);
            if (!ghost)
                return null;
            if (!ghost.GetComponent<ProjectileGhostController>())
                ghost.AddComponent<ProjectileGhostController>();
            ConvertAllRenderersToHopooShader(ghost);
            return ghost;
        }

        public static GameObject CloneProjectilePrefab(string prefabName, string newPrefabName) =>
            LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/" + prefabName).InstantiateClone(newPrefabName);
    }

    public static class SoundBanks
    {
        public static void Add(string folder, string bankFile) => AkSoundEngine.LoadBank(Path.Combine(folder, bankFile));
    }

    public static class Language
    {
        public static void Add(string token, string text) => LanguageAPI.Add(token, text);
    }

    public static class Content
    {
        public static void AddEntityState(Type entityState) => ContentAddition.AddEntityState(entityState, out _);

        public static NetworkSoundEventDef CreateAndAddNetworkSoundEventDef(string eventName)
        {
            var def = ScriptableObject.CreateInstance<NetworkSoundEventDef>();
            def.name = eventName;
            def.eventName = eventName;
            ContentAddition.AddNetworkSoundEventDef(def);
            return def;
        }

        public static void AddProjectilePrefab(GameObject prefab) => ContentAddition.AddProjectile(prefab);
        public static void AddCharacterBodyPrefab(GameObject prefab) => ContentAddition.AddBody(prefab);
        public static void AddMasterPrefab(GameObject prefab) => ContentAddition.AddMaster(prefab);
        public static void AddSurvivorDef(SurvivorDef def) => ContentAddition.AddSurvivorDef(def);
        public static void AddSkillDef(SkillDef def) => ContentAddition.AddSkillDef(def);
        public static void AddSkillFamily(SkillFamily family) => ContentAddition.AddSkillFamily(family);
    }

    public class CustomRendererInfo
    {
        public string childName;
        public bool ignoreOverlays;
    }

    public static class Prefabs
    {
        public static GameObject CreateBlankMasterPrefab(GameObject bodyPrefab, string masterName)
        {
            var master = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterMasters/CommandoMonsterMaster").InstantiateClone(masterName);
            master.GetComponent<CharacterMaster>().bodyPrefab = bodyPrefab;
            foreach (var driver in master.GetComponents<AISkillDriver>())
                Object.DestroyImmediate(driver);
            Content.AddMasterPrefab(master);
            return master;
        }

        public static void SetupHitBoxGroup(GameObject modelPrefab, string hitBoxGroupName, string[] hitboxChildNames)
        {
            var childLocator = modelPrefab.GetComponent<ChildLocator>();
            var hitBoxes = new List<HitBox>();
            foreach (var childName in hitboxChildNames)
            {
                var child = childLocator.FindChild(childName);
                if (!child)
                {
                    Log.Error($"no hitbox child {childName} on {modelPrefab.name}");
                    continue;
                }
                hitBoxes.Add(child.gameObject.AddComponent<HitBox>());
            }
            var group = modelPrefab.AddComponent<HitBoxGroup>();
            group.groupName = hitBoxGroupName;
            group.hitBoxes = hitBoxes.ToArray();
        }

        public static void ClearEntityStateMachines(GameObject bodyPrefab)
        {
            foreach (var machine in bodyPrefab.GetComponents<EntityStateMachine>())
                Object.DestroyImmediate(machine);
            var stateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (stateOnHurt)
            {
                stateOnHurt.targetStateMachine = null;
                stateOnHurt.idleStateMachine = new EntityStateMachine[0];
            }
        }

        public static EntityStateMachine AddMainEntityStateMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initialStateType)
        {
            var machine = AddEntityStateMachine(bodyPrefab, machineName, mainStateType, initialStateType);
            var stateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (stateOnHurt)
                stateOnHurt.targetStateMachine = machine;
            return machine;
        }

        public static EntityStateMachine AddEntityStateMachine(GameObject bodyPrefab, string machineName) =>
            AddEntityStateMachine(bodyPrefab, machineName, typeof(Idle), typeof(Idle), true);

        private static EntityStateMachine AddEntityStateMachine(GameObject bodyPrefab, string machineName, Type mainStateType,
            Type initialStateType, bool idleOnHurt = false)
        {
            var machine = bodyPrefab.AddComponent<EntityStateMachine>();
            machine.customName = machineName;
            machine.mainStateType = new SerializableEntityStateType(mainStateType);
            machine.initialStateType = new SerializableEntityStateType(initialStateType);
            var stateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (idleOnHurt && stateOnHurt)
                stateOnHurt.idleStateMachine = stateOnHurt.idleStateMachine.Append(machine).ToArray();
            return machine;
        }
    }

    /// <summary>What a skill def is made from; the short constructor makes a primary.</summary>
    public class SkillDefInfo
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public string[] keywordTokens = new string[0];
        public Sprite skillIcon;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority = InterruptPriority.Any;
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;
        public bool fullRestockOnAssign = true;
        public bool mustKeyPress;
        public bool isCombatSkill = true;
        public bool cancelSprintingOnActivation = true;
        public bool forceSprintDuringState;

        public SkillDefInfo()
        {
        }

        public SkillDefInfo(string skillName, string skillNameToken, string skillDescriptionToken, Sprite skillIcon,
            SerializableEntityStateType activationState, string activationStateMachineName, bool agile)
        {
            this.skillName = skillName;
            this.skillNameToken = skillNameToken;
            this.skillDescriptionToken = skillDescriptionToken;
            this.skillIcon = skillIcon;
            this.activationState = activationState;
            this.activationStateMachineName = activationStateMachineName;
            baseRechargeInterval = 0f;
            requiredStock = 0;
            stockToConsume = 0;
            cancelSprintingOnActivation = !agile;
            if (agile)
                keywordTokens = new[] { "KEYWORD_AGILE" };
        }
    }

    public static class Skills
    {
        public static void ClearGenericSkills(GameObject bodyPrefab)
        {
            foreach (var skill in bodyPrefab.GetComponents<GenericSkill>())
                Object.DestroyImmediate(skill);
        }

        public static GenericSkill CreateGenericSkillWithSkillFamily(GameObject bodyPrefab, SkillSlot skillSlot, bool hidden)
        {
            var skill = CreateGenericSkillWithSkillFamily(bodyPrefab, skillSlot.ToString(), skillSlot.ToString(), hidden);
            var locator = bodyPrefab.GetComponent<SkillLocator>();
            switch (skillSlot)
            {
                case SkillSlot.Primary: locator.primary = skill; break;
                case SkillSlot.Secondary: locator.secondary = skill; break;
                case SkillSlot.Utility: locator.utility = skill; break;
                case SkillSlot.Special: locator.special = skill; break;
            }
            return skill;
        }

        public static GenericSkill CreateGenericSkillWithSkillFamily(GameObject bodyPrefab, string familyName, string genericSkillName, bool hidden)
        {
            var skill = bodyPrefab.AddComponent<GenericSkill>();
            skill.skillName = genericSkillName;
            skill.hideInCharacterSelect = hidden;
            var family = ScriptableObject.CreateInstance<SkillFamily>();
            family.name = bodyPrefab.name + familyName + "Family";
            skill.skillFamily = family;
            Content.AddSkillFamily(family);
            return skill;
        }

        public static SkillDef CreateSkillDef(SkillDefInfo info) => CreateSkillDef<SkillDef>(info);

        public static T CreateSkillDef<T>(SkillDefInfo info) where T : SkillDef
        {
            var def = ScriptableObject.CreateInstance<T>();
            def.name = info.skillName;
            def.skillName = info.skillName;
            def.skillNameToken = info.skillNameToken;
            def.skillDescriptionToken = info.skillDescriptionToken;
            def.keywordTokens = info.keywordTokens;
            def.icon = info.skillIcon;
            def.activationState = info.activationState;
            def.activationStateMachineName = info.activationStateMachineName;
            def.interruptPriority = info.interruptPriority;
            def.baseRechargeInterval = info.baseRechargeInterval;
            def.baseMaxStock = info.baseMaxStock;
            def.rechargeStock = info.rechargeStock;
            def.requiredStock = info.requiredStock;
            def.stockToConsume = info.stockToConsume;
            def.fullRestockOnAssign = info.fullRestockOnAssign;
            def.mustKeyPress = info.mustKeyPress;
            def.isCombatSkill = info.isCombatSkill;
            def.cancelSprintingOnActivation = info.cancelSprintingOnActivation;
            def.forceSprintDuringState = info.forceSprintDuringState;
            Content.AddSkillDef(def);
            return def;
        }

        public static void AddPrimarySkills(GameObject bodyPrefab, params SkillDef[] skillDefs) => AddSkills(bodyPrefab, SkillSlot.Primary, skillDefs);
        public static void AddSecondarySkills(GameObject bodyPrefab, params SkillDef[] skillDefs) => AddSkills(bodyPrefab, SkillSlot.Secondary, skillDefs);
        public static void AddUtilitySkills(GameObject bodyPrefab, params SkillDef[] skillDefs) => AddSkills(bodyPrefab, SkillSlot.Utility, skillDefs);
        public static void AddSpecialSkills(GameObject bodyPrefab, params SkillDef[] skillDefs) => AddSkills(bodyPrefab, SkillSlot.Special, skillDefs);

        private static void AddSkills(GameObject bodyPrefab, SkillSlot slot, SkillDef[] skillDefs)
        {
            foreach (var def in skillDefs)
                AddSkillToFamily(bodyPrefab.GetComponent<SkillLocator>().GetSkill(slot).skillFamily, def);
        }

        public static void AddSkillToFamily(SkillFamily skillFamily, SkillDef skillDef) =>
            skillFamily.variants = skillFamily.variants.Append(new SkillFamily.Variant { skillDef = skillDef }).ToArray();
    }

    public static class Skins
    {
        public static SkinDef CreateSkinDef(string skinName, Sprite skinIcon, CharacterModel.RendererInfo[] rendererInfos, GameObject root)
        {
            var skin = ScriptableObject.CreateInstance<SkinDef>();
            skin.name = skinName;
            skin.nameToken = skinName;
            skin.icon = skinIcon;
            skin.rendererInfos = rendererInfos;
            skin.rootObject = root;
            return skin;
        }
    }

    /// <summary>The extra keys' skills of a body: the stand special and the ultimate.</summary>
    public class ExtraSkillSlots : MonoBehaviour
    {
        public GenericSkill standSpecial;
        public GenericSkill skill;
    }

    public static class ExtraSkills
    {
        public static ExtraSkillSlots Slots(GameObject bodyPrefab)
        {
            var slots = bodyPrefab.GetComponent<ExtraSkillSlots>();
            return slots ? slots : bodyPrefab.AddComponent<ExtraSkillSlots>();
        }

        public static GenericSkill AddStandSpecial(GameObject bodyPrefab, SkillDef skillDef)
        {
            var skill = Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, "StandSpecial", "StandSpecial", false);
            Skills.AddSkillToFamily(skill.skillFamily, skillDef);
            Slots(bodyPrefab).standSpecial = skill;
            return skill;
        }
    }

    /// <summary>Blank placeholder effects shared by the survivors, and the game's sound banks they use.</summary>
    public static class SharedEffects
    {
        public static GameObject punchSwingEffect;
        public static GameObject punchHitImpactEffect;
        public static GameObject bitesTheDustExplosionEffect;
        public static readonly string[] vanillaSoundbanks = { "Char_Commando", "Char_Bandit2" };

        internal static void Init()
        {
            punchSwingEffect = Blank("JJBAPunchSwingEffect");
            punchHitImpactEffect = Blank("JJBAPunchHitImpactEffect");
            bitesTheDustExplosionEffect = Blank("JJBAExplosionEffect");
        }

        private static GameObject Blank(string effectName)
        {
            var source = new GameObject(effectName);
            var prefab = source.InstantiateClone(effectName, false);
            Object.DestroyImmediate(source);
            return prefab;
        }
    }
}
