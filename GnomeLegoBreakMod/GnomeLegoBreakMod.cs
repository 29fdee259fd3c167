/*
 * Applies this assembly's Harmony patches at startup, then loads an asset bundle stored beside the
 * plugin DLL and keeps every AudioClip in it in a static list. The gnome patch reads that list
 * whenever an enemy gnome wakes.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace GnomeLegoBreakMod
{
    [BepInPlugin(modGUID, modName, modVersion)]
    public class GnomeLegoBreakMod : BaseUnityPlugin
    {
        private const string modGUID = "NorvoRix.LegoGnomes";
        private const string modName = "LegoGnomes";
        private const string modVersion = "1.0.2";
        private readonly Harmony harmony = new Harmony(modGUID);
        internal static GnomeLegoBreakMod instance;
        internal ManualLogSource logger;
        internal static System.Collections.Generic.List<AudioClip> newBreakSound;
        internal static AssetBundle Bundle;

        void Awake()
        {
            // Only the first plugin instance is kept as the shared static reference.
            if (instance == null)
            {
                instance = this;
            }
            logger = base.Logger;
            harmony.PatchAll();
            logger = BepInEx.Logging.Logger.CreateLogSource(modGUID);
            var temppath = instance.Info.Location;
            // TrimEnd removes every trailing character in the DLL name's character set, which cuts
            // the file name off so the bundle name can be appended.
            temppath = temppath.TrimEnd("GnomeLegoBreakMod.dll".ToCharArray());
            Bundle = AssetBundle.LoadFromFile(temppath + "norvorix-gnome-sounds");
            if (Bundle != null)
            {
                newBreakSound = new System.Collections.Generic.List<AudioClip>(Bundle.LoadAllAssets<AudioClip>());
                base.Logger.LogInfo("Asset bundle loaded!");
            }
            else
            {
                base.Logger.LogError("Failed to load asset bundle!");
            }
            logger.LogInfo("GnomeLegoBreakMod loaded!");
        }
    }
}
