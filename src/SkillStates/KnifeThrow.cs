/*
 * Entity state that throws three knife projectiles once, part-way through a short window scaled by
 * attack speed, and then returns to the main state. FixedUpdate calls Throw once fixedAge reaches
 * throwPercentTime of the duration. Throw aims from a point in front of the body toward whatever
 * the aim ray hits and fans the knives out horizontally.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace JJBAMod.Survivors.Diego.SkillStates
{
    /// <summary>
    /// Diego flicks three knives at once, fanned out a little so they don't
    /// all land on top of each other.
    /// </summary>
    public class KnifeThrow : BaseSkillState
    {
        public static float baseDuration = 0.45f;
        /// <summary>
        /// A fraction of the duration: at attack speed 1 the state lasts 0.45 s and throws at
        /// 0.1575 s; at speed 2 it lasts 0.225 s and throws at about 0.079 s.
        /// </summary>
        public static float throwPercentTime = 0.35f;

        private float duration;
        private bool thrown;

        public override void OnEnter()
        {
            base.OnEnter();

            duration = baseDuration / attackSpeedStat;

            // Keeps Diego facing the aim direction while throwing.
            StartAimMode(duration + 1f, false);

            PlayAnimation("Gesture, Override", "KnifeThrow", "ThrowBomb.playbackRate", duration, 0.0f);

            Util.PlaySound("Play_Diego_KnifeThrow", gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!thrown && fixedAge >= duration * throwPercentTime)
                Throw();

            if (isAuthority && fixedAge >= duration)
                outer.SetNextStateToMain();
        }

        private void Throw()
        {
            // The flag is set before the authority check, so every instance calls Throw at most
            // once while only the authority spawns projectiles.
            thrown = true;

            if (!isAuthority || !DiegoAssets.knifeProjectilePrefab)
                return;

            Ray aim = GetAimRay();

            Vector3 target = aim.GetPoint(100f);
            RaycastHit hit;
            // The target is the first world or precise hurtbox hit within 100 units; on a miss it
            // stays at the point 100 units along the aim.
            if (Util.CharacterRaycast(gameObject, aim, out hit, 100f, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore))
                target = hit.point;

            // Thrown from roughly where the wrists are, level with Diego.
            Vector3 flatDirection = aim.direction;
            flatDirection.y = 0f;
            // Aiming almost straight up or down leaves a near-zero horizontal vector, so the
            // character's forward is used instead of normalising it.
            flatDirection = flatDirection.sqrMagnitude > 0.001f ? flatDirection.normalized : characterDirection.forward;

            Vector3 origin = transform.position + Vector3.up * 0.55f + flatDirection * 0.8f;
            // Aimed from the offset origin to the target point, so the knives converge on what the
            // crosshair hits instead of running parallel to the camera ray.
            Vector3 baseDirection = (target - origin).normalized;

            const int knives = 3;
            const float fanDegrees = 7f;

            for (int i = 0; i < knives; i++)
            {
                // For i = 0, 1 and 2, t is 0, 0.5 and 1, giving yaws of -7°, 0° and +7° about
                // world up.
                float offset = knives > 1 ? Mathf.Lerp(-fanDegrees, fanDegrees, i / (knives - 1f)) : 0f;
                Vector3 direction = Quaternion.AngleAxis(offset, Vector3.up) * baseDirection;

                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = DiegoAssets.knifeProjectilePrefab,
                    position = origin,
                    rotation = Util.QuaternionSafeLookRotation(direction),
                    owner = gameObject,
                    damage = damageStat * DiegoStaticValues.knifeDamageCoefficient,
                    force = 100f,
                    crit = RollCrit(),
                    damageTypeOverride = DamageTypeCombo.GenericSecondary
                });
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
