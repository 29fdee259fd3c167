/*
 * BepInEx plugin entry point: on load it stores itself as the static instance, creates a log
 * source named by the plugin GUID, and applies Harmony patches from this class and
 * PlayerControllerPatch.
 */
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;
using BepInEx;
using BepInEx.Logging;
using Ralnerel.patches;


namespace Ralnerel;

[BepInPlugin(pluginGuid, pluginName, pluginVersion)]
public class MoreStamina : BaseUnityPlugin
{
    public const string pluginGuid = "morestamina.mod";
    public const string pluginName = "MoreStamina";
    public const string pluginVersion = "1.0";

    static MoreStamina Instance;
    internal ManualLogSource mls;

    /// <summary>
    /// The Harmony id reuses the plugin GUID, so its patches are grouped under that id.
    /// </summary>
    private readonly Harmony harmony = new Harmony(pluginGuid);

    public void Awake()
    {
        Instance = null;

        if (!Instance)
        {
            Instance = this;
        }

        mls = BepInEx.Logging.Logger.CreateLogSource(pluginGuid);

        harmony.PatchAll(typeof(MoreStamina));
        harmony.PatchAll(typeof(PlayerControllerPatch));

    }
}
