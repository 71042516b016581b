using UnityEngine;

namespace JJBAMod.Survivors.Diego
{
    /// <summary>
    /// Coefficients are multiples of base damage: 2.6 is 260%. Stand costs are taken from the stand
    /// meter.
    /// </summary>
    public static class DiegoStaticValues
    {
        // Melee
        public const float punchDamageCoefficient = 2.6f;
        // Without the stand
        public const float diegoPunchDamageCoefficient = 1.2f;
        public const float punchLockOnRange = 15f;

        public const float punchStandCost = 4f;

        // Secondary: knife throw
        public const int knivesPerThrow = 3;
        public const float knifeDamageCoefficient = 1.6f;
        /// <summary>
        /// Spread between the knives of a fan, in degrees, the unit Unity's Euler angles use.
        /// </summary>
        public const float knifeSpread = 7f;
        public const float knifeSpeed = 110f;

        // Utility: The World's dash, which strikes everything in its path
        public const float dashDamageCoefficient = 3.5f;
        public const float dashStandCost = 18f;

        // Special: The World's barrage on the locked-on enemy
        public const int rushHits = 12;
        public const float rushHitDamageCoefficient = 0.7f;
        public const float rushFinisherDamageCoefficient = 5f;
        public const float rushStandCost = 30f;

        // Time stop
        public const float timeStopDuration = 5f;
        public const float timeStopStandCost = 50f;
        public const float timeStopCooldown = 40f;

        /// <summary>
        /// How far from the firer a knife thrown in stopped time hangs.
        /// </summary>
        public const float knifeHangDistance = 1.5f;

        // Ultimate
        public const float ultimateRadius = 30f;
        public const float ultimateDamageCoefficient = 12f;
        public const int ultimateBullets = 6;
        public const float ultimateBulletRange = 50f;
        public const float ultimateBulletDamageCoefficient = 8f;

        /// <summary>
        /// Used as the blast radius of each exploding ultimate bullet.
        /// </summary>
        public const float ultimateBulletBlastRadius = 9f;
        public const float ultimateExplosionInterval = 0.45f;
        public const float ultimateExplosionRadius = 10f;
        public const float ultimateExplosionDamageCoefficient = 2.5f;

        // Stand special: time skip
        public const float timeSkipDistance = 14f;
        public const float timeSkipDamageCoefficient = 7f;
        public const float timeSkipStandCost = 20f;
        public const float timeSkipCooldown = 8f;

        /// <summary>
        /// Applied only to the knife ghost's child model. All zeros leaves it unrotated.
        /// </summary>
        public static readonly Vector3 knifeGhostRotation = new Vector3(0f, 0f, 0f);
    }
}
