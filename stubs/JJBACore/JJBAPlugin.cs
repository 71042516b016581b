// Replacement for the core plugin com.teltelix.JJBACore: the plugin itself, its log and the guard
// that survivor plugins run their setup through.
using System;
using BepInEx;
using JJBAMod.Modules;
using UnityEngine;

namespace JJBAMod
{
    [BepInPlugin(GUID, "JJBACore", "1.0.0")]
    public class JJBAPlugin : BaseUnityPlugin
    {
        public const string GUID = "com.teltelix.JJBACore";

        private void Awake() => SharedEffects.Init();

        /// <summary>Runs a survivor's setup; a failure is logged instead of thrown into the loader.</summary>
        public static void Safely(Action setup)
        {
            try
            {
                setup();
            }
            catch (Exception e)
            {
                Log.Error($"setup failed: {e}");
            }
        }
    }

    public static class Log
    {
        public static void Info(string message) => Debug.Log("[JJBA] " + message);
        public static void Warning(string message) => Debug.LogWarning("[JJBA] " + message);
        public static void Error(string message) => Debug.LogError("[JJBA] " + message);
    }
}
