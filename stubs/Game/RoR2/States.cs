// Stand-in for the game (RoR2): entity state machines and the base entity states, run by the
// stand-in engine's fixed steps and frames.
using System;
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType = new SerializableEntityStateType(typeof(Idle));
        public SerializableEntityStateType mainStateType = new SerializableEntityStateType(typeof(Idle));

        public EntityState state { get; private set; }
        private EntityState nextState;

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            foreach (var machine in gameObject.GetComponents<EntityStateMachine>())
                if (machine.customName == customName)
                    return machine;
            return null;
        }

        private void Awake()
        {
            state = new Uninitialized { outer = this };
        }

        private void Start()
        {
            if (nextState == null && state is Uninitialized)
                SetState(initialStateType.Instantiate());
        }

        public void SetNextState(EntityState newNextState)
        {
            newNextState.outer = this;
            nextState = newNextState;
        }

        public void SetNextStateToMain() => SetNextState(mainStateType.Instantiate());

        public bool CanInterruptState(InterruptPriority interruptPriority) =>
            (nextState ?? state).GetMinimumInterruptPriority() <= interruptPriority;

        public bool SetInterruptState(EntityState newNextState, InterruptPriority interruptPriority)
        {
            if (!CanInterruptState(interruptPriority))
                return false;
            SetNextState(newNextState);
            return true;
        }

        public bool HasPendingState() => nextState != null;

        public void SetState(EntityState newState)
        {
            nextState = null;
            newState.outer = this;
            state?.OnExit();
            if (!(state is Uninitialized && newState is Idle))
                Debug.Log($"{name} [{customName}] enters {newState.GetType().Name}");
            state = newState;
            newState.OnEnter();
        }

        private void FixedUpdate()
        {
            if (nextState != null)
                SetState(nextState);
            state.FixedUpdate();
        }

        private void Update()
        {
            if (nextState != null)
                SetState(nextState);
            state.Update();
        }

        private void OnDestroy() => state?.OnExit();
    }
}

namespace EntityStates
{
    public enum InterruptPriority
    {
        Any,
        Skill,
        PrioritySkill,
        Pain,
        Stun,
        Frozen,
        Vehicle,
        Death
    }

    [Serializable]
    public struct SerializableEntityStateType
    {
        public string typeName;

        public SerializableEntityStateType(Type stateType)
        {
            typeName = stateType.AssemblyQualifiedName;
        }

        public Type stateType => typeName == null ? null : Type.GetType(typeName);

        internal EntityState Instantiate() => (EntityState)Activator.CreateInstance(stateType);
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float age { get; protected set; }
        public float fixedAge { get; protected set; }

        protected GameObject gameObject => outer.gameObject;
        protected Transform transform => outer.transform;
        protected CharacterBody characterBody => outer.GetComponent<CharacterBody>();
        protected HealthComponent healthComponent => outer.GetComponent<HealthComponent>();
        protected CharacterMotor characterMotor => outer.GetComponent<CharacterMotor>();
        protected CharacterDirection characterDirection => outer.GetComponent<CharacterDirection>();
        protected InputBankTest inputBank => outer.GetComponent<InputBankTest>();
        protected Rigidbody rigidbody => outer.GetComponent<Rigidbody>();
        protected RigidbodyMotor rigidbodyMotor => outer.GetComponent<RigidbodyMotor>();
        protected SkillLocator skillLocator => outer.GetComponent<SkillLocator>();
        protected ModelLocator modelLocator => outer.GetComponent<ModelLocator>();
        protected TeamComponent teamComponent => outer.GetComponent<TeamComponent>();

        /// <summary>We are the host and the local player: every state has authority.</summary>
        protected bool isAuthority => NetworkServer.active;

        public virtual void OnEnter()
        {
        }

        public virtual void OnExit()
        {
        }

        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;
        public virtual void Update() => age += Time.deltaTime;

        public virtual void OnSerialize(NetworkWriter writer)
        {
        }

        public virtual void OnDeserialize(NetworkReader reader)
        {
        }

        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

        protected T GetComponent<T>() where T : Component => outer.GetComponent<T>();

