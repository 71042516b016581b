/*
 * Loads Diego's visual assets from the bundle, registers his hit sounds as network sound events,
 * and builds the projectile prefabs his skill states fire. Init must run first, since the Create
 * methods read the bundle from a static field. Inside Init the order matters: the knife-hit sound
 * event exists before CreateKnife gives it to the knife's impact, and CreateBullet clones the
 * finished knife. Each projectile is registered through Content.AddProjectilePrefab once built.
 */
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using JJBAMod.Modules;
using JJBAMod.Survivors.Diego.SkillStates;
using JJBAMod.Modules.Stands;
using R2API;

namespace JJBAMod.Survivors.Diego
{
    public static class DiegoAssets
    {
        public static GameObject theWorldModel;
        public static GameObject knifeProjectilePrefab;
        public static GameObject bulletProjectilePrefab;
        public static GameObject gasCanProjectilePrefab;
        public static GameObject gunModel;

        public static Texture cutInTexture;

        public static NetworkSoundEventDef[] standPunchHitSoundEvents;
        public static NetworkSoundEventDef diegoPunchHitSoundEvent;
        public static NetworkSoundEventDef knifeHitSoundEvent;
        public static NetworkSoundEventDef timeSkipHitSoundEvent;

        private static AssetBundle _assetBundle;

        public static void Init(AssetBundle assetBundle)
        {
            _assetBundle = assetBundle;

            // Builds one event for each name in DiegoSounds.standPunchHits, at the same index, so
            // an index picks the same sound in either array.
            standPunchHitSoundEvents = new NetworkSoundEventDef[DiegoSounds.standPunchHits.Length];
            for (int i = 0; i < standPunchHitSoundEvents.Length; i++)
                standPunchHitSoundEvents[i] = Content.CreateAndAddNetworkSoundEventDef(DiegoSounds.standPunchHits[i]);

            diegoPunchHitSoundEvent = Content.CreateAndAddNetworkSoundEventDef(DiegoSounds.diegoPunchHit);
            knifeHitSoundEvent = Content.CreateAndAddNetworkSoundEventDef(DiegoSounds.knifeHit);
            timeSkipHitSoundEvent = Content.CreateAndAddNetworkSoundEventDef(DiegoSounds.timeSkipHit);

            theWorldModel = _assetBundle.LoadAsset<GameObject>("mdlTheWorld");
            cutInTexture = _assetBundle.LoadAsset<Texture2D>("texDiegoCutIn");

            // The cutscene state reads its camera path from this static field.
            // StandCinematic.LoadTrack parses it here from a TextAsset in the bundle.
            TheWorldCutscene.track = StandCinematic.LoadTrack(_assetBundle.LoadAsset<TextAsset>("DiegoUltimateCamera"));

            Asset.ConvertAllRenderersToHopooShader(theWorldModel);

            CreateKnife();
            // Registered only if the clone exists. CreateBullet checks the same field and skips
            // the bullet when it is missing.
            if (knifeProjectilePrefab) Content.AddProjectilePrefab(knifeProjectilePrefab);
            CreateBullet();
            CreateGasCan();
        }

