/*
 * Presses Diego's skills in the test world and checks damage, animations, sounds, projectiles,
 * positions and gauge. Damage is given as a coefficient times Diego's 12 base damage, and the
 * gauge starts at 130.
 */
using System.Linq;
using EntityStates;
using JJBAMod.Survivors.Diego.SkillStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace JJBADiego.Tests
{
    public class SkillTests
    {
        [Fact]
        public void PrimaryStandPunchesTheTargetAndWalksTheCombo()
        {
            var diego = World.Start(new Vector3(0, 0, 5));
            var primary = diego.GetComponent<SkillLocator>().primary;
            for (int i = 0; i < 4; i++)
                World.Press(primary, 0.8f);
            // Four presses at 2.6 × 12 give 124.8 in total, and with three combo steps the fourth
            // press wraps back to StandPunch1.
            Assert.Equal(4 * 2.6f * 12f, World.Damage(World.Enemies[0]), 3);
            Assert.Equal(new[] { "StandPunch1", "StandPunch2", "StandPunch3", "StandPunch1" },
                World.Log.Where(l => l.Contains("animation StandPunch")).Select(l => l.Split(' ', System.StringSplitOptions.RemoveEmptyEntries)[4]));
            Assert.Equal(1, World.Count("sound Play_JJBA_StandSwing2 on THE WORLD"));
            // The four stand punches spend 16 gauge in total, taking it from 130 to 114.
            Assert.Equal(130f - 16f, World.Stand(diego).gauge, 3);
        }

        /// <summary>
        /// At 30 m the enemy is beyond the 15 m tracking range and out of the swing's reach, so it
        /// takes 0 damage. At 2.5 m with only 3 gauge, Diego swings himself for 1.2 × 12 = 14.4.
        /// Either way, no gauge is spent.
        /// </summary>
        [Theory]
        [InlineData(30f, 130f, 0f)]
        [InlineData(2.5f, 3f, 1.2f)]
        public void PrimaryWithoutTargetOrGaugeIsDiegosOwnSwing(float distance, float gauge, float coefficient)
        {
            var diego = World.Start(new Vector3(0, 0, distance));
            World.Stand(diego).gauge = gauge;
            World.Press(diego.GetComponent<SkillLocator>().primary, 1f);
            Assert.Equal(1, World.Count("animation Slash1"));
            Assert.Equal(1, World.Count("sound Play_Kira_Swing1 on Diego"));
            Assert.Equal(coefficient * 12f, World.Damage(World.Enemies[0]), 3);
            Assert.Equal(gauge, World.Stand(diego).gauge);
        }

        [Fact]
        public void PunchStateRoundTripsThroughTheNetwork()
        {
            var enemy = World.Start(new Vector3(0, 0, 5)) ? World.Enemies[0] : null;
            var punch = new TheWorldPunch();
            // The private fields are set by reflection, written with OnSerialize and read into a
            // fresh state, so a field dropped on either side fails the test.
            World.SetField(punch, "useStand", true);
            World.SetField(punch, "punchDirection", new Vector3(0.6f, 0f, 0.8f));
            World.SetField(punch, "lockedTarget", HurtBoxReference.FromHurtBox(enemy.mainHurtBox));
            var writer = new NetworkWriter();
            punch.OnSerialize(writer);
            var copy = new TheWorldPunch();
            copy.OnDeserialize(new NetworkReader(writer.ToArray()));
            Assert.True(World.Field<bool>(copy, "useStand"));
            Assert.Equal(new Vector3(0.6f, 0f, 0.8f), World.Field<Vector3>(copy, "punchDirection"));
            // The target must come back as the very same HurtBox, not an equal copy.
            Assert.Same(enemy.mainHurtBox, World.Field<HurtBoxReference>(copy, "lockedTarget").ResolveHurtBox());
        }

        [Fact]
        public void SecondaryThrowsThreeKnivesUntilTheStocksRunOut()
        {
            var diego = World.Start(new Vector3(0, 0, 10));
            var secondary = diego.GetComponent<SkillLocator>().secondary;
            World.Press(secondary, 0.2f);
            var knives = InstanceTracker.GetInstancesList<ProjectileController>().ToList();
            Assert.Equal(3, knives.Count);
            // Each knife carries 1.6 × 12 = 19.2 damage.
            Assert.All(knives, k => Assert.Equal(1.6f * 12f, k.GetComponent<ProjectileDamage>().damage, 3));
            var start = knives[1].transform.position;
            Engine.Run(0.5f);
            // With precision 0 both sides are rounded to whole metres, so the middle knife must
            // cover about 55 m in half a second.
            Assert.Equal(55f, Vector3.Distance(start, knives[1].transform.position), 0);
            Engine.Run(0.7f);
            Assert.Empty(InstanceTracker.GetInstancesList<ProjectileController>());
            World.Press(secondary, 0.5f);
            // After two presses the stocks are empty, so the skill does not fire.
            Assert.False(secondary.ExecuteIfReady());
        }

        [Fact]
        public void KnivesFanAroundTheAimPointAndLeaveFromInFront()
        {
            var diego = World.Start(new Vector3(6, 0, 8));
            // The aim points from the aim origin toward (6, 0.5, 8), about 37° right of +z on the
            // ground.
            diego.GetComponent<InputBankTest>().aimDirection = new Vector3(6, 0.5f, 8) - diego.GetComponent<CharacterBody>().aimOrigin;
            World.Press(diego.GetComponent<SkillLocator>().secondary, 0.2f);
            var knives = InstanceTracker.GetInstancesList<ProjectileController>().Select(k => k.transform.forward).ToList();
            Assert.Equal(7f, Vector3.Angle(knives[0], knives[1]), 1);
            Assert.Equal(7f, Vector3.Angle(knives[2], knives[1]), 1);
            // The middle knife starts 0.8 m ahead along the flat aim (0.6, 0, 0.8), giving x 0.48
            // and z 0.64, at height 0.55.
            var origin = new Vector3(0.48f, 0.55f, 0.64f);
            Assert.True(Vector3.Angle(knives[1], new Vector3(6, 0.5f, 8) - origin) < 5f);

            diego = World.Start();
            diego.GetComponent<InputBankTest>().aimDirection = Vector3.up;
            World.Press(diego.GetComponent<SkillLocator>().secondary, 0.16f);
            // Even when aiming straight up, the knife starts 0.8 m ahead along +z at the same
            // height, so the vertical part of the aim does not move the start point.
            Assert.Contains("fired by Diego from (0.00, 0.55, 0.80)", World.Log.First(l => l.Contains("fired")));
        }

        [Fact]
        public void UtilityDashHitsEachEnemyOnItsLineOnce()
        {
            var diego = World.Start(new Vector3(0.5f, 0, 4), new Vector3(-0.5f, 0, 8));
            var utility = diego.GetComponent<SkillLocator>().utility;
            World.Press(utility, 0.02f);
            // The dash speed must be 6.2 to 6.5 times the 7.5 base move speed, i.e. 46.5 to 48.75,
            // with invincibility active during the dash.
            Assert.InRange(diego.GetComponent<CharacterMotor>().velocity.magnitude, 6.2f * 7.5f, 6.5f * 7.5f);
            Assert.True(diego.GetComponent<CharacterBody>().HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            Engine.Run(0.42f);
            // 0.42 s later, the speed has fallen to 2.5–2.8 times move speed (18.75–21) and
            // invincibility has ended.
            Assert.InRange(diego.GetComponent<CharacterMotor>().velocity.magnitude, 2.5f * 7.5f, 2.8f * 7.5f);
            Assert.False(diego.GetComponent<CharacterBody>().HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            Engine.Run(0.5f);
            // Both enemies, 0.5 m either side of the line, take 3.5 × 12 = 42 damage exactly once
            // each.
            Assert.All(World.Enemies, e => Assert.Equal(3.5f * 12f, World.Damage(e), 3));
            // Diego ends 14–16 m along +z, and the dash has cost 18 gauge.
            Assert.InRange(diego.transform.position.z, 14f, 16f);
            Assert.Equal(130f - 18f, World.Stand(diego).gauge);
            // Straight after the dash, the skill does not fire again.
            Assert.False(utility.ExecuteIfReady());
        }

        [Fact]
        public void UtilityIsReadyOnlyWhileTheGaugeCanPay()
        {
            var diego = World.Start();
            var utility = diego.GetComponent<SkillLocator>().utility;
            World.Stand(diego).gauge = 17.9f;
            // The gate is gauge >= cost, so 17.9 is refused and exactly 18 is accepted.
            Assert.False(utility.IsReady());
            World.Stand(diego).gauge = 18f;
            Assert.True(utility.IsReady());
        }

        [Fact]
        public void SpecialRushesTheTargetWithTwelvePunchesAndAFinisher()
        {
            var diego = World.Start(new Vector3(0, 0, 6));
            World.Press(diego.GetComponent<SkillLocator>().special, 2f);
            // Twelve rush hits of 0.7 × 12 = 8.4 and one finisher of 5 × 12 = 60 must land,
            // costing 30 gauge (130 to 100).
            Assert.Equal(12, World.Count("takes 8.4 damage"));
            Assert.Equal(1, World.Count("takes 60 damage"));
            Assert.Equal(1, World.Count("sound Play_Diego_RushFinish"));
            Assert.Equal(100f, World.Stand(diego).gauge);

            diego = World.Start(new Vector3(0, 0, 20));
            World.Press(diego.GetComponent<SkillLocator>().special, 2f);
            // With the target at 20 m, past tracking range, the stand is sent 2.4 m along +z
            // instead and hits nothing.
            Assert.Equal(1, World.Count("THE WORLD acts at (0.00, 0.00, 2.40)"));
            Assert.Equal(0f, World.Damage(World.Enemies[0]));
        }

        /// <summary>
        /// Whatever the attack speed, all twelve small hits must be logged before the finisher's
        /// line.
        /// </summary>
        [Theory]
        [InlineData(1f)]
        [InlineData(1.7f)]
        [InlineData(3f)]
        public void RushPunchesAreAllInByTheRushsEnd(float attackSpeed)
        {
            var diego = World.Start(new Vector3(0, 0, 6));
            diego.GetComponent<CharacterBody>().baseAttackSpeed = attackSpeed;
            World.Press(diego.GetComponent<SkillLocator>().special, 2f);
            var finisher = World.Log.FindIndex(l => l.Contains("takes 60 damage"));
            Assert.Equal(12, World.Log.Take(finisher).Count(l => l.Contains("takes 8.4 damage")));
            Assert.Equal(12, World.Count("takes 8.4 damage"));
        }

        [Fact]
        public void ACutShortRushPutsTheStandBackToIdle()
        {
            var diego = World.Start(new Vector3(0, 0, 6));
            World.Press(diego.GetComponent<SkillLocator>().special, 0.5f);
            // Half a second in, Idle on Weapon2 at Death priority cuts the rush short.
            EntityStateMachine.FindByCustomName(diego, "Weapon2").SetInterruptState(new Idle(), InterruptPriority.Death);
            Engine.Run(1.5f);
            // The stand must return to its Idle animation once, and the finisher must never land.
            Assert.Equal(1, World.Count("THE WORLD animation Idle"));
            Assert.Equal(0, World.Count("takes 60 damage"));
        }

        [Fact]
        public void TimeSkipLandsBehindTheTargetAndStunPunches()
        {
            var diego = World.Start(new Vector3(0, 0, 8));
            World.Press(World.Extra(diego, false), 1f);
            // The enemy is at z 8; Diego must land 3 m past it at z 11 and turn back along -z to
            // face it.
            Assert.Equal(new Vector3(0, 0, 11), diego.transform.position);
            Assert.Equal(Vector3.back, diego.transform.forward);
            // 84 = 7 × 12, with a 1 s stun.
            Assert.Contains(World.Log, l => l.Contains("takes 84 damage (7 x Diego's damage), Stun1s"));
            Assert.Equal(1, World.Count("Lemurian [Body] enters TimeStoppedState"));
            Assert.Equal(1, World.Count("sound Play_JJBA_TimeResume"));
            // The time skip costs 20 gauge.
            Assert.Equal(110f, World.Stand(diego).gauge);
        }

        /// <summary>
        /// With an enemy 0.05 m ahead, Diego lands 3 m past it at (0, 0, 3.05) regardless of aim.
        /// With no enemy, he moves 14 m along the flattened aim (0.6, 0, 0.8), which is already
        /// unit length, to (8.4, 0, 11.2).
        /// </summary>
        [Theory]
        [InlineData(true, 0f, 0f, 3f)]
        [InlineData(false, 0.6f, 0f, 0.8f)]
        public void TimeSkipDestination(bool overlappingTarget, float aimX, float x, float z)
        {
            var diego = overlappingTarget ? World.Start(new Vector3(0, 0, 0.05f)) : World.Start();
            diego.GetComponent<InputBankTest>().aimDirection = new Vector3(aimX, 0.5f, 0.8f);
            World.Press(World.Extra(diego, false), 0.1f);
            var expected = overlappingTarget ? new Vector3(x, 0, z + 0.05f) : new Vector3(aimX, 0, 0.8f) * 14f;
            Assert.True(Vector3.Distance(expected, diego.transform.position) < 0.01f, diego.transform.position.ToString());
        }
    }
}
