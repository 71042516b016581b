/*
 * Registers a playable character whose body, skills, stand, skins and AI are assembled from an
 * asset bundle. Initialize loads the bundle and goes on to base initialization only when the
 * bundle holds the model prefab. InitializeCharacter then runs state, token and asset setup before
 * the state machines, skills, skins, master and extra body components, in that order. The skill
 * definitions name their entity state machines by string, so they depend on the Body, Weapon and
 * Weapon2 machines created just before them. Icon art that is missing from the bundle falls back
 * to template textures through Icon.
 */
using JJBAMod.Modules.Characters;
using RoR2;
using UnityEngine;

namespace JJBAMod.Survivors.Diego
{
    public class DiegoSurvivor : SurvivorBase<DiegoSurvivor>
    {
        /// <summary>
        /// Passed on as survivorTokenPrefix, but the token strings below spell out the same prefix
        /// literally, so a change here must be repeated in them.
        /// </summary>
        public const string DIEGO_PREFIX = "TELTELIX_DIEGO_";

        /// <summary>
        /// Multiplies the existing scale of both the body model and the display prefab in
        /// AdditionalBodySetup, so every axis ends up 1.34 times its authored size.
        /// </summary>
        public const float modelScale = 1.34f;

        #region identity
        public override string assetBundleName => "jjbadiego";
        public override string bodyName => "TeltelixDiegoBody";
        public override string masterName => "TeltelixDiegoMonsterMaster";
        public override string modelPrefabName => "mdlDiego";
        public override string displayPrefabName => "DiegoDisplay";
        public override string survivorTokenPrefix => DIEGO_PREFIX;
        #endregion

        // Until the bundle is rebuilt Diego's own assets aren't in it,
        // and he is skipped rather than set up without a model.
        public bool Available => assetBundle && assetBundle.Contains(modelPrefabName);

        #region body info
        /// <summary>
        /// Expression-bodied, so a new BodyInfo is built on every read, and the portrait is loaded
        /// through Icon each time; assetBundle must already be loaded by the first read.
        /// </summary>
        public override BodyInfo bodyInfo => new BodyInfo
        {
            bodyName = bodyName,
            bodyNameToken = "TELTELIX_DIEGO_NAME",
            subtitleNameToken = "TELTELIX_DIEGO_SUBTITLE",

            characterPortrait = Icon<Texture>("texDiegoIcon", "texHenryIcon"),
            bodyColor = new Color(0.95f, 0.78f, 0.25f),
            sortPosition = 101f,

            crosshair = Modules.Asset.LoadCrosshair("Standard"),
            podPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/NetworkedObjects/SurvivorPod"),

            maxHealth = 110f,
            healthRegen = 1.5f,
            armor = 0f,

            moveSpeed = 7.5f,

            jumpCount = 1,

            cameraParamsVerticalOffset = 1.7f,
            cameraParamsDepth = -12f
        };
        #endregion

        #region custom character
        public override Modules.CustomRendererInfo[] customRendererInfos
        {
            // Builds one renderer entry for every ChildLocator transform pair whose name begins
            // with "Mesh", keyed by that child name; for example, pairs named MeshA, MeshB and
            // Root give two entries.
            get
            {
                var childLocator = characterModelObject ? characterModelObject.GetComponent<ChildLocator>() : null;

                // With no model object or no ChildLocator on it, the result is an empty array
                // rather than null.
                if (!childLocator)
                    return new Modules.CustomRendererInfo[0];

                var renderers = new System.Collections.Generic.List<Modules.CustomRendererInfo>();

                foreach (var pair in childLocator.transformPairs)
                    if (pair.name.StartsWith("Mesh"))
                        renderers.Add(new Modules.CustomRendererInfo { childName = pair.name });

                return renderers.ToArray();
            }
        }
        #endregion

        public override UnlockableDef characterUnlockableDef => null; // starts unlocked

        public override ItemDisplaysBase itemDisplays => null;

        public override AssetBundle assetBundle { get; protected set; }

        public override GameObject bodyPrefab { get; protected set; }

        public override CharacterBody prefabCharacterBody { get; protected set; }

        public override GameObject characterModelObject { get; protected set; }

        public override CharacterModel prefabCharacterModel { get; protected set; }

        public override GameObject displayPrefab { get; protected set; }

        // Falls back to the template icons when Diego's own aren't in the bundle.
        private T Icon<T>(string name, string fallback) where T : Object
        {
            // Looks up the preferred asset first and loads the fallback name only when that lookup
            // finds nothing; it reads assetBundle, so it is only usable after Initialize has
            // loaded the bundle.
            var asset = assetBundle.LoadAsset<T>(name);
            return asset ? asset : assetBundle.LoadAsset<T>(fallback);
        }

