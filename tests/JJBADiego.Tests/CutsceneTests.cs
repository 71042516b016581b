/*
 * Runs Diego's cutscene, held gun and gasoline throw through the test world and engine, then
 * checks the outcome from the world's log, its counters and private fields read by reflection
 * rather than from return values.
 */
using System.Linq;
using JJBAMod.Survivors.Diego.Components;
using JJBAMod.Survivors.Diego.SkillStates;
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Xunit;

namespace JJBADiego.Tests
{
    public class CutsceneTests
    {
        private static Transform Hand(GameObject diego) =>
            diego.GetComponent<ModelLocator>().modelTransform.GetComponent<ChildLocator>().FindChild("HandR");

        [Fact]
        public void CutscenePlaysItsSegmentsExplosionsBulletsAndFinalBlast()
        {
            var diego = World.Start(new Vector3(0, 0, 8), new Vector3(6, 0, 6), new Vector3(-5, 0, 10));
            // Every enemy gets 10000 health so that none dies partway and the hit counts below
            // cover the whole cutscene.
            World.Enemies.ForEach(e => e.healthComponent.health = e.baseMaxHealth = 10000f);
            // The cutscene is forced onto the Body machine at Death priority, the same level the
            // cutscene itself demands before anything may interrupt it.
            EntityStateMachine.FindByCustomName(diego, "Body").SetInterruptState(new TheWorldCutscene(), InterruptPriority.Death);
            Engine.Run(1f);
            // One second in, the right hand holds two children; by the end only one remains.
            Assert.Equal(2, Hand(diego).childCount);
            Engine.Run(14f);
            Assert.Equal(new[] { "UltCut", "UltAtk", "UltEnd" },
                World.Log.Where(l => l.Contains("Diego animation Ult")).Select(l => l.Split(' ', System.StringSplitOptions.RemoveEmptyEntries)[4]));
            // The two sound counts must add up to two, since their sum less one equals one.
            Assert.Equal(1, World.Count("sound Play_Diego_UltCut") + World.Count("sound Play_Diego_UltAtk") - 1);
            // This is a lower bound: at least six hits of 30 damage, not an exact count.
            Assert.True(World.Count("takes 30 damage") >= 3 * 2);
            Assert.Equal(3, World.Count("projectile DiegoBulletProjectile fired"));
            Assert.Equal(1, Hand(diego).childCount);
            // 80 is 50 below the 130 maximum gauge that LoadTests expects.
            Assert.Equal(80f, World.Stand(diego).gauge);
        }

        [Fact]
        public void WithNoEnemyTheBarrageLandsAroundDiegoAndOneBulletGoesAhead()
        {
            // The only enemy is 60 m away, beyond the 15 m tracking range that LoadTests expects,
            // so nothing is targeted.
            var diego = World.Start(new Vector3(0, 0, 60));
            EntityStateMachine.FindByCustomName(diego, "Body").SetInterruptState(new TheWorldCutscene(), InterruptPriority.Death);
            Engine.Run(15f);
            // Blasts logged with scale 10 must still appear even though no enemy is in reach.
            var blasts = World.Log.Where(l => l.Contains("effect JJBAExplosionEffect") && l.EndsWith("scale 10")).ToList();
            Assert.NotEmpty(blasts);
            Assert.Equal(1, World.Count("projectile DiegoBulletProjectile fired by Diego") );
            // With no target, the single bullet leaves straight along +z.
            Assert.Contains("toward (0.00, 0.00, 1.00)", World.Log.First(l => l.Contains("DiegoBulletProjectile fired")));
            Assert.Equal(0f, World.Damage(World.Enemies[0]));
        }

        /// <summary>
        /// A mesh centred at +0.6 z gives barrel +z and grip +y; one centred at -0.6 z flips the
        /// barrel to -z; a gun with no MeshFilter ends up with barrel +z and grip -y.
        /// </summary>
        [Theory]
        [InlineData(0.6f, 0f, 0f, 1f, 0f, 1f, 0f)]
        [InlineData(-0.6f, 0f, 0f, -1f, 0f, 1f, 0f)]
        [InlineData(0f, 0f, 0f, 1f, 0f, -1f, 0f)]
        public void HeldGunFindsBarrelAndGripFromItsMeshes(float centerZ, float bx, float by, float bz, float gx, float gy, float gz)
        {
            var hand = new GameObject("HandR");
            var finger = new GameObject("中指1");
            finger.transform.SetParent(hand.transform, false);
            // The finger one unit to the hand's right is the direction the barrel must end up
            // pointing, as the last assertion checks.
            finger.transform.localPosition = Vector3.right;
            var gun = new GameObject("Gun");
            if (centerZ != 0f)
                gun.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(new Vector3(0, 0.1f, centerZ), new Vector3(0.2f, 0.5f, 1.4f)) };
            gun.AddComponent<HeldGun>().hand = hand.transform;
            // One engine step lets HeldGun run before its private barrelLocal and gripLocal are
            // read by reflection.
            Engine.Step();
            var held = gun.GetComponent<HeldGun>();
            Assert.Equal(new Vector3(bx, by, bz), World.Field<Vector3>(held, "barrelLocal"));
            Assert.Equal(new Vector3(gx, gy, gz), World.Field<Vector3>(held, "gripLocal"));
            Assert.True(Vector3.Angle(gun.transform.rotation * World.Field<Vector3>(held, "barrelLocal"), Vector3.right) < 0.1f);
        }

        [Fact]
        public void GasolineThrowsOneCanFromTheStandsActionPoint()
        {
            var diego = World.Start();
            EntityStateMachine.FindByCustomName(diego, "Weapon2").SetInterruptState(new GasolineThrow(), InterruptPriority.Skill);
            Engine.Run(0.3f);
            var can = InstanceTracker.GetInstancesList<ProjectileController>().Single();
            Assert.Equal("DiegoGasCanProjectile", can.name);
            // The can must start at (0, 0.5, 1.5), the stand's action point in this setup.
            Assert.Contains("from (0.00, 0.50, 1.50)", World.Log.First(l => l.Contains("fired")));
            Assert.Equal(36f, can.GetComponent<ProjectileDamage>().damage);
            Assert.Equal(DamageType.IgniteOnHit, can.GetComponent<ProjectileDamage>().damageType.damageType);
            Assert.Equal(1, World.Count("sound Play_Diego_Gasoline"));
            var explosion = can.GetComponent<ProjectileImpactExplosion>();
            // The impact explosion spawns one child projectile, whose fire zone (checked next)
            // resets every 3 seconds.
            Assert.Equal((7f, 6f, 1), (explosion.blastRadius, explosion.lifetime, explosion.childrenCount));
            Assert.Equal(3f, explosion.childrenProjectilePrefab.GetComponent<ProjectileDotZone>().resetFrequency);
        }
    }
}
