/*
 * After every PlayerController Update, this sets its sprint energy drain field to 2.5.
 */
using HarmonyLib;
using UnityEngine;


namespace Ralnerel.patches;

[HarmonyPatch(typeof(PlayerController))]
class PlayerControllerPatch
{
    [HarmonyPatch("Update")]
    [HarmonyPostfix]
    private static void Update_MyPatch(ref float ___EnergySprintDrain)
    {
        ___EnergySprintDrain = 2.5f;
    }

}
