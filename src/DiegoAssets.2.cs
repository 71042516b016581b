using System;
using JJBAMod.Modules;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace JJBAMod.Survivors.Diego
{
    public static class DiegoAssets
    {
        public static GameObject theWorldModel;

        public static GameObject knifeProjectilePrefab;
        public static GameObject bulletProjectilePrefab;
        public static GameObject gunModel;

        public static Texture cutInTexture;

        public static NetworkSoundEventDef[] standPunchHitSoundEvents;
        public static NetworkSoundEventDef diegoPunchHitSoundEvent;
        public static NetworkSoundEventDef knifeHitSoundEvent;

        private static AssetBundle _assetBundle;

        /// <summary>
        /// Loads Diego's assets. Sound events must exist before CreateKnife, which reads
        /// knifeHitSoundEvent.
        /// </summary>
        public static void Init(AssetBundle assetBundle)
        {
            _assetBundle = assetBundle;

            // One network sound event per stand hit name, in the same order, so an index picks the
            // same sound in both arrays.
            standPunchHitSoundEvents = new NetworkSoundEventDef[DiegoSounds.standPunchHits.Length];
            for (int i = 0; i < standPunchHitSoundEvents.Length; i++)
            {
                standPunchHitSoundEvents[i] = Content.CreateAndAddNetworkSoundEventDef(DiegoSounds.standPunchHits[i]);
            }

            diegoPunchHitSoundEvent = Content.CreateAndAddNetworkSoundEventDef("Play_bandit2_m2_impact");
            knifeHitSoundEvent = Content.CreateAndAddNetworkSoundEventDef("Play_JJBA_KnifeHit");

            theWorldModel = _assetBundle.LoadAsset<GameObject>("mdlTheWorld");
            cutInTexture = _assetBundle.LoadAsset<Texture2D>("texDiegoCutIn");

            // The ultimate's camera path.
            SkillStates.TheWorldCutscene.track =
                Modules.Stands.StandCinematic.LoadTrack(_assetBundle.LoadAsset<TextAsset>("DiegoUltimateCamera"));

            // Switches the stand model's renderers to the game's shader.
            Asset.ConvertAllRenderersToHopooShader(theWorldModel);

            // The knife must be created before CreateBullet, which clones it and returns early if
            // it is missing.
            CreateKnife();
            if (knifeProjectilePrefab) Content.AddProjectilePrefab(knifeProjectilePrefab);

            CreateBullet();
        }

        private static void CreateBullet()
        {
            // Without a knife prefab there is nothing to clone, so no bullet is made.
            if (!knifeProjectilePrefab) return;

            gunModel = _assetBundle.LoadAsset<GameObject>("DiegoGun");
            if (gunModel) Asset.ConvertAllRenderersToHopooShader(gunModel);

            // The ultimate's bullets explode on impact.
            bulletProjectilePrefab = PrefabAPI.InstantiateClone(knifeProjectilePrefab, "DiegoBulletProjectile", true);
            var bullet = bulletProjectilePrefab.GetComponent<ProjectileController>();
            // Single-target impact is removed so that the explosion added next decides what
            // happens on a hit.
            UnityEngine.Object.DestroyImmediate(bulletProjectilePrefab.GetComponent<ProjectileSingleTargetImpact>());

            var explosion = bulletProjectilePrefab.AddComponent<ProjectileImpactExplosion>();
            explosion.blastRadius = DiegoStaticValues.ultimateBulletBlastRadius;
            explosion.blastDamageCoefficient = 1f;
            explosion.blastProcCoefficient = 1f;
            explosion.destroyOnEnemy = true;
            explosion.destroyOnWorld = true;
            explosion.lifetime = 30f;
            // The explosion goes off at impact or at the end of its 30s lifetime. No timer starts
            // after impact.
            explosion.timerAfterImpact = false;
            explosion.falloffModel = RoR2.BlastAttack.FalloffModel.None;
            // Falls back to a stock game explosion when the shared effect was not loaded.
            explosion.impactEffect = SharedEffects.bitesTheDustExplosionEffect
                ? SharedEffects.bitesTheDustExplosionEffect
                : LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/OmniEffect/OmniExplosionVFX");

            if (_assetBundle.LoadAsset<GameObject>("DiegoBulletGhost") != null)
            {
                var ghost = Asset.CreateProjectileGhostPrefab(_assetBundle, "DiegoBulletGhost");
                // The bullet ghost is shown at five times the bundle model's scale.
                ghost.transform.localScale = Vector3.one * 5f;
                bullet.ghostPrefab = ghost;
            }

            Content.AddProjectilePrefab(bulletProjectilePrefab);
        }

        private static void CreateKnife()
        {
            // Clone a travelling projectile, then strip it into a straight knife
            // that impacts on the first enemy hit rather than exploding or arcing
            knifeProjectilePrefab = Asset.CloneProjectilePrefab("CommandoGrenadeProjectile", "DiegoKnifeProjectile");

            // The grenade's explosion is removed. The knife uses single-target impact instead.
            UnityEngine.Object.DestroyImmediate(knifeProjectilePrefab.GetComponent<ProjectileImpactExplosion>());

            var applyTorque = knifeProjectilePrefab.GetComponent<RoR2.ApplyTorqueOnStart>();
            if (applyTorque) UnityEngine.Object.DestroyImmediate(applyTorque);

            var impact = knifeProjectilePrefab.AddComponent<ProjectileSingleTargetImpact>();
            impact.destroyOnWorld = true;
            impact.destroyWhenNotAlive = true;
            impact.impactEffect = SharedEffects.punchHitImpactEffect;
            impact.enemyHitSound = knifeHitSoundEvent;

            var rigidbody = knifeProjectilePrefab.GetComponent<Rigidbody>();
            if (rigidbody)
            {
                // No gravity and no rotation keep the knife flying straight. Continuous collision
                // keeps a fast, 0.2-radius knife from passing through thin colliders.
                rigidbody.useGravity = false;
                rigidbody.freezeRotation = true;
                rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            }

            var sphere = knifeProjectilePrefab.GetComponent<SphereCollider>();
            if (sphere) sphere.radius = 0.2f;

            var simple = knifeProjectilePrefab.GetComponent<ProjectileSimple>();
            if (!simple) simple = knifeProjectilePrefab.AddComponent<ProjectileSimple>();
            simple.desiredForwardSpeed = DiegoStaticValues.knifeSpeed;
            simple.updateAfterFiring = true;
            // At knifeSpeed 110 and a 1.2s lifetime, a knife covers about 132m before it expires.
            simple.lifetime = 1.2f;

            knifeProjectilePrefab.AddComponent<Components.TimeStopKnife>();
            knifeProjectilePrefab.AddComponent<KnifeCollisionGuard>();

            var controller = knifeProjectilePrefab.GetComponent<ProjectileController>();
            // An empty start sound mutes the grenade's launch sound.
            controller.startSound = "";
            controller.procCoefficient = 1f;

            if (_assetBundle.LoadAsset<GameObject>("DiegoKnifeGhost") != null)
            {
                var ghost = Asset.CreateProjectileGhostPrefab(_assetBundle, "DiegoKnifeGhost");

                // Only the model's child is turned, never the root.
                if (ghost.transform.childCount > 0)
                    ghost.transform.GetChild(0).localRotation =
                        Quaternion.Euler(DiegoStaticValues.knifeGhostRotation);

                ghost.transform.localScale = Vector3.one * 1.6f;
                controller.ghostPrefab = ghost;
            }
        }
    }
}
