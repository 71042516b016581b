// Stand-in for the game (RoR2): skills (stock, cooldown, the stepped combo) and the AI master's
// components, which only keep their values.
using System;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public string[] keywordTokens = new string[0];
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority = InterruptPriority.Any;
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;
        public bool fullRestockOnAssign = true;
        public bool isCombatSkill = true;
        public bool mustKeyPress;
        public bool cancelSprintingOnActivation = true;
        public bool forceSprintDuringState;

        public virtual bool CanExecute(GenericSkill skillSlot) =>
            skillSlot.stateMachine && !skillSlot.stateMachine.HasPendingState()
                                   && skillSlot.stateMachine.CanInterruptState(interruptPriority);

        public virtual bool IsReady(GenericSkill skillSlot) => skillSlot.stock >= requiredStock && CanExecute(skillSlot);

        protected virtual EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            var state = activationState.Instantiate();
            if (state is BaseSkillState skillState)
                skillState.activatorSkillSlot = skillSlot;
            return state;
        }

        /// <summary>
        /// Unlike the game's SkillDef, this stub only queues the state and spends stock:
        /// cancelSprintingOnActivation and forceSprintDuringState are never read, so firing a skill
        /// leaves sprinting as it was.
        /// </summary>
        public virtual void OnExecute(GenericSkill skillSlot)
        {
            skillSlot.stateMachine.SetInterruptState(InstantiateNextState(skillSlot), interruptPriority);
            skillSlot.stock -= stockToConsume;
        }

        public virtual void OnFixedUpdate(GenericSkill skillSlot)
        {
        }
    }

    public class SteppedSkillDef : SkillDef
    {
        public interface IStepSetter
        {
            void SetStep(int i);
        }

        public int stepCount = 2;
        public float stepGraceDuration = 0.1f;

        protected override EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            var state = base.InstantiateNextState(skillSlot);
            if (state is IStepSetter stepSetter)
                stepSetter.SetStep(skillSlot.step);
            skillSlot.step = (skillSlot.step + 1) % stepCount;
            return state;
        }

        /// <summary>The combo restarts once the machine has been free of this skill for the grace time.</summary>
        public override void OnFixedUpdate(GenericSkill skillSlot)
        {
            if (skillSlot.stateMachine && skillSlot.stateMachine.state != null
                && skillSlot.stateMachine.state.GetType() == activationState.stateType)
            {
                skillSlot.stepResetTimer = 0f;
                return;
            }
            skillSlot.stepResetTimer += Time.fixedDeltaTime;
            if (skillSlot.stepResetTimer > stepGraceDuration)
                skillSlot.step = 0;
        }
    }

    public class SkillFamily : ScriptableObject
    {
        [Serializable]
        public struct Variant
        {
            public SkillDef skillDef;
            public UnlockableDef unlockableDef;
        }

        public Variant[] variants = new Variant[0];

        public SkillDef defaultSkillDef => variants.Length > 0 ? variants[0].skillDef : null;
    }
}

namespace RoR2
{
    public class GenericSkill : MonoBehaviour
    {
        public string skillName;
        [SerializeField]
        private SkillFamily _skillFamily;
        public bool hideInCharacterSelect;

        public SkillFamily skillFamily
        {
            get => _skillFamily;
            set => _skillFamily = value;
        }

        /// <summary>
        /// This stub always takes the family's first variant, so its other variants can never be
        /// active. The game's slot instead uses the variant picked in the loadout and honours skill
        /// overrides.
        /// </summary>
        public SkillDef skillDef => _skillFamily ? _skillFamily.defaultSkillDef : null;
        public EntityStateMachine stateMachine { get; private set; }
        public CharacterBody characterBody { get; private set; }
        public int stock;
        public float rechargeStopwatch;
        internal int step;
        internal float stepResetTimer;

        public int maxStock => skillDef ? skillDef.baseMaxStock : 0;
        /// <summary>
        /// Uses the bare base interval and base stock. The game's slot also scales the cooldown and
        /// adds bonus stock from the body, which this stub never applies, here or in FixedUpdate.
        /// </summary>
        public float cooldownRemaining => stock >= maxStock ? 0f : skillDef.baseRechargeInterval - rechargeStopwatch;

        private void Awake()
        {
            characterBody = GetComponent<CharacterBody>();
            if (skillDef)
            {
                stateMachine = EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName);
                stock = skillDef.fullRestockOnAssign ? maxStock : 0;
            }
        }

        public bool IsReady() => skillDef && skillDef.IsReady(this);

        public bool ExecuteIfReady()
        {
            if (!IsReady())
                return false;
            skillDef.OnExecute(this);
            return true;
        }

        private void FixedUpdate()
        {
            if (!skillDef)
                return;
            skillDef.OnFixedUpdate(this);
            if (stock >= maxStock)
            {
                rechargeStopwatch = 0f;
                return;
            }
            rechargeStopwatch += Time.fixedDeltaTime;
            if (rechargeStopwatch >= skillDef.baseRechargeInterval)
            {
                rechargeStopwatch -= skillDef.baseRechargeInterval;
                stock = Mathf.Min(maxStock, stock + skillDef.rechargeStock);
                Debug.Log($"{name} {skillDef.skillName} recharged to {stock} stock");
            }
        }
    }
}

namespace RoR2.CharacterAI
{
    public class BaseAI : MonoBehaviour
    {
        public float aimVectorDampTime;
        public float aimVectorMaxSpeed;
    }

    public class AISkillDriver : MonoBehaviour
    {
        public enum TargetType
        {
            CurrentEnemy
        }

        public enum MovementType
        {
            ChaseMoveTarget,
            StrafeMovetarget
        }

        public enum AimType
        {
            MoveDirection
        }

        public enum ButtonPressType
        {
            Hold
        }

        public string customName;
        public SkillSlot skillSlot;
        public SkillDef requiredSkill;
        public bool requireSkillReady;
        public bool requireEquipmentReady;
        public float minUserHealthFraction = float.NegativeInfinity;
        public float maxUserHealthFraction = float.PositiveInfinity;
        public float minTargetHealthFraction = float.NegativeInfinity;
        public float maxTargetHealthFraction = float.PositiveInfinity;
        public float minDistance;
        public float maxDistance = float.PositiveInfinity;
        public bool selectionRequiresTargetLoS;
        public bool selectionRequiresOnGround;
        public bool selectionRequiresAimTarget;
        public int maxTimesSelected = -1;
        public TargetType moveTargetType;
        public bool activationRequiresTargetLoS;
        public bool activationRequiresAimTargetLoS;
        public bool activationRequiresAimConfirmation;
        public MovementType movementType;
        public float moveInputScale = 1f;
        public AimType aimType;
        public bool ignoreNodeGraph;
        public bool shouldSprint;
        public bool shouldFireEquipment;
        public ButtonPressType buttonPressType;
        public float driverUpdateTimerOverride = -1f;
        public bool resetCurrentEnemyOnNextDriverSelection;
        public bool noRepeat;
        public AISkillDriver nextHighPriorityOverride;
    }
}
