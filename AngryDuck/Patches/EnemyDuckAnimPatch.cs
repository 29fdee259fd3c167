/*
 * Replaces a duck enemy's sounds right after its Awake runs with the clips the plugin loaded. Each
 * duck draws one random quack when it wakes, so separate ducks can sound different while one duck
 * keeps the same quack. The six other sounds are swapped only when the matching plugin clip is
 * non-null; otherwise the game's own clips stay. The method reads AngryDuckMod.instance, so the
 * plugin must already be initialised.
 */
using HarmonyLib;
using UnityEngine;

namespace AngryDuck.Patches
{
    [HarmonyPatch(typeof(EnemyDuckAnim))]
    internal class EnemyDuckAnimPatch
    {
        /// <summary>
        /// As a postfix this runs after the original Awake, so values set there are replaced rather
        /// than overwriting these.
        /// </summary>
        [HarmonyPatch("Awake")]
        [HarmonyPostfix]
        private static void ReplaceAudio(EnemyDuckAnim __instance)
        {
            // Replace quack sound
            AudioClip randomQuack = AngryDuckMod.instance.GetRandomQuackSound();
            if (randomQuack != null)
            {
                // The whole array is replaced by a single element, so this duck's quack set holds
                // only the chosen clip.
                __instance.quackSound.Sounds = new AudioClip[] { randomQuack };
                AngryDuckMod.instance.logger.LogInfo($"[AUDIO] Quack sound replaced -> {randomQuack.name}");
            }
            else
            {
                // When no quack is available, the game's original quack array is left untouched.
                AngryDuckMod.instance.logger.LogError("[AUDIO] Failed to get a random quack sound.");
            }
            
            // Replace attack loop sound
            if (AngryDuckMod.instance.attackLoopClip != null)
            {
                // Each block below follows the same pattern: a null plugin clip skips the swap and
                // keeps the game's own sound.
                __instance.attackLoopSound.Sounds = new AudioClip[] { AngryDuckMod.instance.attackLoopClip };
                AngryDuckMod.instance.logger.LogInfo($"[AUDIO] Attack loop sound replaced -> {AngryDuckMod.instance.attackLoopClip.name}");
            }
            
            // Replace stun sound
            if (AngryDuckMod.instance.stunClip != null)
            {
                __instance.stunSound.Sounds = new AudioClip[] { AngryDuckMod.instance.stunClip };
                AngryDuckMod.instance.logger.LogInfo($"[AUDIO] Stun sound replaced -> {AngryDuckMod.instance.stunClip.name}");
            }
            
            // Replace stun stop sound
            if (AngryDuckMod.instance.stunStopClip != null)
            {
                __instance.stunStopSound.Sounds = new AudioClip[] { AngryDuckMod.instance.stunStopClip };
                AngryDuckMod.instance.logger.LogInfo($"[AUDIO] Stun stop sound replaced -> {AngryDuckMod.instance.stunStopClip.name}");
            }
            
            // Replace transform sound
            if (AngryDuckMod.instance.transformClip != null)
            {
                __instance.transformSound.Sounds = new AudioClip[] { AngryDuckMod.instance.transformClip };
                AngryDuckMod.instance.logger.LogInfo($"[AUDIO] Transform sound replaced -> {AngryDuckMod.instance.transformClip.name}");
            }
            
            // Replace death sound
            if (AngryDuckMod.instance.deathClip != null)
            {
                __instance.deathSound.Sounds = new AudioClip[] { AngryDuckMod.instance.deathClip };
                AngryDuckMod.instance.logger.LogInfo($"[AUDIO] Death sound replaced -> {AngryDuckMod.instance.deathClip.name}");
            }
            
            // Replace notice sound
            if (AngryDuckMod.instance.noticeClip != null)
            {
                __instance.noticeSound.Sounds = new AudioClip[] { AngryDuckMod.instance.noticeClip };
                AngryDuckMod.instance.logger.LogInfo($"[AUDIO] Notice sound replaced -> {AngryDuckMod.instance.noticeClip.name}");
            }
        }
    }
}
