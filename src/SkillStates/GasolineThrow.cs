/*
 * Throws a gas can projectile as a timed skill state. On entry it scales the duration by attack
 * speed, sends the stand forward and plays animation and sound. FixedUpdate then fires the
 * projectile once at a set fraction of the duration and returns to the main state when the
 * duration ends. Only the authority spawns the projectile and ends the state.
 */
using EntityStates;
using JJBAMod.Modules.Stands;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace JJBAMod.Survivors.Diego.SkillStates
{
    public class GasolineThrow : BaseSkillState
    {
        public static float baseDuration = 0.6f;
        /// <summary>
        /// Fraction of the duration at which the throw fires; at base duration 0.6 and attack speed
        /// 1 that is 0.24 seconds in.
        /// </summary>
        public static float throwPercentTime = 0.4f;
        public static float standReach = 1.5f;
        public static float upwardLift = 0.12f;

        private float duration;
        private bool thrown;
        private StandUser standUser;

        public override void OnEnter()
        {
            base.OnEnter();

            // Higher attack speed shortens the state, so attack speed 2 gives 0.3 seconds.
            duration = baseDuration / attackSpeedStat;
            StartAimMode(duration + 1f);

            standUser = GetComponent<StandUser>();
            if (standUser)
            {
                standUser.UseStand(20f);
                standUser.BeginAction(GetAimRay().direction, standReach, duration);
                standUser.PlayStandAnimation("Throw", 0.05f);
            }

            PlayAnimation("Gesture, Override", "KnifeThrow", "ThrowBomb.playbackRate", duration);
            Util.PlaySound("Play_Diego_Gasoline", gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // The thrown flag keeps Throw to a single call, since this check stays true on every
            // later tick.
            if (!thrown && fixedAge >= duration * throwPercentTime)
            {
                Throw();
            }

            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        private void Throw()
        {
            // Set before the authority check so clients without authority also stop calling Throw.
            thrown = true;
            if (!isAuthority || !DiegoAssets.gasCanProjectilePrefab)
            {
                return;
            }

            Ray aimRay = GetAimRay();
            // Uses the body position when no StandUser component was found.
            Vector3 spawn = standUser ? standUser.ActionPoint + Vector3.up * 0.5f : transform.position + Vector3.up * 0.5f;
            // Adding upwardLift before normalizing tilts the throw slightly upward.
            Vector3 direction = (aimRay.direction + Vector3.up * upwardLift).normalized;

            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = DiegoAssets.gasCanProjectilePrefab,
                position = spawn,
                rotation = Util.QuaternionSafeLookRotation(direction),
                owner = gameObject,
                damage = 3f * damageStat,
                force = 500f,
                crit = RollCrit(),
                damageTypeOverride = DamageTypeCombo.GenericSpecial | DamageType.IgniteOnHit
            });
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
