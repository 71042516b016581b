/*
 * Entity state for a stand rush: over rushDuration it lands up to twelve evenly spaced overlap
 * hits through the stand's hitbox group, then one finisher when the rush ends, and after
 * finishDuration it returns to the main state. The authority chooses the direction and the tracked
 * target in OnEnter and writes both in OnSerialize; other instances read them back in
 * OnDeserialize. Damage is dealt only on the authority, while sounds and stand animations play on
 * every instance.
 */
using EntityStates;
using JJBAMod.Modules.Stands;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace JJBAMod.Survivors.Diego.SkillStates
{
    /// <summary>
    /// Muda Rush, The World edition: twelve punches spread over the rush,
    /// then a heavy finishing hit.
    /// It rushes at the tracked target if there is one; otherwise along the aim.
    /// </summary>
    public class MudaRush : BaseSkillState
    {
        public static float baseRushDuration = 1.4f;
        public static float baseFinishDuration = 0.5f;

        private float rushDuration;
        private float finishDuration;

        private int hitsDone;
        private bool finished;

        private Vector3 rushDirection;
        private HurtBoxReference lockedTarget;

        private StandUser standUser;

        private float TotalDuration => rushDuration + finishDuration;

        public override void OnEnter()
        {
            base.OnEnter();

            // Both phases shrink with attack speed; at speed 2 the rush takes 0.7 s and the finish
            // 0.25 s.
            rushDuration = baseRushDuration / attackSpeedStat;
            finishDuration = baseFinishDuration / attackSpeedStat;

            standUser = GetComponent<StandUser>();

            if (isAuthority)
            {
                rushDirection = GetAimRay().direction;

                // Lock onto whatever the stand tracker is following, if anything.
                var tracker = StandTracker.Of(gameObject);
                // With no tracker or no tracked target this holds an empty reference, so
                // ResolveHurtBox gives nothing and the stand acts along rushDirection instead.
                lockedTarget = HurtBoxReference.FromHurtBox(tracker ? tracker.GetTrackingTarget() : null);
            }

            PlayAnimation("Gesture, Override", "StandRush", "ThrowBomb.playbackRate", TotalDuration, 0.0f);
            Util.PlaySound("Play_Diego_Rush", gameObject);

            if (standUser)
            {
                standUser.UseStand(30f);

                var target = lockedTarget.ResolveHurtBox();

                // The stand follows the locked hurtbox for the whole state when one resolves;
                // otherwise it acts along the aim direction.
                if (target)
                    standUser.BeginTargetedAction(target, TotalDuration, 0.15f);
                else
                    standUser.BeginAction(rushDirection, 2.4f, TotalDuration);

                standUser.PlayStandAnimation("Rush", 0.05f);

                // Afterimages trail behind The World during the rush.
                standUser.ShowAfterimages("Rush", rushDuration, 4, "Punch1", "Punch2");
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Punches are spread evenly across the rush so they sound like a
            // steady "WA! WA! WA!" rather than clumping at the start.
            int shouldHaveDone = Mathf.Min(12, Mathf.FloorToInt(fixedAge / rushDuration * 12f));

            // With rushDuration 1.4, fixedAge 0.75 gives floor(6.43) = 6 hits due. The loop
            // catches up several hits if a tick skips past more than one interval, and the count
            // is capped at 12, so the last punch lands on the same tick as the finisher.
            while (hitsDone < shouldHaveDone)
            {
                // The counter is raised before indexing, so the first swing uses sound index 1,
                // wrapping modulo the array length.
                hitsDone++;

                // Every swing plays from The World itself, since it's a
                // separate body doing the punching.
                Util.PlaySound(DiegoSounds.standPunchSwings[hitsDone % DiegoSounds.standPunchSwings.Length], standUser ? standUser.StandObject : gameObject);

                if (isAuthority)
                    Hit(DiegoStaticValues.rushHitDamageCoefficient, 200f, 0);
            }

            // The finished flag makes the finisher fire exactly once, on the first tick at or
            // after the end of the rush.
            if (!finished && fixedAge >= rushDuration)
            {
                finished = true;

                Util.PlaySound("Play_Diego_RushFinish", gameObject);

                if (standUser)
                    standUser.PlayStandAnimation("Punch3", 0.05f);

                if (isAuthority)
                    Hit(DiegoStaticValues.rushFinisherDamageCoefficient, 3000f, 2);
            }

            if (isAuthority && fixedAge >= TotalDuration)
                outer.SetNextStateToMain();
        }

        private void Hit(float coefficient, float force, int soundIndex)
        {
            // Without a stand or a hitbox group on it, the hit is skipped, and no damage is dealt.
            if (!standUser || !standUser.hitBoxGroup)
                return;

            Vector3 direction = rushDirection;
            // Knockback is kept horizontal; a rush aimed straight up or down flattens to zero, and
            // normalised it gives no force.
            direction.y = 0f;

            // Coefficients below 1 get proc coefficient 0.5, others 1. The impact sound comes from
            // DiegoAssets.standPunchHitSoundEvents at soundIndex: 0 for rush hits and 2 for the
            // finisher.
            new OverlapAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                damage = coefficient * damageStat,
                procCoefficient = coefficient < 1f ? 0.5f : 1f,
                hitEffectPrefab = Modules.SharedEffects.punchHitImpactEffect,
                forceVector = direction.normalized * force,
                pushAwayForce = 0f,
                hitBoxGroup = standUser.hitBoxGroup,
                isCrit = RollCrit(),
                damageType = DamageTypeCombo.GenericSpecial,
                impactSound = DiegoAssets.standPunchHitSoundEvents[soundIndex].index
            }.Fire();
        }

        public override void OnExit()
        {
            // If the state ends before the finisher, for example when interrupted, the stand is
            // sent back to idle; after the finisher it is left to finish Punch3.
            if (!finished && standUser)
                standUser.PlayStandAnimation("Idle", 0.05f);

            if (standUser)
                standUser.ClearAfterimages();

            base.OnExit();
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);

            // The write order must match the read order in OnDeserialize: the direction first,
            // then the target reference.
            writer.Write(rushDirection);
            writer.Write(lockedTarget);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);

            rushDirection = reader.ReadVector3();
            lockedTarget = reader.ReadHurtBoxReference();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only activations with an interrupt priority of PrioritySkill or higher can replace
            // this state, so Skill-priority skills such as the knife throw cannot cut the rush
            // short.
            return InterruptPriority.PrioritySkill;
        }
    }
}
