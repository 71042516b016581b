/*
 * Performs a short stand-backed dash. The authority picks a direction once, then each tick drives
 * the motor along it at a speed that decays over .45 s and sweeps the stand's hitbox group with
 * one overlap attack. The direction is serialized so other peers face the same way, and the server
 * grants brief invincibility at the start.
 */
using EntityStates;
using JJBAMod.Modules;
using JJBAMod.Modules.Stands;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace JJBAMod.Survivors.Diego.SkillStates
{
    public class TheWorldDash : BaseSkillState
    {
        public static float duration = .45f;
        public static float initialSpeedCoefficient = 6.5f;
        public static float finalSpeedCoefficient = 2.5f;

        private Vector3 forwardDirection;
        private StandUser standUser;
        private OverlapAttack attack;

        public override void OnEnter()
        {
            base.OnEnter();
            standUser = GetComponent<StandUser>();
            // Only the authority reads input; other peers get forwardDirection from OnDeserialize.
            // With no move input, the dash goes the way the body already faces.
            if (isAuthority && inputBank && characterDirection)
                forwardDirection = (inputBank.moveVector == Vector3.zero
                    ? characterDirection.forward
                    : inputBank.moveVector).normalized;

            if (characterMotor)
            {
                characterMotor.velocity.y = 0f;
                characterMotor.velocity = forwardDirection * DashSpeed();
            }

            PlayAnimation("FullBody, Override", "Roll", "Roll.playbackRate", duration);
            Util.PlaySound("Play_Diego_Dash", gameObject);
            if (standUser)
            {
                standUser.UseStand(18f);
                standUser.BeginAction(forwardDirection, 2.2f, duration);
                standUser.PlayStandAnimation("Dash", .05f);
            }

            // Invincibility covers the first 60% of the dash: .6 × .45 = .27 s.
            if (NetworkServer.active)
                characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, .6f * duration);

            // The attack is built once and fired every FixedUpdate; reusing one OverlapAttack
            // instance keeps a target already struck from being hit again during this dash.
            if (isAuthority && standUser && standUser.hitBoxGroup)
                attack = new OverlapAttack
                {
                    attacker = gameObject,
                    inflictor = gameObject,
                    teamIndex = GetTeam(),
                    damage = DiegoStaticValues.dashDamageCoefficient * damageStat,
                    procCoefficient = 1f,
                    hitEffectPrefab = SharedEffects.punchHitImpactEffect,
                    forceVector = forwardDirection * 1200f + Vector3.up * 300f,
                    pushAwayForce = 0f,
                    hitBoxGroup = standUser.hitBoxGroup,
                    isCrit = RollCrit(),
                    damageType = DamageTypeCombo.GenericUtility,
                    impactSound = DiegoAssets.standPunchHitSoundEvents[2].index
                };
        }

        /// <summary>
        /// Lerp clamps its factor to 0–1. With moveSpeedStat 7, the speed runs from 45.5 at entry
        /// through 31.5 at .225 s down to 17.5, and then holds there.
        /// </summary>
        float DashSpeed() => moveSpeedStat *
                             Mathf.Lerp(initialSpeedCoefficient, finalSpeedCoefficient, fixedAge / duration);

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (characterDirection)
                characterDirection.forward = forwardDirection;
            if (isAuthority && characterMotor)
            {
                var velocity = forwardDirection * DashSpeed();
                // Keeps the motor's current vertical velocity, so gravity still acts while the
                // horizontal speed is overridden.
                velocity.y = characterMotor.velocity.y;
                characterMotor.velocity = velocity;
            }

            if (isAuthority && attack != null)
                attack.Fire();
            if (isAuthority && fixedAge >= duration)
                outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            // Releases the stand action begun in OnEnter, including when the dash is interrupted
            // early.
            if (standUser)
                standUser.EndAction();
            base.OnExit();
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // The write order must match the read order in OnDeserialize.
            writer.Write(forwardDirection);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            forwardDirection = reader.ReadVector3();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