        // The ultimate's gunshots: a clone of the knife that explodes on impact.
        private static void CreateBullet()
        {
            // The bullet is built from the knife, so with no knife there is no bullet and the gun
            // model is not loaded either.
            if (!knifeProjectilePrefab) return;

            gunModel = _assetBundle.LoadAsset<GameObject>("DiegoGun");
            if (gunModel) Asset.ConvertAllRenderersToHopooShader(gunModel);

            // The clone keeps what CreateKnife set up, including speed, rigidbody settings and the
            // two added components; only the impact and the ghost change below.
            bulletProjectilePrefab = PrefabAPI.InstantiateClone(knifeProjectilePrefab, "DiegoBulletProjectile");

            ProjectileController projectileController =
                bulletProjectilePrefab.GetComponent<ProjectileController>();

            // Swaps the single-target hit for an area blast. With coefficient 1 and no falloff, it
            // deals the full projectile damage across the whole 9m radius.
            Object.DestroyImmediate(bulletProjectilePrefab.GetComponent<ProjectileSingleTargetImpact>());

            ProjectileImpactExplosion explosion = bulletProjectilePrefab.AddComponent<ProjectileImpactExplosion>();
            explosion.blastRadius = DiegoStaticValues.ultimateBulletBlastRadius;
            explosion.blastDamageCoefficient = 1f;
            explosion.blastProcCoefficient = 1f;
            explosion.destroyOnEnemy = true;
            explosion.destroyOnWorld = true;
            explosion.lifetime = 30f;
            explosion.timerAfterImpact = false;
            explosion.falloffModel = BlastAttack.FalloffModel.None;
            // Falls back to the stock Omni explosion effect when the shared effect has not been
            // set.
            explosion.impactEffect = SharedEffects.bitesTheDustExplosionEffect ? SharedEffects.bitesTheDustExplosionEffect : LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/OmniEffect/OmniExplosionVFX");

            // Replaces the ghost only when the bundle has one; otherwise the clone keeps the
            // knife's ghost.
            if (_assetBundle.LoadAsset<GameObject>("DiegoBulletGhost") != null)
            {
                projectileController.ghostPrefab = Asset.CreateProjectileGhostPrefab(_assetBundle,
                    "DiegoBulletGhost");
                projectileController.ghostPrefab.transform.localScale = Vector3.one * 5f;
            }

            Content.AddProjectilePrefab(bulletProjectilePrefab);
        }

        private static void CreateGasCan()
        {
            // Starts from a clone of Commando's grenade and keeps its impact explosion, which is
            // retuned below. The lines that follow use that component without a check.
            gasCanProjectilePrefab = Asset.CloneProjectilePrefab("CommandoGrenadeProjectile", "DiegoGasCanProjectile");

            ProjectileSimple simple = gasCanProjectilePrefab.GetComponent<ProjectileSimple>();
            if (simple) simple.desiredForwardSpeed = DiegoStaticValues.gasolineSpeed;

            ProjectileImpactExplosion explosion = gasCanProjectilePrefab.GetComponent<ProjectileImpactExplosion>();
            explosion.blastRadius = DiegoStaticValues.gasolineBlastRadius;
            explosion.blastDamageCoefficient = 1f;
            explosion.blastProcCoefficient = 1f;
            explosion.destroyOnEnemy = true;
            explosion.destroyOnWorld = true;
            explosion.lifetime = 6f;
            explosion.timerAfterImpact = false;
            explosion.falloffModel = BlastAttack.FalloffModel.None;

            // The burning pool left where it lands is a clone of the molotov's zone.
            GameObject fire = Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/Molotov/MolotovProjectileDotZone.prefab").WaitForCompletion();

            // If the molotov zone can't be loaded, the can still explodes but leaves no fire.
            if (fire)
            {
                GameObject pool = PrefabAPI.InstantiateClone(fire, "DiegoGasolineFire");

                ProjectileDotZone zone = pool.GetComponent<ProjectileDotZone>();
                if (zone)
                {
                    zone.damageCoefficient = 1f;
                    // Counted in resets per second. At 3, a target standing in the pool can be hit
                    // again about every third of a second, around 18 times over the 6s lifetime.
                    zone.resetFrequency = DiegoStaticValues.gasolineFireTicksPerSecond;
                    zone.overlapProcCoefficient = 0.3f;
                    zone.lifetime = DiegoStaticValues.gasolineFireDuration;
                }

                ProjectileDamage damage = pool.GetComponent<ProjectileDamage>();
                if (damage)
                {
                    damage.damageType = DamageTypeCombo.GenericSpecial | DamageType.BleedOnHit;
                }

                // Registered as a projectile of its own so the explosion can spawn it as a child.
                Content.AddProjectilePrefab(pool);

                explosion.fireChildren = true;
                explosion.childrenProjectilePrefab = pool;
                explosion.childrenCount = 1;
                // The pool's damage is 20% of the can's: a can carrying 100 damage leaves a pool
                // with 20. The zero angle offsets keep the pool where the can hit.
                explosion.childrenDamageCoefficient = 0.2f;
                explosion.minAngleOffset = Vector3.zero;
                explosion.maxAngleOffset = Vector3.zero;
            }

            ProjectileController controller = gasCanProjectilePrefab.GetComponent<ProjectileController>();
            controller.procCoefficient = 1f;

            if (_assetBundle.LoadAsset<GameObject>("DiegoGasCanGhost") != null)
            {
                controller.ghostPrefab = Asset.CreateProjectileGhostPrefab(_assetBundle, "DiegoGasCanGhost");
                controller.ghostPrefab.transform.localScale = Vector3.one * DiegoStaticValues.gasCanGhostScale;
            }

            Content.AddProjectilePrefab(gasCanProjectilePrefab);
        }

