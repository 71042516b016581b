/*
 * Shared fixture for the tests. The static constructor loads the plugins from the test output
 * folder, loads content and captures Unity log messages. Start resets Engine and the log, spawns
 * Diego and any enemies, and steps twice. The state is static and shared, so the assembly turns
 * off parallel tests. Host runs the stub host process in a throwaway copy of its build folder and
 * returns what it prints.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using JJBAMod.Modules;
using JJBAMod.Modules.Stands;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using Xunit;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JJBADiego.Tests
{
    /// <summary>The plugins as the chainloader loads them from the test folder, and a fresh scene per test.</summary>
    public static class World
    {
        /// <summary>
        /// Collects every Unity Debug message; Count searches it, and Start clears it before each
        /// test.
        /// </summary>
        public static readonly List<string> Log = new List<string>();
        public static readonly List<string> LoadLog;
        public static readonly SurvivorDef Survivor;

        static World()
        {
            // The handler is subscribed before plugins load, so messages logged during loading are
            // captured too. LoadLog keeps a copy of them, because Log is cleared by Start.
            Debug.Logged += Log.Add;
            Chainloader.LoadPlugins(AppContext.BaseDirectory);
            ContentManager.LoadContent();
            LoadLog = Log.ToList();
            // Takes the first survivor def that the loaded content registers.
            Survivor = ContentManager.survivorDefs.First();
        }

        /// <summary>Diego at the origin facing +z, and Lemurians at the given positions.</summary>
        public static GameObject Start(params Vector3[] enemies)
        {
            Engine.Reset();
            Log.Clear();
            var diego = Object.Instantiate(Survivor.bodyPrefab);
            diego.name = "Diego";
            foreach (var position in enemies)
                Enemy(position);
            Engine.Step();
            Engine.Step();
            return diego;
        }

        public static CharacterBody Enemy(Vector3 position, string name = "Lemurian")
        {
            var enemy = Object.Instantiate(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/LemurianBody"), position, Quaternion.identity);
            enemy.name = name;
            return enemy.GetComponent<CharacterBody>();
        }

        /// <summary>
        /// Rebuilt on every access. It holds every live body not named exactly "Diego", so a second
        /// copy of the survivor prefab is counted as well.
        /// </summary>
        public static List<CharacterBody> Enemies => CharacterBody.readOnlyInstancesList.Where(b => b.name != "Diego").ToList();
        /// <summary>
        /// Damage taken is maximum health minus current health, so it is 0 for an untouched body.
        /// </summary>
        public static float Damage(CharacterBody body) => body.maxHealth - body.healthComponent.health;
        public static StandUser Stand(GameObject diego) => diego.GetComponent<StandUser>();
        public static GenericSkill Extra(GameObject diego, bool ultimate) =>
            ultimate ? ExtraSkills.Slots(diego).skill : ExtraSkills.Slots(diego).standSpecial;
        public static int Count(string text) => Log.Count(l => l.Contains(text));

        public static void Press(GenericSkill skill, float seconds = 0f)
        {
            // Fails the test if the skill was not ready, then runs the given number of seconds.
            Assert.True(skill.ExecuteIfReady());
            Engine.Run(seconds);
        }

        /// <summary>
        /// Finds only non-public instance fields on the target's runtime type. A wrong name gives
        /// null, so Field and SetField then throw.
        /// </summary>
        private static System.Reflection.FieldInfo FieldOf(object target, string name) =>
            target.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        public static T Field<T>(object target, string name) => (T)FieldOf(target, name).GetValue(target);
        public static void SetField(object target, string name, object value) => FieldOf(target, name).SetValue(target, value);

        /// <summary>Runs the README's start command from a copy of the host's output folder.</summary>
        public static string Host(Action<string> prepare, params string[] args)
        {
            // Swaps the tests/JJBADiego.Tests path segment for stubs/Host, keeping the rest of the
            // build path, to find the host's output folder.
            var built = AppContext.BaseDirectory.Replace(Path.Combine("tests", "JJBADiego.Tests"), Path.Combine("stubs", "Host"));
            // A new GUID per call keeps concurrent or leftover runs from sharing a folder.
            var folder = Path.Combine(Path.GetTempPath(), "jjba-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (var file in Directory.GetFiles(built))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            // Lets the caller add or change files in the copy before the host starts.
            prepare(folder);
            var start = new ProcessStartInfo("dotnet", Path.Combine(folder, "Host.dll") + " " + string.Join(" ", args))
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using var process = Process.Start(start);
            // Standard output comes first, then standard error, joined into one string.
            var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            process.WaitForExit();
            // The copy is deleted only after the process has exited.
            Directory.Delete(folder, true);
            return output;
        }
    }
}
