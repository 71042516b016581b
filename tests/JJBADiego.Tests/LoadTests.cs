/*
 * Checks plugin loading and Diego's registration: the chainloader log order, refusal when the core
 * DLL is gone, the survivor's body, skills, projectiles and AI master, and skipping Diego when the
 * asset bundle lacks him.
 */
using System.IO;
using System.Linq;
using JJBAMod.Modules;
using JJBAMod.Modules.Stands;
using RoR2;
using RoR2.CharacterAI;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;
using Xunit;

namespace JJBADiego.Tests
{
    public class LoadTests
    {
        [Fact]
        public void PluginLoadsThroughTheChainloaderAfterTheCore()
        {
            var core = World.LoadLog.FindIndex(l => l.Contains("Loaded plugin com.teltelix.JJBACore"));
            var diego = World.LoadLog.FindIndex(l => l.Contains("Loaded plugin com.teltelix.JJBADiego 1.0.7"));
            // The core's load line must come first: its index must lie between 0 and one before
            // Diego's, so a missing core line (index -1) also fails.
            Assert.InRange(core, 0, diego - 1);
            Assert.DoesNotContain(World.LoadLog, l => l.Contains("ERROR"));
        }

        [Fact]
        public void PluginIsRefusedWithoutTheCore()
        {
            // World.Host lets the callback change the plugin folder before hosting and returns the
            // output; here the core DLL is deleted first.
            var output = World.Host(folder => File.Delete(Path.Combine(folder, "JJBACore.dll")));
            Assert.Contains("Refused plugin com.teltelix.JJBADiego: missing hard dependency com.teltelix.JJBACore", output);
            Assert.DoesNotContain("Loaded plugin", output);
            Assert.Contains("No survivor registered.", output);
        }

        [Fact]
        public void DiegoIsRegisteredAsASurvivor()
        {
            var body = World.Survivor.bodyPrefab.GetComponent<CharacterBody>();
            Assert.Equal("TeltelixDiegoBody", World.Survivor.bodyPrefab.name);
            // The expected values are health 110, regen 1.5, move speed 7.5 and one jump;
            // SkillTests multiplies this 7.5 base speed in its dash checks.
            Assert.Equal((110f, 1.5f, 7.5f, 1), (body.baseMaxHealth, body.baseRegen, body.baseMoveSpeed, body.baseJumpCount));
            Assert.Equal("Diego Brando", RoR2.Language.GetString(World.Survivor.displayNameToken));
            var model = World.Survivor.bodyPrefab.GetComponent<ModelLocator>().modelTransform;
            Assert.Equal(1.34f, model.localScale.x, 3);
            Assert.Equal(new[] { "MeshDiego", "MeshCoat" }, model.GetComponent<CharacterModel>().baseRendererInfos.Select(r => r.renderer.name));
            Assert.Equal(new[] { "Body", "Weapon", "Weapon2" }, World.Survivor.bodyPrefab.GetComponents<EntityStateMachine>().Select(m => m.customName));
            var skills = World.Survivor.bodyPrefab.GetComponents<GenericSkill>().Select(s => s.skillDef.skillName);
            // The order follows the GenericSkill components on the prefab, so inserting a skill
            // anywhere in the list breaks this assertion.
            Assert.Equal(new[] { "DiegoTheWorld", "DiegoKnifeThrow", "DiegoTheWorldCharge", "DiegoMudaRush", "DiegoTimeSkip", "DiegoTimeStop" }, skills);
            // Three primary steps make the fourth press in SkillTests wrap back to StandPunch1.
            Assert.Equal(3, ((SteppedSkillDef)body.GetComponent<SkillLocator>().primary.skillDef).stepCount);
            // The extra slot's skill is a StandSkillDef costing 50 of the 130 gauge checked on the
            // next line.
            Assert.Equal(50f, ((StandSkillDef)ExtraSkills.Slots(body.gameObject).skill.skillDef).standCost);
            Assert.Equal(130f, body.GetComponent<StandUser>().definition.maxGauge);
            Assert.Equal(15f, body.GetComponent<StandTracker>().maxTrackingDistance);
            Assert.Equal(new[] { "DiegoKnifeProjectile", "DiegoBulletProjectile", "DiegoGasolineFire", "DiegoGasCanProjectile" },
                ContentManager.projectilePrefabs.Select(p => p.name));
            var master = ContentManager.masterPrefabs.Single(m => m.name == "TeltelixDiegoMonsterMaster");
            Assert.Equal(new[] { "Use Secondary Knife Throw", "Use Utility Dash", "Use Special Muda Rush", "Use Primary Swing", "Chase" },
                master.GetComponents<AISkillDriver>().Select(d => d.customName));
            Assert.Equal(0.1f, master.GetComponent<BaseAI>().aimVectorDampTime);
        }

        [Fact]
        public void ABundleWithoutDiegoSkipsHim()
        {
            // The bundle written here holds only a DiegoDisplay object, so Diego is skipped and no
            // survivor is registered.
            var output = World.Host(folder => File.WriteAllText(Path.Combine(folder, "jjbadiego"), "GameObject DiegoDisplay\n"));
            Assert.Contains("the asset bundle has no diego in it yet, skipping him", output);
            Assert.Contains("No survivor registered.", output);
        }
    }
}
