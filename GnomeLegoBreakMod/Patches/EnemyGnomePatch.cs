/*
 * After each enemy gnome's Awake runs, replaces its death sound clips with the clips loaded from
 * the plugin's bundle and raises that sound's volume.
 */
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace GnomeLegoBreakMod.Patches
{
    [HarmonyPatch(typeof(EnemyGnome))]
    class EnemyGnomePatch
    {
        private static ManualLogSource Logger => Instance.logger;
        private static GnomeLegoBreakMod Instance = GnomeLegoBreakMod.instance;

        [HarmonyPatch("Awake")]
        [HarmonyPostfix]
        private static void PatchEnemyGnomeAwake(EnemyGnome __instance)
        {
            __instance.soundDeath.Sounds = GnomeLegoBreakMod.newBreakSound.ToArray();
            __instance.soundDeath.Volume = 2f;
        }
    }
}
