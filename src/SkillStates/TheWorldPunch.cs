/*
 * Runs a primary combo swing with one of two profiles. The authority picks the stand profile only
 * when the stand can pay an attack-speed-scaled cost and a tracked target exists; otherwise Diego
 * swings himself, with hit stop, a hop and a longer duration. The choice, aim direction and locked
 * target are serialized so every peer builds the same attack. The stand profile also swaps in the
 * stand's hitbox group, sounds and animations.
 */
using EntityStates;
using JJBAMod.Modules;
using JJBAMod.Modules.BaseStates;
using JJBAMod.Modules.Stands;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace JJBAMod.Survivors.Diego.SkillStates
{
    public class TheWorldPunch : BaseMeleeAttack
    {
        private bool useStand;
        private Vector3 punchDirection;
        private HurtBoxReference lockedTarget;
        private StandUser standUser;

        public override void OnEnter()
        {
            standUser = GetComponent<StandUser>();
            // The cost falls as attack speed rises, with attack speed clamped at .1. Attack speed
            // 2 gives a cost of 2, while .05 is treated as .1 and gives 40.
            var cost = 4f / Mathf.Max(characterBody.attackSpeed, .1f);
            if (isAuthority)
            {
                punchDirection = GetAimRay().direction;
                var tracker = standUser && standUser.CanUseStand(cost)
                    ? StandTracker.Of(gameObject)
                    : null;
                var target = tracker ? tracker.GetTrackingTarget() : null;
                // This is true only when the tracker returned a hurt box. If the stand can't pay,
                // no tracker lookup happens and useStand stays false.
                useStand = target;
                lockedTarget = HurtBoxReference.FromHurtBox(target);
            }

            hitboxGroupName = "SwordGroup";
            damageType = DamageTypeCombo.GenericPrimary;
            procCoefficient = 1f;
            bonusForce = Vector3.zero;
            attackStartPercentTime = .2f;
            attackEndPercentTime = .4f;
            earlyExitPercentTime = .55f;
            attackRecoil = .5f;
            hitSoundString = "";
            // Sides alternate by swing index parity: even swings use SwingLeft and odd ones
            // SwingRight.
            muzzleString = swingIndex % 2 == 0 ? "SwingLeft" : "SwingRight";
            playbackRateParam = "Slash.playbackRate";
            swingEffectPrefab = SharedEffects.punchSwingEffect;
            hitEffectPrefab = SharedEffects.punchHitImpactEffect;

            if (useStand)
            {
                damageCoefficient = DiegoStaticValues.punchDamageCoefficient;
                hitStopDuration = 0f;
                aimUser = false;
                pushForce = 300f;
                baseDuration = .75f;
                hitHopVelocity = 0f;
                // Sound arrays are indexed modulo their length, so swing indices past the end wrap
                // around.
                swingSoundString = DiegoSounds.standPunchSwings[swingIndex % DiegoSounds.standPunchSwings.Length];
                swingSoundSource = standUser.StandObject;
                impactSound = DiegoAssets
                    .standPunchHitSoundEvents[swingIndex % DiegoAssets.standPunchHitSoundEvents.Length].index;
                // The cost is spent only on the stand path, on every peer that takes it.
                standUser.UseStand(cost);
            }
            else
            {
                damageCoefficient = DiegoStaticValues.diegoPunchDamageCoefficient;
                hitStopDuration = .012f;
                pushForce = 150f;
                baseDuration = .9f;
                hitHopVelocity = 4f;
                swingSoundString = DiegoSounds.diegoSwings[swingIndex % DiegoSounds.diegoSwings.Length];
                impactSound = DiegoAssets.diegoPunchHitSoundEvent.index;
            }

            base.OnEnter();
            Util.PlaySound(DiegoSounds.PunchShout(swingIndex), gameObject);
            if (useStand)
            {
                // If the locked target no longer resolves, the stand falls back to an untargeted
                // action along the stored aim. The targeted windup is the attack start fraction of
                // duration, e.g. .15 s when duration is .75.
                var target = lockedTarget.ResolveHurtBox();
                if (target)
                    standUser.BeginTargetedAction(target, duration, attackStartPercentTime * duration);
                else
                    standUser.BeginAction(punchDirection, 1.6f, duration);
                // Animation names are one-based, so swing 0 plays Punch1.
                standUser.PlayStandAnimation("Punch" + (1 + swingIndex), .05f);
            }
        }

        protected override void ModifyOverlapAttack(OverlapAttack attack)
        {
            base.ModifyOverlapAttack(attack);
            // Stand swings hit through the stand's hitbox group instead of the body's SwordGroup.
            if (useStand && standUser && standUser.hitBoxGroup)
                attack.hitBoxGroup = standUser.hitBoxGroup;
        }

        protected override void PlaySwingEffect()
        {
            // Stand swings show no body swing effect.
            if (useStand)
                return;
            base.PlaySwingEffect();
        }

        protected override void PlayAttackAnimation()
        {
            if (useStand)
                PlayCrossfade("Gesture, Override", "StandPunch" + (1 + swingIndex), playbackRateParam, duration,
                    .1f * duration);
            else
                PlayCrossfade("Gesture, Override", "Slash" + (1 + swingIndex), playbackRateParam, duration,
                    .1f * duration);
        }

        /// <summary>
        /// The field order here must match OnDeserialize exactly.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(useStand);
            writer.Write(punchDirection);
            writer.Write(lockedTarget);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            useStand = reader.ReadBoolean();
            punchDirection = reader.ReadVector3();
            lockedTarget = reader.ReadHurtBoxReference();
        }
    }
}
