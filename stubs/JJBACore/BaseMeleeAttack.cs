// Replacement for the core plugin's melee base state (JJBAMod.Modules.BaseStates): one swing of
// a combo, its overlap attack, hit stop and hop.
using EntityStates;
using RoR2;
using RoR2.Audio;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace JJBAMod.Modules.BaseStates
{
    /// <summary>
    /// A swing whose settings the subclass sets before OnEnter: it lasts baseDuration / attack
    /// speed, swings at attackStartPercentTime and hits through the hitbox group until
    /// attackEndPercentTime, and may be cut by another swing after earlyExitPercentTime.
    /// </summary>
    public class BaseMeleeAttack : BaseSkillState, SteppedSkillDef.IStepSetter
    {
        public int swingIndex;

        protected string hitboxGroupName = "SwordGroup";
        protected DamageTypeCombo damageType = DamageTypeCombo.GenericPrimary;
        protected float damageCoefficient = 3.5f;
        protected float procCoefficient = 1f;
        protected float pushForce = 300f;
        protected Vector3 bonusForce = Vector3.zero;
        protected float baseDuration = 1f;
        protected float attackStartPercentTime = 0.2f;
        protected float attackEndPercentTime = 0.4f;
        protected float earlyExitPercentTime = 0.4f;
        protected float hitStopDuration = 0.012f;
        protected float attackRecoil = 0.75f;
        protected float hitHopVelocity = 4f;
        protected bool aimUser = true;
        protected string swingSoundString = "";
        protected string hitSoundString = "";
        protected string muzzleString = "SwingCenter";
        protected string playbackRateParam = "Slash.playbackRate";
        protected GameObject swingEffectPrefab;
        protected GameObject hitEffectPrefab;
        protected GameObject swingSoundSource;
        protected NetworkSoundEventIndex impactSound = NetworkSoundEventIndex.Invalid;

        protected float duration;
        private float stopwatch;
        private bool hasSwung;
        private bool hasHopped;
        private float hitPauseTimer;
        private Vector3 storedVelocity;
        private OverlapAttack attack;

        public void SetStep(int i) => swingIndex = i;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            if (aimUser)
                StartAimMode(duration + 0.5f);
            PlayAttackAnimation();
            attack = new OverlapAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                damage = damageCoefficient * damageStat,
                procCoefficient = procCoefficient,
                hitEffectPrefab = hitEffectPrefab,
                forceVector = bonusForce,
                pushAwayForce = pushForce,
                hitBoxGroup = FindHitBoxGroup(hitboxGroupName),
                isCrit = RollCrit(),
                damageType = damageType,
                impactSound = impactSound
            };
            ModifyOverlapAttack(attack);
        }

        private HitBoxGroup FindHitBoxGroup(string groupName)
        {
            var model = GetModelTransform();
            if (model)
                foreach (var group in model.GetComponents<HitBoxGroup>())
                    if (group.groupName == groupName)
                        return group;
            return null;
        }

        protected virtual void ModifyOverlapAttack(OverlapAttack overlapAttack)
        {
        }

        protected virtual void PlayAttackAnimation() =>
            PlayCrossfade("Gesture, Override", "Slash" + (1 + swingIndex), playbackRateParam, duration, 0.05f);

        protected virtual void PlaySwingEffect()
        {
            var muzzle = FindModelChild(muzzleString);
            if (swingEffectPrefab)
                EffectManager.SpawnEffect(swingEffectPrefab, new EffectData { origin = muzzle ? muzzle.position : transform.position, scale = 1f }, true);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (hitPauseTimer > 0f)
            {
                hitPauseTimer -= Time.fixedDeltaTime;
                if (characterMotor)
                    characterMotor.velocity = Vector3.zero;
                if (hitPauseTimer <= 0f && characterMotor)
                    characterMotor.velocity = storedVelocity;
                return;
            }
            stopwatch += Time.fixedDeltaTime;

            if (!hasSwung && stopwatch >= duration * attackStartPercentTime)
            {
                hasSwung = true;
                Util.PlaySound(swingSoundString, swingSoundSource ? swingSoundSource : gameObject);
                PlaySwingEffect();
            }
            if (isAuthority && hasSwung && stopwatch <= duration * attackEndPercentTime && attack.Fire())
                OnHitEnemyAuthority();
            if (isAuthority && stopwatch >= duration)
                outer.SetNextStateToMain();
        }

        private void OnHitEnemyAuthority()
        {
            Util.PlaySound(hitSoundString, gameObject);
            if (!hasHopped && characterMotor && hitHopVelocity > 0f)
            {
                hasHopped = true;
                characterMotor.velocity.y = Mathf.Max(characterMotor.velocity.y, hitHopVelocity);
                Debug.Log($"{gameObject.name} hops {hitHopVelocity:0.##} m/s");
            }
            if (hitStopDuration > 0f)
            {
                hitPauseTimer = hitStopDuration / attackSpeedStat;
                storedVelocity = characterMotor ? characterMotor.velocity : Vector3.zero;
                Debug.Log($"{gameObject.name} hit stop {hitPauseTimer:0.###} s");
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority() =>
            stopwatch >= duration * earlyExitPercentTime ? InterruptPriority.Any : InterruptPriority.Skill;

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(swingIndex);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            swingIndex = reader.ReadInt32();
        }
    }
}
