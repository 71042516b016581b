// Stand-in for the game (RoR2): projectiles. FireProjectile instantiates the prefab with its owner,
// team and damage; ProjectileSimple moves it and ends it after its lifetime; the rest keep values.
using RoR2.Audio;
using UnityEngine;

namespace RoR2
{
    public class ApplyTorqueOnStart : MonoBehaviour
    {
        public Vector3 localTorque;
    }
}

namespace RoR2.Projectile
{
    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab;
        public Vector3 position;
        public Quaternion rotation;
        public GameObject owner;
        public float damage;
        public float force;
        public bool crit;
        public DamageTypeCombo? damageTypeOverride;
    }

    public class ProjectileManager
    {
        public static ProjectileManager instance { get; } = new ProjectileManager();

        /// <summary>
        /// Spawns the projectile locally and at once on every call, with no network spawn and no
        /// route through a server. The game's manager instead has clients ask the server to fire,
        /// and spawns projectiles over the network.
        /// </summary>
        public void FireProjectile(FireProjectileInfo fireProjectileInfo)
        {
            var projectile = Object.Instantiate(fireProjectileInfo.projectilePrefab, fireProjectileInfo.position, fireProjectileInfo.rotation);
            projectile.name = fireProjectileInfo.projectilePrefab.name;
            var controller = projectile.GetComponent<ProjectileController>();
            if (controller)
                controller.owner = fireProjectileInfo.owner;
            var ownerBody = fireProjectileInfo.owner ? fireProjectileInfo.owner.GetComponent<CharacterBody>() : null;
            var teamFilter = projectile.GetComponent<TeamFilter>();
            if (teamFilter && ownerBody && ownerBody.teamComponent)
                teamFilter.teamIndex = ownerBody.teamComponent.teamIndex;
            var damage = projectile.GetComponent<ProjectileDamage>();
            if (damage)
            {
                damage.damage = fireProjectileInfo.damage;
                damage.force = fireProjectileInfo.force;
                damage.crit = fireProjectileInfo.crit;
                if (fireProjectileInfo.damageTypeOverride.HasValue)
                    damage.damageType = fireProjectileInfo.damageTypeOverride.Value;
            }
            var forward = fireProjectileInfo.rotation * Vector3.forward;
            var coefficient = ownerBody && ownerBody.damage > 0f ? $" ({fireProjectileInfo.damage / ownerBody.damage:0.##} x)" : "";
            Debug.Log($"projectile {projectile.name} fired by {(fireProjectileInfo.owner ? fireProjectileInfo.owner.name : "nobody")} " +
                      $"from {fireProjectileInfo.position} toward {forward} (yaw {fireProjectileInfo.rotation.eulerAngles.y:0.#}), " +
                      $"damage {fireProjectileInfo.damage:0.##}{coefficient}, force {fireProjectileInfo.force:0.##}" +
                      (damage ? $", {damage.damageType}" : ""));
        }
    }

    public class ProjectileController : MonoBehaviour
    {
        public GameObject ghostPrefab;
        public string startSound;
        public float procCoefficient = 1f;
        public GameObject owner;

        private void Awake() => InstanceTracker.Add(this);
        private void OnDestroy() => InstanceTracker.Remove(this);

        private void Start() => Util.PlaySound(startSound, gameObject);
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage;
        public bool crit;
        public float force;
        public DamageTypeCombo damageType;
    }

    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed;
        public float lifetime = 5f;
        public bool updateAfterFiring;
        private float stopwatch;
        private Rigidbody body;

        private void Awake() => body = GetComponent<Rigidbody>();

        private void Start()
        {
            if (body)
                body.velocity = transform.forward * desiredForwardSpeed;
        }

        private void FixedUpdate()
        {
            if (body && updateAfterFiring)
                body.velocity = transform.forward * desiredForwardSpeed;
            if (!body || !body.isKinematic)
                transform.position += (body ? body.velocity : transform.forward * desiredForwardSpeed) * Time.fixedDeltaTime;
            stopwatch += Time.fixedDeltaTime;
            if (stopwatch >= lifetime - 1e-4f)
            {
                Debug.Log($"projectile {name} ends at {transform.position} after its {lifetime:0.##} s lifetime");
                Destroy(gameObject);
                enabled = false;
            }
        }
    }

    /// <summary>
    /// Only keeps its values in this stub: nothing detonates, deals blast damage, spawns child
    /// projectiles or counts down its lifetime, all of which the game's component does.
    /// </summary>
    public class ProjectileImpactExplosion : MonoBehaviour
    {
        public float blastRadius;
        public float blastDamageCoefficient = 1f;
        public float blastProcCoefficient = 1f;
        public BlastAttack.FalloffModel falloffModel = BlastAttack.FalloffModel.Linear;
        public bool destroyOnEnemy = true;
        public bool destroyOnWorld;
        public float lifetime;
        public bool timerAfterImpact;
        public GameObject impactEffect;
        public bool fireChildren;
        public GameObject childrenProjectilePrefab;
        public int childrenCount;
        public float childrenDamageCoefficient;
        public Vector3 minAngleOffset;
        public Vector3 maxAngleOffset;
    }

    public class ProjectileSingleTargetImpact : MonoBehaviour
    {
        public bool destroyOnWorld;
        public bool destroyWhenNotAlive = true;
        public GameObject impactEffect;
        public NetworkSoundEventDef enemyHitSound;
    }

    public class ProjectileDotZone : MonoBehaviour
    {
        public float damageCoefficient = 1f;
        public float resetFrequency;
        public float overlapProcCoefficient = 1f;
        public float lifetime;
    }

    public class ProjectileSteerTowardTarget : MonoBehaviour
    {
    }

    public class ProjectileFuse : MonoBehaviour
    {
    }

    public class ProjectileDirectionalTargetFinder : MonoBehaviour
    {
    }

    public class ProjectileGhostController : MonoBehaviour
    {
    }
}
