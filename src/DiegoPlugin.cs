/*
 * BepInEx entry point. It needs the core plugin loaded and every player on the same version. On
 * Awake it adds its own folder for asset bundles and adds the sound bank found there. It then
 * builds the survivor inside JJBAPlugin.Safely.
 */
using BepInEx;
using JJBAMod.Modules;
using JJBAMod.Modules.Characters;
using System.IO;

using R2API.Utils;

namespace JJBAMod.Survivors.Diego
{
    [BepInDependency("com.teltelix.JJBACore", BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    [BepInPlugin(MODUID, MODNAME, MODVERSION)]
    public class DiegoPlugin : BaseUnityPlugin
    {
        public const string MODUID = "com.teltelix.JJBADiego";
        public const string MODNAME = "JJBADiego";
        public const string MODVERSION = "1.0.7";

        private void Awake()
        {
            string assemblyDir = Path.GetDirectoryName(Info.Location);

            Asset.AddBundleFolder(assemblyDir);

            SoundBanks.Add(assemblyDir, "JJBADiego.bnk");

            JJBAPlugin.Safely(() => new DiegoSurvivor().Initialize());
        }
    }
}
