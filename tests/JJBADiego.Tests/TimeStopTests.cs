/*
 * Checks the time stop end to end. Each test builds a scene through World and triggers a stop,
 * either by pressing the ultimate or by calling TimeStop.Begin directly. It then advances
 * simulated time with Engine and checks enemy states, projectile positions and the static TimeStop
 * flags. Projectiles are picked out of InstanceTracker by position in the list, so the order of
 * firing matters.
 */
using System.Linq;
using EntityStates;
using JJBAMod.Modules.Stands;
using JJBAMod.Survivors.Diego.Components;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using Object = UnityEngine.Object;

namespace JJBADiego.Tests
{
    public class TimeStopTests
    {
        /// <summary>
        /// Fires a grenade owned by the given body and returns the last tracked projectile, which
        /// is taken to be the grenade just fired.
        /// </summary>
        private static ProjectileController Grenade(CharacterBody owner)
        {
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/CommandoGrenadeProjectile"),
                position = owner.corePosition,
                rotation = Quaternion.LookRotation(Vector3.right),
                owner = owner.gameObject
            });
            return InstanceTracker.GetInstancesList<ProjectileController>().Last();
        }

        /// <summary>
        /// Reads the type name of the current state of the state machine named "Body", such as
        /// "TimeStoppedState" or "Idle".
        /// </summary>
        private static string State(CharacterBody body) => EntityStateMachine.FindByCustomName(body.gameObject, "Body").state.GetType().Name;

        [Fact]
        public void UltimateStopsEnemiesAndTheirProjectiles()
        {
            var diego = World.Start(new Vector3(0, 0, 8));
            var boss = World.Enemy(new Vector3(5, 0, 5), "Boss");
            boss.isChampion = true;
            // The grenade belongs to the first Lemurian, so it counts as an enemy projectile and
            // is held with its owner.
            var grenade = Grenade(World.Enemies[0]);
            World.Press(World.Extra(diego, true), 1f);
            Assert.Equal(1, World.Count("Diego [Body] enters TheWorldTimeStop"));
            // The ultimate must leave the stand gauge at exactly 80.
            Assert.Equal(80f, World.Stand(diego).gauge);
            Assert.Equal("TimeStoppedState", State(World.Enemies[0]));
            Assert.Equal("TimeStoppedState", State(boss));
            var held = grenade.transform.position;
            // After 2.6 s the champion is already Idle while the grenade has not moved, so the
            // champion is held for less time than the Lemurian. The Lemurian is only released
            // after another 2.5 s, 5.1 s in all.
            Engine.Run(2.6f);
            Assert.Equal("Idle", State(boss));
            Assert.Equal(held, grenade.transform.position);
            Engine.Run(2.5f);
            Assert.Equal("Idle", State(World.Enemies[0]));
            Assert.NotEqual(held, grenade.transform.position);
            // Exactly one resume sound is logged, even though the two bodies are released at
            // different times.
            Assert.Equal(1, World.Count("sound Play_Diego_TimeResume"));
        }

        [Fact]
        public void OwnTeamAndDeadBodiesAreNotFrozen()
        {
            var diego = World.Start(new Vector3(0, 0, 8), new Vector3(0, 0, 12));
            var friend = World.Enemy(new Vector3(4, 0, 0), "Friend");
            friend.GetComponent<TeamComponent>().teamIndex = TeamIndex.Player;
            World.Enemies[1].healthComponent.health = 0f;
            diego.GetComponent<TimeStop>().Begin(1f);
            Engine.Step();
            // Enemies are listed in spawn order: the live Lemurian is frozen, the Lemurian with
            // zero health is not, and Friend is skipped because it is on the player team.
            Assert.Equal(new[] { "TimeStoppedState", "Idle", "Idle" }, World.Enemies.Select(State));
        }

        [Fact]
        public void TimeStoppedStateRoundTripsItsDuration()
        {
            var writer = new NetworkWriter();
            // The duration written by OnSerialize must come back unchanged through OnDeserialize
            // on a fresh instance.
            new TimeStoppedState { duration = 2.5f }.OnSerialize(writer);
            var copy = new TimeStoppedState();
            copy.OnDeserialize(new NetworkReader(writer.ToArray()));
            Assert.Equal(2.5f, copy.duration);
        }

        [Fact]
        public void KnivesHangDuringTheStopAndFlyOnWithTheirLifetimeExtended()
        {
            var diego = World.Start();
            diego.GetComponent<TimeStop>().Begin(1f);
            // The knife is thrown 0.3 s into a 1 s stop. It stays in place until 0.8 s, and after
            // the stop ends at 1.3 s it has moved more than 10 units along z.
            World.Press(diego.GetComponent<SkillLocator>().secondary, 0.3f);
            var knife = InstanceTracker.GetInstancesList<ProjectileController>().First();
            var held = knife.transform.position;
            Engine.Run(0.5f);
            Assert.Equal(held, knife.transform.position);
            Engine.Run(0.4f);
            Assert.True(knife.transform.position.z > held.z + 10f);
            // A lifetime above 1.9 shows that the knife was given extra lifetime for the time it
            // spent held.
            Assert.True(knife.GetComponent<ProjectileSimple>().lifetime > 1.9f);
            Assert.Equal(CollisionDetectionMode.ContinuousDynamic, knife.GetComponent<Rigidbody>().collisionDetectionMode);
        }

        [Fact]
        public void AFrozenKnifeKeepsAValidCollisionModeAndIsReleased()
        {
            var diego = World.Start();
            World.Press(diego.GetComponent<SkillLocator>().secondary, 0.16f);
            var knife = InstanceTracker.GetInstancesList<ProjectileController>().First();
            // Adding FrozenProjectile by hand, with no stop running, tests the component on its
            // own.
            var frozen = knife.gameObject.AddComponent<FrozenProjectile>();
            var held = knife.transform.position;
            Engine.Step();
            // While held, the rigidbody uses ContinuousSpeculative, and Release puts it back to
            // ContinuousDynamic.
            Assert.Equal(CollisionDetectionMode.ContinuousSpeculative, knife.GetComponent<Rigidbody>().collisionDetectionMode);
            Assert.Equal(held, knife.transform.position);
            frozen.Release();
            Engine.Step();
            Assert.Equal(CollisionDetectionMode.ContinuousDynamic, knife.GetComponent<Rigidbody>().collisionDetectionMode);
            Assert.NotEqual(held, knife.transform.position);
        }

        [Fact]
        public void OverlappingStopsReleaseTogetherAndARecastExtendsButNeverShortens()
        {
            var diego = World.Start(new Vector3(0, 0, 8));
            var other = Object.Instantiate(World.Survivor.bodyPrefab, new Vector3(5, 0, 0), Quaternion.identity);
            Engine.Step();
            other.GetComponent<TimeStop>().Begin(1f);
            diego.GetComponent<TimeStop>().Begin(0.5f);
            // Diego's casts ask for 0.5 s, then 2 s, then 0.5 s. The last cast must not cut the 2
            // s stop short, and the other survivor's 1 s stop ends first.
            diego.GetComponent<TimeStop>().Begin(2f);
            diego.GetComponent<TimeStop>().Begin(0.5f);
            Engine.Run(1.5f);
            // At 1.5 s the other survivor's stop is over, but the enemy stays frozen because
            // Diego's stop is still running.
            Assert.Equal("TimeStoppedState", State(World.Enemies[0]));
            Assert.True(TimeStop.Active);
            Assert.True(diego.GetComponent<TimeStop>().Running);
            Engine.Run(0.6f);
            Assert.False(TimeStop.Active);
            // Once the last stop ends at 2 s, the global flag clears and no team is left listed as
            // moving.
            Assert.Empty(TimeStop.movingTeams);
        }
    }
}
