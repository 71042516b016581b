// Replacement for the core plugin's character base (JJBAMod.Modules.Characters): builds a survivor's
// body prefab from the game's body template and registers the survivor.
using JJBAMod.Modules;
using R2API;
using RoR2;
using UnityEngine;

namespace JJBAMod.Modules.Characters
{
    public class BodyInfo
    {
        public string bodyName;
        public string bodyNameToken;
        public string subtitleNameToken;
        public Texture characterPortrait;
        public Color bodyColor = Color.white;
        public float sortPosition = 100f;
        public GameObject crosshair;
        public GameObject podPrefab;
        public float maxHealth = 100f;
        public float healthRegen = 1f;
        public float armor;
        public float moveSpeed = 7f;
        public int jumpCount = 1;
        public float damage = 12f;
        public float attackSpeed = 1f;
        public float crit = 1f;
        public float cameraParamsVerticalOffset = 1.37f;
        public float cameraParamsDepth = -10f;
    }

    public class ItemDisplaysBase
    {
    }

    public abstract class SurvivorBase<T> where T : SurvivorBase<T>, new()
    {
        public static T instance;

        public abstract string assetBundleName { get; }
        public abstract string bodyName { get; }
        public abstract string masterName { get; }
        public abstract string modelPrefabName { get; }
        public abstract string displayPrefabName { get; }
        public abstract string survivorTokenPrefix { get; }
        public abstract BodyInfo bodyInfo { get; }
        public abstract CustomRendererInfo[] customRendererInfos { get; }
        public abstract UnlockableDef characterUnlockableDef { get; }
        public abstract ItemDisplaysBase itemDisplays { get; }

        public abstract AssetBundle assetBundle { get; protected set; }
        public abstract GameObject bodyPrefab { get; protected set; }
        public abstract CharacterBody prefabCharacterBody { get; protected set; }
        public abstract GameObject characterModelObject { get; protected set; }
        public abstract CharacterModel prefabCharacterModel { get; protected set; }
        public abstract GameObject displayPrefab { get; protected set; }

        public virtual void Initialize()
        {
            instance = this as T;
            InitializeCharacter();
        }

        /// <summary>
        /// Clones the game's body template, puts the bundle's model in, fills the body from BodyInfo
        /// and registers the body and the survivor.
        /// </summary>
        public virtual void InitializeCharacter()
        {
            if (!assetBundle)
                assetBundle = Asset.LoadAssetBundle(assetBundleName);
            var info = bodyInfo;

            bodyPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody").InstantiateClone(bodyName);
            prefabCharacterBody = bodyPrefab.GetComponent<CharacterBody>();
            prefabCharacterBody.baseNameToken = info.bodyNameToken;
            prefabCharacterBody.subtitleNameToken = info.subtitleNameToken;
            prefabCharacterBody.portraitIcon = info.characterPortrait;
            prefabCharacterBody.bodyColor = info.bodyColor;
            prefabCharacterBody.defaultCrosshairPrefab = info.crosshair;
            prefabCharacterBody.preferredPodPrefab = info.podPrefab;
            prefabCharacterBody.baseMaxHealth = info.maxHealth;
            prefabCharacterBody.baseRegen = info.healthRegen;
            prefabCharacterBody.baseArmor = info.armor;
            prefabCharacterBody.baseMoveSpeed = info.moveSpeed;
            prefabCharacterBody.baseJumpCount = info.jumpCount;
            prefabCharacterBody.baseDamage = info.damage;
            prefabCharacterBody.baseAttackSpeed = info.attackSpeed;
            prefabCharacterBody.baseCrit = info.crit;

            var modelLocator = bodyPrefab.GetComponent<ModelLocator>();
            if (modelLocator.modelTransform)
                Object.DestroyImmediate(modelLocator.modelTransform.gameObject);
            characterModelObject = Object.Instantiate(assetBundle.LoadAsset<GameObject>(modelPrefabName), modelLocator.modelBaseTransform, false);
            characterModelObject.name = modelPrefabName;
            modelLocator.modelTransform = characterModelObject.transform;

            prefabCharacterModel = characterModelObject.GetComponent<CharacterModel>();
            if (!prefabCharacterModel)
                prefabCharacterModel = characterModelObject.AddComponent<CharacterModel>();
            prefabCharacterModel.body = prefabCharacterBody;
            var childLocator = characterModelObject.GetComponent<ChildLocator>();
            var rendererInfos = new System.Collections.Generic.List<CharacterModel.RendererInfo>();
            foreach (var custom in customRendererInfos)
            {
                var child = childLocator ? childLocator.FindChild(custom.childName) : null;
                var renderer = child ? child.GetComponent<Renderer>() : null;
                if (renderer)
                    rendererInfos.Add(new CharacterModel.RendererInfo
                    {
                        renderer = renderer,
                        defaultMaterial = renderer.sharedMaterial,
                        ignoreOverlays = custom.ignoreOverlays
                    });
            }
            prefabCharacterModel.baseRendererInfos = rendererInfos.ToArray();

            var display = assetBundle.LoadAsset<GameObject>(displayPrefabName);
            displayPrefab = display ? display.InstantiateClone(displayPrefabName, false) : null;

            Content.AddCharacterBodyPrefab(bodyPrefab);
            var survivor = ScriptableObject.CreateInstance<SurvivorDef>();
            survivor.name = bodyName;
            survivor.cachedName = bodyName;
            survivor.bodyPrefab = bodyPrefab;
            survivor.displayPrefab = displayPrefab;
            survivor.displayNameToken = survivorTokenPrefix + "NAME";
            survivor.descriptionToken = survivorTokenPrefix + "DESCRIPTION";
            survivor.outroFlavorToken = survivorTokenPrefix + "OUTRO_FLAVOR";
            survivor.mainEndingEscapeFailureFlavorToken = survivorTokenPrefix + "OUTRO_FAILURE";
            survivor.primaryColor = info.bodyColor;
            survivor.desiredSortPosition = info.sortPosition;
            survivor.unlockableDef = characterUnlockableDef;
            Content.AddSurvivorDef(survivor);
        }

        public abstract void InitializeEntityStateMachines();
        public abstract void InitializeSkills();
        public abstract void InitializeSkins();
        public abstract void InitializeCharacterMaster();
    }
}
