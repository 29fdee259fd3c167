// The host, started once for all tests through the example's start: the plugins and their patches
// are process-wide, so every test runs in this one collection.
using System;
using System.IO;
using HarmonyLib;
using Xunit;

public class HostFixture
{
    public static string StartLog;

    public HostFixture()
    {
        StartLog = Capture(Program.Start);
    }

    /// <summary>
    /// What the action prints to the console.
    /// </summary>
    public static string Capture(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }
}

[CollectionDefinition("Host")]
public class HostCollection : ICollectionFixture<HostFixture>
{
}

[Collection("Host")]
public class HostTests
{
    [Fact]
    public void EachPluginPatchesTheGameMethodsItsAttributesName()
    {
        (Type, string, string)[] patches =
        {
            (typeof(EnemyDuckAnim), "Awake", AngryDuckMod.modGUID),
            (typeof(PlayerController), "Update", Ralnerel.MoreStamina.pluginGuid),
            (typeof(EnemyGnome), "Awake", "NorvoRix.LegoGnomes"),
            (typeof(MenuPageMain), "ButtonEventJoinGame", "REPO_ServerList"),
            (typeof(MenuManager), "PageOpen", "REPO_ServerList"),
            (typeof(SteamManager), "LockLobby", "REPO_ServerList"),
            (typeof(SteamManager), "UnlockLobby", "REPO_ServerList"),
            (typeof(MenuPageSaves), "OnGoBack", "REPO_ServerList")
        };
        foreach ((Type type, string method, string owner) in patches)
        {
            Assert.Contains(owner, Harmony.GetPatchInfo(AccessTools.Method(type, method)).Owners);
        }
    }
}
