/*
 * Plain constants and one read-only vector, with no behaviour of their own. The token text and the
 * prefab setup read them directly.
 */
using UnityEngine;

namespace JJBAMod.Survivors.Diego
{
    /// <summary>
    /// Tuning values, read by DiegoTokens, DiegoAssets and the skill states.
    /// Coefficients are multiples of base damage: 2.6 is 260%. Stand costs are taken from the stand
    /// meter.
    /// </summary>
    public static class DiegoStaticValues
    {
        public const float punchDamageCoefficient = 2.6f;
        public const float diegoPunchDamageCoefficient = 1.2f;
        public const float punchLockOnRange = 15f;
        public const float punchStandCost = 4f;

        /// <summary>
        /// Three knives at 160% each come to 480% if all of them land.
        /// </summary>
        public const int knivesPerThrow = 3;
        public const float knifeDamageCoefficient = 1.6f;
        public const float knifeSpread = 7f;
        public const float knifeSpeed = 110f;

        public const float dashDamageCoefficient = 3.5f;
        public const float dashStandCost = 18f;

        /// <summary>
        /// Twelve hits at 70% plus the 500% finisher come to 1340% over a full rush.
        /// </summary>
        public const int rushHits = 12;
        public const float rushHitDamageCoefficient = 0.7f;
        public const float rushFinisherDamageCoefficient = 5f;
        public const float rushStandCost = 30f;

        public const float timeStopDuration = 5f;
        public const float timeStopStandCost = 50f;
        public const float timeStopCooldown = 40f;

        public const float knifeHangDistance = 1.5f;

        public const float ultimateRadius = 30f;
        public const float ultimateDamageCoefficient = 12f;

        /// <summary>
        /// Six bullets at 800% each; each one explodes in a 9m radius on impact.
        /// </summary>
        public const int ultimateBullets = 6;
        public const float ultimateBulletRange = 50f;
        public const float ultimateBulletDamageCoefficient = 8f;
        public const float ultimateBulletBlastRadius = 9f;

        public const float ultimateExplosionInterval = 0.45f;
        public const float ultimateExplosionRadius = 10f;
        public const float ultimateExplosionDamageCoefficient = 2.5f;

        public const float timeSkipDistance = 14f;
        public const float timeSkipDamageCoefficient = 7f;
        public const float timeSkipStandCost = 20f;
        public const float timeSkipCooldown = 8f;

        public const float gasolineBlastDamageCoefficient = 3f;
        public const float gasolineBlastRadius = 7f;
        public const float gasolineFireDamageCoefficient = 0.6f;
        /// <summary>
        /// Used as the fire zone's reset frequency: a target can be hit about every 0.33s.
        /// </summary>
        public const float gasolineFireTicksPerSecond = 3f;
        public const float gasolineFireDuration = 6f;
        public const float gasolineSpeed = 55f;
        public const float gasolineStandCost = 20f;
        public const float gasolineCooldown = 10f;

        /// <summary>
        /// Uniform scale for the gas can's ghost model.
        /// </summary>
        public const float gasCanGhostScale = 1.6f;

        /// <summary>
        /// Euler angles in degrees, applied to the knife ghost's first child.
        /// </summary>
        public static readonly Vector3 knifeGhostRotation = new Vector3(0, 0, 0);
    }
}