        protected static void Destroy(UnityEngine.Object obj) => UnityEngine.Object.Destroy(obj);

        protected Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;

        protected Animator GetModelAnimator()
        {
            var model = GetModelTransform();
            return model ? model.GetComponent<Animator>() : null;
        }

        protected Transform FindModelChild(string childName)
        {
            var model = GetModelTransform();
            var locator = model ? model.GetComponent<ChildLocator>() : null;
            return locator ? locator.FindChild(childName) : null;
        }

        protected void PlayAnimation(string layerName, string animationStateName)
        {
            var animator = GetModelAnimator();
            if (animator)
                animator.Play(animationStateName, animator.GetLayerIndex(layerName));
            Debug.Log($"{gameObject.name} animation {animationStateName} on {layerName}");
        }

        /// <summary>
        /// The rate parameter is always set to 1 here, so the clip plays at its natural speed and
        /// duration is only logged. The game's version sets that parameter so the clip fills
        /// duration.
        /// </summary>
        protected void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration,
            float transitionTime = 0f)
        {
            var animator = GetModelAnimator();
            if (animator)
            {
                animator.SetFloat(playbackRateParam, 1f);
                animator.CrossFadeInFixedTime(animationStateName, transitionTime, animator.GetLayerIndex(layerName));
            }
            Debug.Log($"{gameObject.name} animation {animationStateName} on {layerName} for {duration:0.##} s");
        }

        protected void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration,
            float crossfadeDuration) => PlayAnimation(layerName, animationStateName, playbackRateParam, duration, crossfadeDuration);
    }

    public class BaseState : EntityState
    {
        protected float damageStat;
        protected float attackSpeedStat = 1f;
        protected float critStat;
        protected float moveSpeedStat;

        public override void OnEnter()
        {
            base.OnEnter();
            if (characterBody)
            {
                damageStat = characterBody.damage;
                attackSpeedStat = characterBody.attackSpeed;
                critStat = characterBody.crit;
                moveSpeedStat = characterBody.moveSpeed;
            }
        }

        protected Ray GetAimRay() => inputBank ? inputBank.GetAimRay() : new Ray(transform.position, transform.forward);

        protected bool RollCrit() => RoR2.Util.CheckRoll(critStat);

        protected RoR2.TeamIndex GetTeam() => teamComponent ? teamComponent.teamIndex : RoR2.TeamIndex.Neutral;

        /// <summary>
        /// Duration and snap are ignored in this stub: it turns the body once toward the aim
        /// direction. The game's version keeps the body facing its aim for the given time and turns
        /// instantly only when snap is set.
        /// </summary>
        protected void StartAimMode(float duration = 2f, bool snap = false)
        {
            if (characterDirection && inputBank)
                characterDirection.forward = inputBank.aimDirection;
        }
    }

    public class BaseSkillState : BaseState
    {
        public RoR2.GenericSkill activatorSkillSlot { get; set; }
    }

    public class Uninitialized : EntityState
    {
    }

    public class Idle : EntityState
    {
    }

    /// <summary>Walks the body along its move input.</summary>
    public class GenericCharacterMain : BaseState
    {
        /// <summary>
        /// Writes horizontal velocity straight from move input times move speed and keeps the
        /// vertical part. The game's main state instead hands the input to the motor and also
        /// handles jumping, sprinting and aiming, none of which happen here.
        /// </summary>
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (characterMotor && inputBank)
            {
                var velocity = inputBank.moveVector * moveSpeedStat;
                velocity.y = characterMotor.velocity.y;
                characterMotor.velocity = velocity;
            }
        }
    }

    public class SpawnTeleporterState : BaseState
    {
        /// <summary>
        /// Moves to the main state on its first fixed step, so spawning takes no time here, unlike
        /// the game's state, which first waits out a spawn duration.
        /// </summary>
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }

    public class StunState : BaseState
    {
        public float stunDuration = 1f;

        public override void OnEnter()
        {
            base.OnEnter();
            Debug.Log($"{gameObject.name} is stunned for {stunDuration:0.##} s");
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= stunDuration)
                outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Pain;
    }
}
