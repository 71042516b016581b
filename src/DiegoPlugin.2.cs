using BepInEx;
using BepInEx.Configuration;
using R2API.Utils;
using RoR2;
using UnityEngine;
using JJBAMod.Modules;
using JJBAMod.Modules.Characters;
using RoR2.Skills;
using UnityEngine.Networking;

namespace JJBAMod.Survivors.Diego
{
    /// <summary>
    /// The plugin GUID has to stay stable. The dependency and network attributes depend on plugin
    /// identity.
    /// </summary>
    [BepInPlugin("com.teltelix.JJBADiego", "JJBADiego", "1.0.0")]

    [BepInDependency("com.teltelix.JJBACore", BepInDependency.DependencyFlags.HardDependency)]

    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]

    public class DiegoPlugin : BaseUnityPlugin
    {
        private void Awake()
        {
            var modFolderPath = System.IO.Path.GetDirectoryName(Info.Location);

            // The bundle folder and sound bank have to be registered before the survivor is
            // initialized, because initialization loads assets from them.
            Asset.AddBundleFolder(modFolderPath);
            SoundBanks.Add(modFolderPath, "JJBADiego.bnk");

            // Passed through JJBAPlugin.Safely rather than called directly.
            JJBAPlugin.Safely(() => new DiegoSurvivor().Initialize());
        }
    }
}
