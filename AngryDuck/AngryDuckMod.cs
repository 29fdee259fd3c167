/*
 * Sets up the mod when the plugin loads by keeping a single plugin instance, applying the Harmony
 * patches in EnemyDuckAnimPatch, and loading audio clips from an asset bundle stored next to the
 * plugin's assembly. The patch later reads the static instance and its clip fields, so this Awake
 * has to run before any patched duck wakes. If loading fails partway, the clip fields that were
 * not reached stay null and the quack list stays empty.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using AngryDuck.Patches;

[BepInPlugin(modGUID, modName, modVersion)]
public class AngryDuckMod : BaseUnityPlugin
{
    // Mod identification constants
    public const string modGUID = "solredor.ANGRYDUCK";
    public const string modName = "Angry Duck";
    public const string modVersion = "1.0.0";
    
    // Static reference to the mod instance
    public static AngryDuckMod instance;
    
    // Shared random instance
    public static readonly System.Random random = new System.Random();
    
    // Harmony instance and asset bundle reference
    private Harmony harmony;
    private AssetBundle bundle;
    
    // Logger instance
    internal ManualLogSource logger;
    
    // List of quack sounds
    public static List<AudioClip> quackSounds;
    
    // Additional sound clips for different actions
    public AudioClip attackLoopClip;
    public AudioClip stunClip;
    public AudioClip stunStopClip;
    public AudioClip transformClip;
    public AudioClip deathClip;
    public AudioClip noticeClip;
    
    void Awake()
    {
        // Initialize the logger
        logger = Logger;
        
        // Display startup banner
        logger.LogInfo(@"
        ==============================
           follow Example Studio
        ==============================
       ");
        logger.LogInfo("Loading Angry Duck mod...");
        
        // Set the instance
        if (instance == null)
        {
            // A second plugin component removes itself and returns before patching or loading, so
            // the patches are applied only once.
            instance = this;
        }
        else
        {
            Destroy(this);
            return;
        }
        
        // Initialize Harmony
        harmony = new Harmony(modGUID);
        // Passing one type applies only the patches declared in that class, not every patch in the
        // assembly.
        harmony.PatchAll(typeof(EnemyDuckAnimPatch));
        
        // Load audio clips from the asset bundle
        quackSounds = new List<AudioClip>();
        // Info.Location is the plugin assembly's file path, so the bundle file has to sit in the
        // same folder.
        string assetBundlePath = Path.Combine(Path.GetDirectoryName(Info.Location), "angryducksounds");
        bundle = AssetBundle.LoadFromFile(assetBundlePath);
        
        if (bundle == null)
        {
            // Returning here leaves quackSounds as the empty list created above and every clip
            // field null, so the patch logs a quack error and keeps the game's other sounds.
            logger.LogError("Failed to load asset bundle!");
            return;
        }
        
        // Load quack sounds from the asset bundle
        var quackClips = bundle.LoadAllAssets<AudioClip>()
            .Where(clip => clip.name.StartsWith("quack") && 
                   int.TryParse(clip.name.Substring(5), out int num) && 
                   num >= 1 && num <= 6)
            .ToList();
        
        // The filter keeps only clips named "quack" followed by a number from 1 to 6: "quack3"
        // passes, while "quack7", "quackA" and a bare "quack" (its empty suffix fails to parse)
        // are dropped.
        if (quackClips.Count == 0)
        {
            logger.LogError("No valid quack sounds found in the asset bundle!");
            return;
        }
        
        quackSounds = quackClips;
        logger.LogInfo($"Loaded {quackSounds.Count} quack sounds from asset bundle!");
        
        // Load additional sound clips
        attackLoopClip = bundle.LoadAsset<AudioClip>("attackloopsound");
        stunClip = bundle.LoadAsset<AudioClip>("stunsound");
        stunStopClip = bundle.LoadAsset<AudioClip>("stunstopsound");
        transformClip = bundle.LoadAsset<AudioClip>("transformsound");
        deathClip = bundle.LoadAsset<AudioClip>("deathsound");
        noticeClip = bundle.LoadAsset<AudioClip>("noticesound");
        
        // A missing clip is only logged and its field stays null, and the patch checks each field
        // separately.
        if (attackLoopClip == null || stunClip == null || stunStopClip == null || 
            transformClip == null || deathClip == null || noticeClip == null)
        {
            logger.LogError("Failed to load one or more sounds from asset bundle!");
        }
    }
    
    /// <summary>
    /// Next(Count) returns an index from 0 to Count-1, so with six clips any index 0–5 is equally
    /// likely; null is returned when nothing was loaded.
    /// </summary>
    public AudioClip GetRandomQuackSound()
    {
        if (quackSounds == null || quackSounds.Count == 0)
        {
            logger.LogError("Quack sounds list is empty or null.");
            return null;
        }
        
        // Select a random quack sound using the shared random instance
        return quackSounds[random.Next(quackSounds.Count)];
    }
}