        public override void Initialize()
        {
            // The bundle is loaded first because Available and every Icon call read assetBundle.
            assetBundle = Modules.Asset.LoadAssetBundle(assetBundleName);

            // When the bundle is missing or lacks the model prefab, this returns before
            // base.Initialize, so none of the base setup runs for this character.
            if (!Available)
            {
                Log.Warning("the asset bundle has no diego in it yet, skipping him (rebuild it with Tools/build_bundle.sh)");
                return;
            }

            base.Initialize();
        }

        public override void InitializeCharacter()
        {
            // The base call comes first; the steps after it read bodyPrefab, characterModelObject,
            // prefabCharacterModel and displayPrefab, so these must already be assigned.
            base.InitializeCharacter();

            DiegoStates.Init();
            DiegoTokens.Init();

            // Must run before AdditionalBodySetup, which hands DiegoAssets.theWorldModel to the
            // stand definition.
            DiegoAssets.Init(assetBundle);

            // State machines are built before skills because every skill def names the machine it
            // runs on: "Body", "Weapon" or "Weapon2".
            InitializeEntityStateMachines();
            InitializeSkills();
            InitializeSkins();
            InitializeCharacterMaster();

            AdditionalBodySetup();
        }

        private void AdditionalBodySetup()
        {
            // Scaling with *= keeps any scale the prefab already had; for example, 1.0 becomes
            // 1.34, and 2.0 would become 2.68.
            characterModelObject.transform.localScale *= modelScale;

            if (displayPrefab)
            {
                displayPrefab.transform.localScale *= modelScale;
                // With the Euler rotation on the left, a 113° yaw is applied about the parent's up
                // axis on top of the display's current rotation.
                displayPrefab.transform.localRotation = Quaternion.Euler(0f, 113f, 0f) * displayPrefab.transform.localRotation;
            }

            // Puts the model's SwordHitbox under a hitbox group named SwordGroup.
            Modules.Prefabs.SetupHitBoxGroup(characterModelObject, "SwordGroup", new[] { "SwordHitbox" });

            // Diego's sounds are Wwise events, so the body needs an AkGameObj
            // or AkSoundEngine.PostEvent has nothing to play them on.
            if (!bodyPrefab.GetComponent<AkGameObj>())
                bodyPrefab.AddComponent<AkGameObj>();

            bodyPrefab.AddComponent<Components.TimeStop>();

            // Registers the body as a stand user under bodyName; the stand model comes from
            // DiegoAssets, so this depends on DiegoAssets.Init having already run.
            Modules.Stands.Stands.AddStandUser(bodyPrefab, bodyName, new Modules.Stands.StandDefinition
            {
                standNameToken = "TELTELIX_DIEGO_STAND_NAME",

                color = new Color(1f, 0.82f, 0.25f),

                standModelPrefab = DiegoAssets.theWorldModel,
                modelScale = 1.29f,
                actionModelScale = 1.5f,

                standOffset = new Vector3(0.7f, 0f, -1f),
                standoffFromTarget = 1.3f,

                hitboxCenter = new Vector3(0f, 0f, 1.2f),
                hitboxSize = new Vector3(3.3f, 3.3f, 3.5f),

                maxGauge = 130f
            });

            // MudaRush finds this tracker through StandTracker.Of and locks onto its current
            // target, which lies within the 15-unit range set here.
            var tracker = bodyPrefab.AddComponent<Modules.Stands.StandTracker>();
            tracker.maxTrackingDistance = 15f;

            // Both the body and the display get a loader for the vanilla soundbanks; displayPrefab
            // may be null, and the check then skips it.
            foreach (var go in new[] { bodyPrefab, displayPrefab })
                if (go)
                    go.AddComponent<RoR2.WwiseUtils.SoundbankLoader>().soundbankStrings = Modules.SharedEffects.vanillaSoundbanks;
        }

        public override void InitializeEntityStateMachines()
        {
            // Existing machines are cleared first, so only the three added below exist on the
            // body.
            Modules.Prefabs.ClearEntityStateMachines(bodyPrefab);

            // The Body machine is given GenericCharacterMain and SpawnTeleporterState; the utility
            // dash also runs on this machine.
            Modules.Prefabs.AddMainEntityStateMachine(bodyPrefab, "Body", typeof(EntityStates.GenericCharacterMain), typeof(EntityStates.SpawnTeleporterState));

            // Weapon hosts the primary; Weapon2 hosts the knives, rush, time skip and ultimate.
            // Since a machine holds one state at a time, those four never run together, though any
            // of them can overlap the primary.
            Modules.Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon");
            Modules.Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon2");
        }

