/*
 * Plays the ultimate's three-segment cinematic and its damage. During it, the server drops a
 * recurring 10-radius blast on a random nearby enemy, or on a random nearby spot when no enemy is
 * within 30 units. On start it calls UseStand(50), parents a gun model to the right hand and
 * starts a time stop; on exit the gun is destroyed. At the end, the authority fires bullet
 * projectiles at nearby enemies and the server detonates one 30-radius blast around the user.
 */
using System.Collections.Generic;
using EntityStates;
using JJBAMod.Modules;
using JJBAMod.Modules.Stands;
using JJBAMod.Survivors.Diego.Components;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace JJBAMod.Survivors.Diego.SkillStates
{
    public class TheWorldCutscene : StandCutscene
    {
        public static StandCinematic.Track track;

        /// <summary>
        /// Below zero means no blast has been scheduled yet; the first call past the opening
        /// segment replaces it with the first blast time.
        /// </summary>
        private float nextExplosion = -1f;
        private GameObject gun;

        protected override Segment[] Segments => segments;

        protected override StandCinematic.Track Track => track;

        /// <summary>
        /// Segments play in array order: a 43-frame cut, a 372-frame attack and a 26-frame end.
        /// Only the last one drives a stand state, and it has no camera segment or sound.
        /// </summary>
        private static readonly Segment[] segments =
        {
            new Segment
            {
                userState = "UltCut", cameraSegment = "cut", frames = 43, sound = "Play_Diego_UltCut"
            },
            new Segment
            {
                userState = "UltAtk", cameraSegment = "atk", frames = 372, sound = "Play_Diego_UltAtk"
            },
            new Segment { userState = "UltEnd", standState = "UltEnd", frames = 26 },
        };

        protected override string TitleToken => "TELTELIX_DIEGO_ULTIMATE_TITLE";
        protected override Color TitleColor => new Color(1f, .85f, .3f);
        protected override Color TintColor => Color.clear;

        protected override void OnCutsceneUpdate(float time)
        {
            // Blasts run only on the server and only after 43/30 ≈ 1.43 s, the first segment's 43
            // frames at 30 per second. None run at all if the explosion effect prefab is missing.
            if (!NetworkServer.active || time < 43f / 30f || !SharedEffects.bitesTheDustExplosionEffect)
                return;

            if (nextExplosion < 0f)
                nextExplosion = 52f / 30f;
            if (time < nextExplosion)
                return;

            // Reschedules from the current time, so a blast at 1.75 s sets the next for 2.20 s; a
            // late update shifts the rhythm instead of firing catch-up blasts.
            nextExplosion = time + .45f;
            var targets = new List<CharacterBody>();
            var team = GetTeam();
            foreach (var body in CharacterBody.readOnlyInstancesList)
            {
                // Keeps only live bodies whose team differs from the user's; bodies without a
                // health or team component are skipped.
                if (!body || !body.healthComponent || !body.healthComponent.alive || !body.teamComponent ||
                    body.teamComponent.teamIndex == team)
                    continue;
                if ((body.corePosition - characterBody.corePosition).sqrMagnitude <= 30f * 30f)
                    targets.Add(body);
            }

            // The int overload of Random.Range excludes its upper bound, so every index is valid.
            // With no target, the blast lands 6–16 units away at a random horizontal angle.
            var origin = targets.Count > 0
                ? targets[Random.Range(0, targets.Count)].corePosition
                : characterBody.corePosition + Quaternion.Euler(0f, Random.Range(0f, 360f), 0f) * Vector3.forward *
                  Random.Range(6f, 16f);
            Explode(origin, 2.5f);
        }

        void Explode(Vector3 position, float coefficient)
        {
            EffectManager.SpawnEffect(SharedEffects.bitesTheDustExplosionEffect, new EffectData
            {
                origin = position,
                scale = 10f
            }, true);
            // Damage is flat across the whole 10-unit radius (no falloff) at half proc
            // coefficient, and NeverHitSelf keeps the user out of the blast.
            new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                position = position,
                radius = 10f,
                baseDamage = coefficient * damageStat,
                procCoefficient = .5f,
                crit = RollCrit(),
                falloffModel = BlastAttack.FalloffModel.None,
                damageType = DamageTypeCombo.GenericSpecial,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();
        }

        protected override void OnCutsceneStart()
        {
            if (standUser)
                standUser.UseStand(50f);

            var hand = FindModelChild("HandR");
            if (hand && DiegoAssets.gunModel)
            {
                gun = Object.Instantiate(DiegoAssets.gunModel, hand, false);
                // Divides out the hand bone's world scale, clamped at .01 to avoid dividing by
                // zero, and applies the model's. With a hand scale of .02 and a model scale of 1,
                // the local scale is 50, so the gun ends up at model size.
                gun.transform.localScale =
                    Vector3.one / Mathf.Max(hand.lossyScale.x, .01f) * GetModelTransform().lossyScale.x;
                gun.AddComponent<HeldGun>().hand = hand;
            }

            var stop = GetComponent<TimeStop>();
            if (stop)
            {
                // The time stop runs 5 s past the cinematic's Duration, and gradingDelay is set to
                // Duration.
                stop.Begin(Duration + 5f);
                stop.gradingDelay = Duration;
            }
        }

        protected override void OnCutsceneExit()
        {
            // gun is still null here if the hand or the gun model was missing at start.
            if (gun)
                Destroy(gun);
        }

        protected override void OnCutsceneEnd()
        {
            // Only the authority fires the bullets, while only the server runs the finishing
            // blast.
            if (isAuthority)
                FireBullets();

            if (!NetworkServer.active)
                return;

            if (SharedEffects.bitesTheDustExplosionEffect)
                EffectManager.SpawnEffect(SharedEffects.bitesTheDustExplosionEffect, new EffectData
                {
                    origin = characterBody.corePosition,
                    scale = 30f
                }, true);
            new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                position = characterBody.corePosition,
                radius = 30f,
                baseDamage = 12f * damageStat,
                procCoefficient = 1f,
                crit = RollCrit(),
                falloffModel = BlastAttack.FalloffModel.None,
                damageType = DamageTypeCombo.GenericSpecial,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();
        }

        /// <summary>
        /// Walks the body list in its own order, not by distance, aiming one projectile at each of
        /// up to six live enemies within 50 units of the muzzle. With none found, it fires one shot
        /// along the facing direction. The sound plays once per call, and nothing fires without the
        /// bullet prefab.
        /// </summary>
        private void FireBullets()
        {
            if (!DiegoAssets.bulletProjectilePrefab)
                return;

            var muzzle = FindModelChild("HandR");
            // Falls back to .4 units above the body's core when the model has no HandR child.
            var origin = muzzle ? muzzle.position : characterBody.corePosition + Vector3.up * .4f;
            var team = GetTeam();
            var fired = 0;
            foreach (var body in CharacterBody.readOnlyInstancesList)
            {
                if (fired >= 6)
                    break;
                if (!body || !body.healthComponent || !body.healthComponent.alive || !body.teamComponent ||
                    body.teamComponent.teamIndex == team)
                    continue;

                var diff = body.corePosition - origin;
                if (diff.sqrMagnitude > 50f * 50f)
                    continue;
                Shoot(origin, diff.normalized);
                fired++;
            }

            if (fired == 0)
                Shoot(origin, forward);
            Util.PlaySound("Play_bandit2_m1_shot", gameObject);
        }

        void Shoot(Vector3 origin, Vector3 direction)
        {
            // Each projectile spawns .5 units ahead of the origin along its direction, dealing 8×
            // damage.
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = DiegoAssets.bulletProjectilePrefab,
                position = origin + direction * .5f,
                rotation = Util.QuaternionSafeLookRotation(direction),
                owner = gameObject,
                damage = 8f * damageStat,
                force = 400f,
                crit = RollCrit(),
                damageTypeOverride = DamageTypeCombo.GenericSpecial
            });
        }
    }
}
