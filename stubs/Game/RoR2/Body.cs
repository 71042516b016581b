// Stand-in for the game (RoR2): character bodies, health and damage, hurtboxes, movement and input,
// each doing the plainest real version of what the plugin depends on.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class CharacterBody : MonoBehaviour
    {
        private static readonly List<CharacterBody> instances = new List<CharacterBody>();
        public static readonly ReadOnlyCollection<CharacterBody> readOnlyInstancesList = instances.AsReadOnly();

        public string baseNameToken;
        public string subtitleNameToken;
        public Texture portraitIcon;
        public Color bodyColor = Color.white;
        public GameObject defaultCrosshairPrefab;
        public GameObject preferredPodPrefab;
        public float baseMaxHealth = 100f;
        public float baseRegen = 1f;
        public float baseArmor;
        public float baseMoveSpeed = 7f;
        public int baseJumpCount = 1;
        public float baseDamage = 12f;
        public float baseAttackSpeed = 1f;
        public float baseCrit = 1f;
        public bool isChampion;
        public float radius = 0.5f;

        public HealthComponent healthComponent { get; private set; }
        public TeamComponent teamComponent { get; private set; }
        public InputBankTest inputBank { get; private set; }
        public CharacterMotor characterMotor { get; private set; }
        public CharacterDirection characterDirection { get; private set; }
        public SkillLocator skillLocator { get; private set; }
        public ModelLocator modelLocator { get; private set; }

        /// <summary>
        /// These return the base values unchanged here; in the game RecalculateStats derives them
        /// from level, items and buffs.
        /// </summary>
        public float maxHealth => baseMaxHealth;
        public float moveSpeed => baseMoveSpeed;
        public float damage => baseDamage;
        public float attackSpeed => baseAttackSpeed;
        public float crit => baseCrit;

        public Vector3 footPosition => transform.position;
        public Vector3 corePosition => transform.position + Vector3.up * radius;
        public Vector3 aimOrigin => corePosition;

        public HurtBox mainHurtBox
        {
            get
            {
                var group = modelLocator && modelLocator.modelTransform ? modelLocator.modelTransform.GetComponent<HurtBoxGroup>() : null;
                return group ? group.mainHurtBox : null;
            }
        }

        private readonly List<(BuffDef buff, float left)> timedBuffs = new List<(BuffDef, float)>();

        private void Awake()
        {
            healthComponent = GetComponent<HealthComponent>();
            teamComponent = GetComponent<TeamComponent>();
            inputBank = GetComponent<InputBankTest>();
            characterMotor = GetComponent<CharacterMotor>();
            characterDirection = GetComponent<CharacterDirection>();
            skillLocator = GetComponent<SkillLocator>();
            modelLocator = GetComponent<ModelLocator>();
            instances.Add(this);
        }

        private void OnDestroy() => instances.Remove(this);

        public void AddTimedBuff(BuffDef buffDef, float duration)
        {
            // Each call adds a separate entry here whatever canStack says; in the game a buff that
            // cannot stack is refreshed rather than added a second time.
            timedBuffs.Add((buffDef, duration));
            Debug.Log($"{name} gains buff {buffDef.name} for {duration:0.##} s");
        }

        public bool HasBuff(BuffDef buffDef) => timedBuffs.Exists(b => b.buff == buffDef);

        private void FixedUpdate()
        {
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
            {
                var left = timedBuffs[i].left - Time.fixedDeltaTime;
                if (left > 1e-4f)
                {
                    timedBuffs[i] = (timedBuffs[i].buff, left);
                    continue;
                }
                Debug.Log($"{name} loses buff {timedBuffs[i].buff.name}");
                timedBuffs.RemoveAt(i);
            }
        }
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health;
        public CharacterBody body { get; private set; }
        public bool alive => health > 0f;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            health = body ? body.maxHealth : 100f;
        }

        public void TakeDamage(DamageInfo damageInfo)
        {
            if (!alive)
                return;
            if (body && body.HasBuff(RoR2Content.Buffs.HiddenInvincibility))
            {
                Debug.Log($"{name} ignores {damageInfo.damage:0.##} damage (invincible)");
                return;
            }
            // The damage is taken exactly as given here: crit, armor, shields, barrier, force and
            // procs play no part, unlike the game's TakeDamage.
            health -= damageInfo.damage;
            var attacker = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
            var coefficient = attacker && attacker.damage > 0f ? $" ({damageInfo.damage / attacker.damage:0.##} x {attacker.name}'s damage)" : "";
            Debug.Log($"{name} takes {damageInfo.damage:0.##} damage{coefficient}, {damageInfo.damageType}, health {Mathf.Max(health, 0f):0.##}");
            if ((damageInfo.damageType.damageType & DamageType.Stun1s) != 0)
            {
                var stateOnHurt = GetComponent<SetStateOnHurt>();
                if (stateOnHurt)
                    stateOnHurt.SetStun(1f);
            }
            if (!alive)
                Debug.Log($"{name} dies");
        }
    }

    public class DamageInfo
    {
        public GameObject attacker;
        public GameObject inflictor;
        public float damage;
        public bool crit;
        public Vector3 position;
        public Vector3 force;
        public float procCoefficient = 1f;
        public DamageTypeCombo damageType;
    }

    [Flags]
    public enum DamageType : uint
    {
        Generic = 0,
        Stun1s = 1 << 0,
        IgniteOnHit = 1 << 1,
        BleedOnHit = 1 << 2
    }

    [Flags]
    public enum DamageSource : uint
    {
        NoneSpecified = 0,
        Primary = 1,
        Secondary = 2,
        Utility = 4,
        Special = 8
    }

    [Serializable]
    public struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageSource damageSource;

        public DamageTypeCombo(DamageType damageType, DamageSource damageSource)
        {
            this.damageType = damageType;
            this.damageSource = damageSource;
        }

        public static DamageTypeCombo GenericPrimary => new DamageTypeCombo(DamageType.Generic, DamageSource.Primary);
        public static DamageTypeCombo GenericSecondary => new DamageTypeCombo(DamageType.Generic, DamageSource.Secondary);
        public static DamageTypeCombo GenericUtility => new DamageTypeCombo(DamageType.Generic, DamageSource.Utility);
        public static DamageTypeCombo GenericSpecial => new DamageTypeCombo(DamageType.Generic, DamageSource.Special);

        public static implicit operator DamageTypeCombo(DamageType damageType) => new DamageTypeCombo(damageType, DamageSource.NoneSpecified);

        public static DamageTypeCombo operator |(DamageTypeCombo a, DamageTypeCombo b) =>
            new DamageTypeCombo(a.damageType | b.damageType, a.damageSource | b.damageSource);

        public override string ToString() => $"{damageType} {damageSource}";
    }

    public class HurtBox : MonoBehaviour
    {
        private static readonly List<HurtBox> all = new List<HurtBox>();

        public HealthComponent healthComponent;
        public HurtBoxGroup hurtBoxGroup;
        public short indexInGroup = -1;
        public bool isBullseye;

        /// <summary>The size the hurtbox covers around its position, from its collider.</summary>
        public float radius
        {
            get
            {
                var sphere = GetComponent<SphereCollider>();
                var capsule = GetComponent<CapsuleCollider>();
                float r = sphere ? sphere.radius : capsule ? capsule.radius : 0.5f;
                return r * Mathf.Max(transform.lossyScale.x, Mathf.Max(transform.lossyScale.y, transform.lossyScale.z));
            }
        }

        private void Awake() => all.Add(this);
        private void OnDestroy() => all.Remove(this);

        internal static List<HurtBox> All() => new List<HurtBox>(all);
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
        public HurtBox mainHurtBox;
    }

    public struct HurtBoxReference
    {
        public GameObject rootObject;
        public byte hurtBoxIndexPlusOne;

        public static HurtBoxReference FromHurtBox(HurtBox hurtBox)
        {
            if (!hurtBox || !hurtBox.healthComponent)
                return default;
            return new HurtBoxReference
            {
                rootObject = hurtBox.healthComponent.gameObject,
                hurtBoxIndexPlusOne = (byte)(hurtBox.indexInGroup + 1)
            };
        }

        public HurtBox ResolveHurtBox()
        {
            if (!rootObject || hurtBoxIndexPlusOne == 0)
                return null;
            var locator = rootObject.GetComponent<ModelLocator>();
            var group = locator && locator.modelTransform ? locator.modelTransform.GetComponent<HurtBoxGroup>() : null;
            return group && hurtBoxIndexPlusOne <= group.hurtBoxes.Length ? group.hurtBoxes[hurtBoxIndexPlusOne - 1] : null;
        }
    }

    public static class NetworkExtensions
    {
        public static void Write(this NetworkWriter writer, HurtBoxReference hurtBoxReference)
        {
            writer.Write(hurtBoxReference.rootObject);
            writer.Write(hurtBoxReference.hurtBoxIndexPlusOne);
        }

        public static HurtBoxReference ReadHurtBoxReference(this NetworkReader reader) => new HurtBoxReference
        {
            rootObject = reader.ReadGameObject(),
            hurtBoxIndexPlusOne = reader.ReadByte()
        };
    }

    /// <summary>Moves the body by its velocity each fixed step (no collisions); a body above the host's
    /// flat ground (y 0) falls under gravity and stops on it.</summary>
    public class CharacterMotor : MonoBehaviour
    {
        public Vector3 velocity;
        public float mass = 100f;

        private void FixedUpdate()
        {
            bool airborne = transform.position.y > 0f;
            if (airborne)
                velocity.y -= 9.81f * Time.fixedDeltaTime;
            var position = transform.position + velocity * Time.fixedDeltaTime;
            if (airborne && position.y <= 0f)
            {
                position.y = 0f;
                velocity.y = 0f;
            }
            transform.position = position;
        }
    }

    public class CharacterDirection : MonoBehaviour
    {
        public Vector3 moveVector;

        public Vector3 forward
        {
            get => transform.forward;
            set
            {
                value.y = 0f;
                if (value.sqrMagnitude > 1e-6f)
                    transform.rotation = Quaternion.LookRotation(value.normalized);
            }
        }
    }

    public class InputBankTest : MonoBehaviour
    {
        public Vector3 moveVector;
        private Vector3 aim;

        public Vector3 aimDirection
        {
            get => aim == Vector3.zero ? transform.forward : aim;
            set => aim = value.normalized;
        }

        public Vector3 aimOrigin
        {
            get
            {
                var body = GetComponent<CharacterBody>();
                return body ? body.aimOrigin : transform.position;
            }
        }

        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
    }

    public class RigidbodyMotor : MonoBehaviour
    {
        public Vector3 moveVector;
    }

    public class SetStateOnHurt : MonoBehaviour
    {
        public EntityStateMachine targetStateMachine;
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];
        public bool canBeStunned = true;

        public void SetStun(float duration)
        {
            if (!canBeStunned || !targetStateMachine)
                return;
            if (!targetStateMachine.CanInterruptState(EntityStates.InterruptPriority.Pain))
            {
                Debug.Log($"{name} can't be stunned now: {targetStateMachine.state.GetType().Name} holds it");
                return;
            }
            targetStateMachine.SetInterruptState(new EntityStates.StunState { stunDuration = duration }, EntityStates.InterruptPriority.Pain);
        }
    }

    /// <summary>
    /// Only the body prefab is kept here; the game's CharacterMaster also spawns and tracks that
    /// body.
    /// </summary>
    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
    }

    public enum SkillSlot
    {
        None = -1,
        Primary,
        Secondary,
        Utility,
        Special
    }

    public class SkillLocator : MonoBehaviour
    {
        [Serializable]
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken;
            public string skillDescriptionToken;
            public string keywordToken;
            public Sprite icon;
        }

        public GenericSkill primary;
        public GenericSkill secondary;
        public GenericSkill utility;
        public GenericSkill special;
        public PassiveSkill passiveSkill;

        public GenericSkill GetSkill(SkillSlot slot)
        {
            switch (slot)
            {
                case SkillSlot.Primary: return primary;
                case SkillSlot.Secondary: return secondary;
                case SkillSlot.Utility: return utility;
                case SkillSlot.Special: return special;
                default: return null;
            }
        }
    }
}