        public override void InitializeSkills()
        {
            // Existing generic skills are removed first, so the slots below start empty.
            Modules.Skills.ClearGenericSkills(bodyPrefab);

            bodyPrefab.GetComponent<SkillLocator>().passiveSkill = new SkillLocator.PassiveSkill
            {
                enabled = true,
                skillNameToken = "TELTELIX_DIEGO_PASSIVE_NAME",
                skillDescriptionToken = "TELTELIX_DIEGO_PASSIVE_DESCRIPTION",
                keywordToken = "KEYWORD_JJBA_STAND",
                icon = Icon<Sprite>("texDiegoPassive", "texPassiveIcon")
            };

            #region primary
            // Primary — The World throws three punches.
            Modules.Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Primary, false);

            // A stepped def cycles TheWorldPunch through three combo steps; if the skill is not
            // used again within 0.5 s of a step ending, the next press starts from the first step.
            var theWorldPunch = Modules.Skills.CreateSkillDef<RoR2.Skills.SteppedSkillDef>(new Modules.SkillDefInfo(
                "DiegoTheWorld",
                "TELTELIX_DIEGO_PRIMARY_PUNCH_NAME",
                "TELTELIX_DIEGO_PRIMARY_PUNCH_DESCRIPTION",
                Icon<Sprite>("texDiegoPrimary", "texPrimaryIcon"),
                new EntityStates.SerializableEntityStateType(typeof(SkillStates.TheWorldPunch)),
                "Weapon",
                true));

            theWorldPunch.stepCount = 3;
            theWorldPunch.stepGraceDuration = 0.5f;

            Modules.Skills.AddPrimarySkills(bodyPrefab, theWorldPunch);
            #endregion

            #region secondary
            // Secondary — throw knives.
            Modules.Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Secondary, false);

            // Holds two charges, regains one every 3.5 s and starts full when assigned; since
            // mustKeyPress is false, holding the key keeps throwing while stock remains.
            var knives = Modules.Skills.CreateSkillDef(new Modules.SkillDefInfo
            {
                skillName = "DiegoKnifeThrow",
                skillNameToken = "TELTELIX_DIEGO_SECONDARY_KNIVES_NAME",
                skillDescriptionToken = "TELTELIX_DIEGO_SECONDARY_KNIVES_DESCRIPTION",
                skillIcon = Icon<Sprite>("texDiegoSecondary", "texSecondaryIcon"),

                activationState = new EntityStates.SerializableEntityStateType(typeof(SkillStates.KnifeThrow)),
                activationStateMachineName = "Weapon2",
                interruptPriority = EntityStates.InterruptPriority.Skill,

                baseRechargeInterval = 3.5f,
                baseMaxStock = 2,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                fullRestockOnAssign = true,

                mustKeyPress = false,
                isCombatSkill = true,
                cancelSprintingOnActivation = true
            });

            Modules.Skills.AddSecondarySkills(bodyPrefab, knives);
            #endregion