        private static void CreateKnife()
        {
            knifeProjectilePrefab = Asset.CloneProjectilePrefab("CommandoGrenadeProjectile", "DiegoKnifeProjectile");

            // Strip the grenade's blast and its spin.
            Object.DestroyImmediate(knifeProjectilePrefab.GetComponent<ProjectileImpactExplosion>());
            ApplyTorqueOnStart spin = knifeProjectilePrefab.GetComponent<ApplyTorqueOnStart>();
            if (spin) Object.DestroyImmediate(spin);

            ProjectileSingleTargetImpact knifeImpact =
                knifeProjectilePrefab.AddComponent<ProjectileSingleTargetImpact>();
            knifeImpact.destroyOnWorld = true;
            knifeImpact.destroyWhenNotAlive = true;
            knifeImpact.impactEffect = SharedEffects.punchHitImpactEffect;
            knifeImpact.enemyHitSound = knifeHitSoundEvent;

            Rigidbody rigidbody = knifeProjectilePrefab.GetComponent<Rigidbody>();
            if (rigidbody)
            {
                // No gravity and frozen rotation keep the knife flying straight. Continuous
                // dynamic detection keeps it from passing through thin colliders at its 110 speed.
                rigidbody.useGravity = false;
                rigidbody.freezeRotation = true;
                rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            }

            SphereCollider collider = knifeProjectilePrefab.GetComponent<SphereCollider>();
            if (collider) collider.radius = 0.2f;

            ProjectileSimple projectileSimple =
                knifeProjectilePrefab.GetComponent<ProjectileSimple>();
            // Adds the component when the grenade clone lacks it, so the speed and lifetime below
            // always have a target.
            if (!projectileSimple)
                projectileSimple = knifeProjectilePrefab.AddComponent<ProjectileSimple>();

            projectileSimple.desiredForwardSpeed = DiegoStaticValues.knifeSpeed;
            // Speed 110 for a 1.2s lifetime gives a reach of about 132m.
            projectileSimple.updateAfterFiring = true;
            projectileSimple.lifetime = 1.2f;

            // Added to the prefab itself, so the bullet cloned from it carries both components as
            // well.
            knifeProjectilePrefab.AddComponent<Components.TimeStopKnife>();
            knifeProjectilePrefab.AddComponent<KnifeCollisionGuard>();

            ProjectileController projectileController =
                knifeProjectilePrefab.GetComponent<ProjectileController>();
            projectileController.startSound = "";

            projectileController.procCoefficient = 1f;

            if (_assetBundle.LoadAsset<GameObject>("DiegoKnifeGhost") != null)
            {
                projectileController.ghostPrefab = Asset.CreateProjectileGhostPrefab(_assetBundle,
                    "DiegoKnifeGhost");

                // The angles from DiegoStaticValues go on the ghost's first child, and only if it
                // has one.
                if (projectileController.ghostPrefab.transform.childCount > 0)
                    projectileController.ghostPrefab.transform.GetChild(0).localRotation =
                        Quaternion.Euler(DiegoStaticValues.knifeGhostRotation);

                projectileController.ghostPrefab.transform.localScale = Vector3.one * 1.6f;
            }
        }
    }
}
