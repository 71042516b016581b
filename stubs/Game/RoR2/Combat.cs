// Stand-in for the game (RoR2): hitboxes, the overlap attack (enemy hurtboxes inside the group's
// boxes, each hit once) and the blast attack (enemies within the radius).
using System.Collections.Generic;
using RoR2.Audio;
using UnityEngine;

namespace RoR2
{
    /// <summary>A box of the transform's size (a unit cube scaled by lossyScale) around its position.</summary>
    public class HitBox : MonoBehaviour
    {
        internal bool Overlaps(HurtBox hurtBox)
        {
            var local = transform.InverseTransformPoint(hurtBox.transform.position);
            var scale = transform.lossyScale;
            var closest = new Vector3(Mathf.Clamp(local.x, -0.5f, 0.5f), Mathf.Clamp(local.y, -0.5f, 0.5f), Mathf.Clamp(local.z, -0.5f, 0.5f));
            var gap = Vector3.Scale(local - closest, scale);
            return gap.magnitude <= hurtBox.radius;
        }
    }

    public class HitBoxGroup : MonoBehaviour
    {
        public string groupName;
        public HitBox[] hitBoxes = new HitBox[0];
    }

    public enum AttackerFiltering
    {
        Default,
        AlwaysHit,
        NeverHitSelf,
        AlwaysHitSelf
    }

    public class OverlapAttack
    {
        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex;
        public float damage = 1f;
        public float procCoefficient = 1f;
        public GameObject hitEffectPrefab;
        public Vector3 forceVector;
        public float pushAwayForce;
        public HitBoxGroup hitBoxGroup;
        public bool isCrit;
        public DamageTypeCombo damageType;
        public NetworkSoundEventIndex impactSound = NetworkSoundEventIndex.Invalid;

        private readonly List<HealthComponent> ignoredHealthComponentList = new List<HealthComponent>();

        /// <summary>Hits every enemy hurtbox inside the group's boxes that this attack hasn't hit yet.</summary>
        public bool Fire(List<HurtBox> hitResults = null)
        {
            bool hitAny = false;
            if (!hitBoxGroup)
                return false;
            foreach (var hurtBox in HurtBox.All())
            {
                var health = hurtBox.healthComponent;
                if (!health || !health.alive || ignoredHealthComponentList.Contains(health) || health.gameObject == attacker)
                    continue;
                var team = health.GetComponent<TeamComponent>();
                if (team && team.teamIndex == teamIndex)
                    continue;
                bool inside = false;
                foreach (var box in hitBoxGroup.hitBoxes)
                    inside |= box && box.isActiveAndEnabled && box.Overlaps(hurtBox);
                if (!inside)
                    continue;
                ignoredHealthComponentList.Add(health);
                hitResults?.Add(hurtBox);
                hitAny = true;
                var position = hurtBox.transform.position;
                if (hitEffectPrefab)
                    EffectManager.SpawnEffect(hitEffectPrefab, new EffectData { origin = position, scale = 1f }, true);
                EffectManager.SimpleSoundEffect(impactSound, position, true);
                // pushAwayForce is never read here, while the game's OverlapAttack adds it to the
                // force it applies.
                health.TakeDamage(new DamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    damage = damage,
                    crit = isCrit,
                    position = position,
                    force = forceVector,
                    procCoefficient = procCoefficient,
                    damageType = damageType
                });
            }
            return hitAny;
        }
    }

    public class BlastAttack
    {
        public enum FalloffModel
        {
            None,
            Linear,
            SweetSpot
        }

        public struct Result
        {
            public int hitCount;
        }

        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex;
        public Vector3 position;
        public float radius;
        public float baseDamage;
        public float baseForce;
        public float procCoefficient = 1f;
        public bool crit;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public DamageTypeCombo damageType;
        public AttackerFiltering attackerFiltering;

        /// <summary>Hits each enemy whose nearest hurtbox lies within the radius, once.</summary>
        public Result Fire()
        {
            var result = new Result();
            var hit = new List<HealthComponent>();
            foreach (var hurtBox in HurtBox.All())
            {
                var health = hurtBox.healthComponent;
                if (!health || !health.alive || hit.Contains(health))
                    continue;
                if (health.gameObject == attacker && attackerFiltering == AttackerFiltering.NeverHitSelf)
                    continue;
                var team = health.GetComponent<TeamComponent>();
                if (team && team.teamIndex == teamIndex)
                    continue;
                float distance = Mathf.Max(0f, Vector3.Distance(hurtBox.transform.position, position) - hurtBox.radius);
                if (distance > radius)
                    continue;
                hit.Add(health);
                float falloff = falloffModel == FalloffModel.None ? 1f
                    : falloffModel == FalloffModel.Linear ? 1f - Mathf.Clamp01(distance / radius) * 0.75f
                    : 1f - (distance > radius / 2f ? 0.75f : 0f);
                health.TakeDamage(new DamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    damage = baseDamage * falloff,
                    crit = crit,
                    position = hurtBox.transform.position,
                    force = (hurtBox.transform.position - position).normalized * baseForce,
                    procCoefficient = procCoefficient,
                    damageType = damageType
                });
                result.hitCount++;
            }
            Debug.Log($"blast at {position} radius {radius:0.##} hits {result.hitCount}");
            return result;
        }
    }
}
