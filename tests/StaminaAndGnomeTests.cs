/*
 * Checks that the MoreStamina patch sets the sprint drain to 2.5 after each
 * PlayerController.Update. Also checks that the LegoGnomes plugin loads three break clips and
 * gives each new gnome's death sound those clips at volume 2.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;
using Gnome = GnomeLegoBreakMod.GnomeLegoBreakMod;

[Collection("Host")]
public class StaminaAndGnomeTests
{
    [Fact]
    public void AfterEachUpdateTheSprintDrainIs2Point5()
    {
        PlayerController player = new GameObject("Player").AddComponent<PlayerController>();
        Traverse<float> drain = Traverse.Create(player).Field<float>("EnergySprintDrain");
        float energy = player.EnergyCurrent;
        float own = drain.Value;
        // The first Update drains the game's own value before the drain becomes 2.5, so energy E
        // goes to E - own, then to E - own - 2.5.
        player.Update();
        Assert.Equal(2.5f, drain.Value);
        Assert.Equal(energy - own, player.EnergyCurrent);
        player.Update();
        Assert.Equal(energy - own - 2.5f, player.EnergyCurrent);
    }

    [Fact]
    public void TheGnomePluginKeepsEveryClipOfItsBundle()
    {
        Assert.Same(Program.Loader.GetComponent<Gnome>(), Gnome.instance);
        Assert.Equal(new[] { "lego-break-1", "lego-break-2", "lego-break-3" }, Gnome.newBreakSound.Select(clip => clip.name));
        Assert.Contains("Asset bundle loaded!", HostFixture.StartLog);
    }

    [Fact]
    public void EachWokenGnomeGetsTheClipsInAnArrayOfItsOwnAtVolume2()
    {
        EnemyGnome first = new GameObject("Gnome").AddComponent<EnemyGnome>();
        EnemyGnome second = new GameObject("Gnome").AddComponent<EnemyGnome>();
        foreach (EnemyGnome gnome in new[] { first, second })
        {
            Assert.Equal(Gnome.newBreakSound, gnome.soundDeath.Sounds);
            Assert.Equal(2f, gnome.soundDeath.Volume);
        }
        // The contents are equal but the arrays differ, so changing one gnome's clips leaves the
        // other's alone.
        Assert.NotSame(first.soundDeath.Sounds, second.soundDeath.Sounds);
    }
}
