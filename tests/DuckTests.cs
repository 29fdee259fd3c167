/*
 * Checks the AngryDuckMod plugin, which loads quack clips and six other clips from the
 * "angryducksounds" bundle beside its dll and patches EnemyDuckAnim.Awake so each new duck gets
 * those sounds. The tests share the one plugin started by the host. FreshPlugin swaps the bundle
 * file, makes a new plugin object the instance, and then restores the first plugin, its quack
 * list, the file and one postfix, so later tests see the start state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Xunit;

[Collection("Host")]
public class DuckTests
{
    /// <summary>
    /// Expected names in the order the duck's attack loop, stun, stun stop, transform, death and
    /// notice sounds are listed, both in the plugin fields and in Others.
    /// </summary>
    private static readonly string[] Clips = { "attackloopsound", "stunsound", "stunstopsound", "transformsound", "deathsound", "noticesound" };

    private static MethodInfo Awake => AccessTools.Method(typeof(EnemyDuckAnim), "Awake");

    [Fact]
    public void LoadKeepsQuack1To6AndTheSixClips()
    {
        AngryDuckMod plugin = AngryDuckMod.instance;
        Assert.Equal(new[] { "quack1", "quack2", "quack3", "quack4", "quack5", "quack6" }, AngryDuckMod.quackSounds.Select(clip => clip.name).OrderBy(name => name));
        AudioClip[] clips = { plugin.attackLoopClip, plugin.stunClip, plugin.stunStopClip, plugin.transformClip, plugin.deathClip, plugin.noticeClip };
        Assert.Equal(Clips, clips.Select(clip => clip.name));
        Assert.Contains("Loaded 6 quack sounds from asset bundle!", HostFixture.StartLog);
    }

    [Fact]
    public void EachWokenDuckGetsOneRandomQuackAndTheBundlesClips()
    {
        // Thirty ducks give the random pick many chances to differ, and the distinct-count check
        // at the end relies on that.
        List<EnemyDuckAnim> ducks = Enumerable.Range(0, 30).Select(i => new GameObject("Duck").AddComponent<EnemyDuckAnim>()).ToList();
        foreach (EnemyDuckAnim duck in ducks)
        {
            // Assert.Single fails unless the quack sound holds exactly one clip, and that clip
            // must be one of the loaded quacks.
            Assert.Contains(Assert.Single(duck.quackSound.Sounds), AngryDuckMod.quackSounds);
            Assert.Equal(Clips, Others(duck));
        }
        Assert.True(ducks.Select(duck => duck.quackSound.Sounds[0]).Distinct().Count() > 1);
    }

    [Fact]
    public void ASecondPluginObjectIsDestroyedWithoutPatchingAgain()
    {
        AngryDuckMod first = AngryDuckMod.instance;
        // The second object must be gone from the loader while the first stays the instance, and
        // Awake keeps just one postfix of this mod.
        AngryDuckMod second = Program.Loader.AddComponent<AngryDuckMod>();
        Assert.Same(first, AngryDuckMod.instance);
        Assert.DoesNotContain(second, Program.Loader.components);
        Assert.Single(Harmony.GetPatchInfo(Awake).Postfixes, patch => patch.owner == AngryDuckMod.modGUID);
    }

    [Fact]
    public void OnlyQuack1To6AreKeptAndAClipTheBundleLacksLeavesTheGameSound()
    {
        EnemyDuckAnim duck = null;
        // Of these names only quack1 and quack6 fall in the quack1 to quack6 range; quack0, quack7
        // and quackA are dropped. Of the six other clips only attackloopsound is present, so a
        // failure is logged and the other five stay the game's own.
        string log = FreshPlugin("quack0 quack1 quack7 quackA quack6 attackloopsound", plugin =>
        {
            // Checked inside the action because FreshPlugin puts the first plugin's quack list
            // back afterwards.
            Assert.Equal(new[] { "quack1", "quack6" }, AngryDuckMod.quackSounds.Select(clip => clip.name));
            duck = new GameObject("Duck").AddComponent<EnemyDuckAnim>();
        });
        Assert.Contains("Failed to load one or more sounds from asset bundle!", log);
        Assert.Equal(new[] { "attackloopsound", "duck stun", "duck stun stop", "duck transform", "duck death", "duck notice" }, Others(duck));
        Assert.Contains("Failed to load asset bundle!", FreshPlugin(null, plugin => { }));
    }

    [Fact]
    public void WithNoValidQuackTheErrorsAreLoggedAndTheGameQuackStays()
    {
        EnemyDuckAnim duck = null;
        string log = FreshPlugin("quack7 attackloopsound", plugin => duck = new GameObject("Duck").AddComponent<EnemyDuckAnim>());
        Assert.Contains("No valid quack sounds found in the asset bundle!", log);
        Assert.Contains("Quack sounds list is empty or null.", log);
        Assert.Contains("[AUDIO] Failed to get a random quack sound.", log);
        Assert.Equal("duck quack", duck.quackSound.Sounds[0].name);
        // Although the bundle holds attackloopsound, the duck keeps the game's attack loop, so
        // with no valid quack the other clips are not applied either.
        Assert.Equal("duck attack loop", duck.attackLoopSound.Sounds[0].name);
    }

    private static IEnumerable<string> Others(EnemyDuckAnim duck)
    {
        Sound[] sounds = { duck.attackLoopSound, duck.stunSound, duck.stunStopSound, duck.transformSound, duck.deathSound, duck.noticeSound };
        return sounds.Select(sound => Assert.Single(sound.Sounds).name);
    }

    /// <summary>
    /// Puts a bundle of the given clips (none: no file) beside the dll, adds a fresh plugin object
    /// and runs the action while it is the instance; then puts back the first plugin, its quacks, the
    /// file and a single patch. Returns what was logged.
    /// </summary>
    private static string FreshPlugin(string clips, Action<AngryDuckMod> action)
    {
        AngryDuckMod first = AngryDuckMod.instance;
        List<AudioClip> quacks = AngryDuckMod.quackSounds;
        string path = Path.Combine(Path.GetDirectoryName(typeof(AngryDuckMod).Assembly.Location), "angryducksounds");
        // The real bundle is kept in a temp file and removed, so the new plugin sees only the file
        // written below, or none.
        string kept = Path.GetTempFileName();
        File.Copy(path, kept, true);
        File.Delete(path);
        try
        {
            if (clips != null)
            {
                string made = Path.GetTempFileName();
                // Each line names the AudioClip type and one clip; "quack7 attackloopsound" gives
                // two lines.
                File.WriteAllLines(made, clips.Split(' ').Select(clip => "UnityEngine.AudioClip " + clip));
                File.Move(made, path);
            }
            // With the instance cleared, the new object becomes the instance instead of being
            // removed as a second plugin.
            AngryDuckMod.instance = null;
            return HostFixture.Capture(() => action(Program.Loader.AddComponent<AngryDuckMod>()));
        }
        finally
        {
            UnityEngine.Object.Destroy(AngryDuckMod.instance);
            AngryDuckMod.instance = first;
            AngryDuckMod.quackSounds = quacks;
            File.Move(kept, path, true);
            // The new plugin may have added its own postfix; removing the mod's postfix and
            // patching it back once leaves a single one.
            MethodInfo postfix = Harmony.GetPatchInfo(Awake).Postfixes.First(patch => patch.owner == AngryDuckMod.modGUID).PatchMethod;
            Harmony harmony = new Harmony(AngryDuckMod.modGUID);
            harmony.Unpatch(Awake, postfix);
            harmony.Patch(Awake, postfix: new HarmonyMethod(postfix));
        }
    }
}