            #region utility
            // Utility — The World's rapid charge.
            Modules.Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Utility, false);

            // The dash runs on the Body machine at PrioritySkill, so it replaces the movement
            // state rather than sharing Weapon2 with the other stand skills.
            var dash = Modules.Skills.CreateSkillDef<Modules.Stands.StandSkillDef>(new Modules.SkillDefInfo
            {
                skillName = "DiegoTheWorldCharge",
                skillNameToken = "TELTELIX_DIEGO_UTILITY_DASH_NAME",
                skillDescriptionToken = "TELTELIX_DIEGO_UTILITY_DASH_DESCRIPTION",
                keywordTokens = new[] { "KEYWORD_JJBA_STAND" },
                skillIcon = Icon<Sprite>("texDiegoUtility", "texUtilityIcon"),

                activationState = new EntityStates.SerializableEntityStateType(typeof(SkillStates.TheWorldDash)),
                activationStateMachineName = "Body",
                interruptPriority = EntityStates.InterruptPriority.PrioritySkill,

                baseRechargeInterval = 6f,
                baseMaxStock = 1,
                fullRestockOnAssign = true,

                isCombatSkill = true,
                forceSprintDuringState = true
            });
            // Stand costs are set on the StandSkillDef after creation, because SkillDefInfo
            // carries no such field: 18 here, 30 for the rush, 20 for the time skip and 50 for the
            // ultimate.
            dash.standCost = 18f;

            Modules.Skills.AddUtilitySkills(bodyPrefab, dash);
            #endregion

            #region special
            #region muda rush
            // Special — Muda Rush, twelve punches and a big one.
            Modules.Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Special, false);

            var rush = Modules.Skills.CreateSkillDef<Modules.Stands.StandSkillDef>(new Modules.SkillDefInfo
            {
                skillName = "DiegoMudaRush",
                skillNameToken = "TELTELIX_DIEGO_SPECIAL_RUSH_NAME",
                skillDescriptionToken = "TELTELIX_DIEGO_SPECIAL_RUSH_DESCRIPTION",
                keywordTokens = new[] { "KEYWORD_JJBA_STAND" },
                skillIcon = Icon<Sprite>("texDiegoSpecial", "texSpecialIcon"),

                activationState = new EntityStates.SerializableEntityStateType(typeof(SkillStates.MudaRush)),
                activationStateMachineName = "Weapon2",
                interruptPriority = EntityStates.InterruptPriority.Skill,

                baseRechargeInterval = 9f,
                baseMaxStock = 1,
                fullRestockOnAssign = true,

                isCombatSkill = true,
                cancelSprintingOnActivation = true
            });
            rush.standCost = 30f;

            Modules.Skills.AddSpecialSkills(bodyPrefab, rush);
            #endregion

            #region stands special
            // The time skip goes into no standard slot; ExtraSkills.AddStandSpecial attaches it
            // instead. It needs a fresh key press and does not cancel sprinting.
            var timeSkip = Modules.Skills.CreateSkillDef<Modules.Stands.StandSkillDef>(new Modules.SkillDefInfo
            {
                skillName = "DiegoTimeSkip",
                skillNameToken = "TELTELIX_DIEGO_STANDSPECIAL_NAME",
                skillDescriptionToken = "TELTELIX_DIEGO_STANDSPECIAL_DESCRIPTION",
                keywordTokens = new[] { "KEYWORD_JJBA_STAND" },
                skillIcon = Icon<Sprite>("texDiegoStandSpecial", "texDiegoUtility"),

                activationState = new EntityStates.SerializableEntityStateType(typeof(SkillStates.TimeSkip)),
                activationStateMachineName = "Weapon2",
                interruptPriority = EntityStates.InterruptPriority.Skill,

                baseRechargeInterval = 8f,
                baseMaxStock = 1,
                fullRestockOnAssign = true,

                mustKeyPress = true,
                isCombatSkill = true,
                cancelSprintingOnActivation = false
            });
            timeSkip.standCost = 20f;

            Modules.ExtraSkills.AddStandSpecial(bodyPrefab, timeSkip);
            #endregion
            #endregion

            #region ultimate
            // Ultimate — freeze the world.
            var ult = Modules.Skills.CreateSkillDef<Modules.Stands.StandSkillDef>(new Modules.SkillDefInfo
            {
                skillName = "DiegoTimeStop",
                skillNameToken = "TELTELIX_DIEGO_ULTIMATE_TIMESTOP_NAME",
                skillDescriptionToken = "TELTELIX_DIEGO_ULTIMATE_TIMESTOP_DESCRIPTION",
                keywordTokens = new[] { "KEYWORD_JJBA_STAND" },
                skillIcon = Icon<Sprite>("texDiegoUltimate", "texSpecialIcon"),

                activationState = new EntityStates.SerializableEntityStateType(typeof(SkillStates.TheWorldUltimate)),
                activationStateMachineName = "Weapon2",
                interruptPriority = EntityStates.InterruptPriority.Skill,

                baseRechargeInterval = 40f,
                baseMaxStock = 1,
                fullRestockOnAssign = true,

                mustKeyPress = true,
                isCombatSkill = true,
                cancelSprintingOnActivation = true
            });
            ult.standCost = 50f;

            // The ultimate gets its own generic skill and family, created under the strings
            // "TheWorld" and "Ultimate" instead of a SkillSlot.
            var ultFamily = Modules.Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, "TheWorld", "Ultimate", false);

            Modules.Skills.AddSkillToFamily(ultFamily.skillFamily, ult);
            #endregion

            // Points this body's ExtraSkills slot at the ultimate's GenericSkill, so the family
            // built above is the one that slot uses.
            Modules.ExtraSkills.Slots(bodyPrefab).skill = ultFamily;
        }

        public override void InitializeSkins()
        {
            // The skin controller goes on the model object and gets exactly one skin, built from
            // the model's current base renderer infos.
            var skinController = prefabCharacterModel.gameObject.AddComponent<ModelSkinController>();

            var defaultSkin = Modules.Skins.CreateSkinDef("DEFAULT_SKIN", Icon<Sprite>("texDiegoSkin", "texMainSkin"), prefabCharacterModel.baseRendererInfos, prefabCharacterModel.gameObject);

            skinController.skins = new[] { defaultSkin };
        }

        public override void InitializeCharacterMaster()
        {
            // The AI master is built from the finished bodyPrefab under masterName, which is why
            // this step runs after the skills.
            DiegoAI.Init(bodyPrefab, masterName);
        }
    }
}
