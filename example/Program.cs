// The host's part: lays out the game's main menu, loads the four plugins as the mod loader does,
// then plays what each plugin changes and prints it.
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Steamworks;
using Steamworks.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// The mod loader's object, which every plugin is added to.
    /// </summary>
    public static GameObject Loader;

    public static void Start()
    {
        GameObject ui = Add(null, "UI");
        GameObject hud = Add(ui, "HUD");
        GameObject hudCanvas = Add(hud, "HUD Canvas", typeof(Canvas));
        Add(hudCanvas, "Fade", typeof(UnityEngine.UI.Image));
        Add(hudCanvas, "Render Texture Video", typeof(RawImage));
        Add(hud, "Camera Overlay", typeof(Camera), typeof(CameraOverlay)).GetComponent<Camera>().targetTexture = new RenderTexture();
        Add(Add(ui, "UI"), "Canvas", typeof(GraphicRaycaster));
        Add(null, "EventSystem", typeof(EventSystem));
        Add(null, "Managers", typeof(MenuManager), typeof(RunManager), typeof(GameDirector), typeof(SteamManager), typeof(BuildManager));
        foreach (string player in new string[] { "Player", "Teammate" })
        {
            GameDirector.instance.PlayerList.Add(Add(null, player, typeof(PlayerAvatar)).GetComponent<PlayerAvatar>());
        }

        Loader = new GameObject("Plugin Loader");
        foreach (Type plugin in new Type[] { typeof(AngryDuckMod), typeof(Ralnerel.MoreStamina), typeof(GnomeLegoBreakMod.GnomeLegoBreakMod), typeof(REPO_ServerList.REPO_ServerList) })
        {
            Loader.AddComponent(plugin);
        }
        SceneManager.LoadScene("Main Menu");
        MenuManager.instance.PageOpen(MenuPageIndex.Main);
    }

    public static void Main()
    {
        Start();

        Console.WriteLine("== Three ducks wake");
        for (int i = 1; i <= 3; i++)
        {
            EnemyDuckAnim duck = new GameObject("Duck").AddComponent<EnemyDuckAnim>();
            Sound[] sounds = { duck.quackSound, duck.attackLoopSound, duck.stunSound, duck.stunStopSound, duck.transformSound, duck.deathSound, duck.noticeSound };
            Console.WriteLine($"duck {i}: {string.Join(", ", sounds.Select(sound => sound.Sounds[0].name))}");
        }

        Console.WriteLine("== The player sprints");
        PlayerController controller = new GameObject("Player").AddComponent<PlayerController>();
        for (int i = 1; i <= 3; i++)
        {
            controller.Update();
            Console.WriteLine($"update {i}: sprint drain {Traverse.Create(controller).Field("EnergySprintDrain").GetValue()}, energy left {controller.EnergyCurrent}");
        }

        Console.WriteLine("== Two gnomes wake");
        for (int i = 1; i <= 2; i++)
        {
            Sound death = new GameObject("Gnome").AddComponent<EnemyGnome>().soundDeath;
            Console.WriteLine($"gnome {i}: death sounds {string.Join(", ", death.Sounds.Select(clip => clip.name))} at volume {death.Volume}");
        }

        Console.WriteLine("== Other players host lobbies; Join Game, then Refresh");
        string build = BuildManager.instance.version.title;
        Lobby alice = Host("Alice", 4, build, new Steamworks.Data.Image { Width = 2, Height = 2, Data = new byte[16] });
        Host("Bob", 1, build, null);
        Host("Carol", 4, "another build", null);
        Host("Dave", 4, build, null);
        JoinGame();
        Click("Image/RefreshLobbiesButton");
        foreach (Transform row in Rows())
        {
            Console.WriteLine($"{row.gameObject.name}: {Text(row, "LobbyName")}, {Text(row, "LobbyPlayerCount")}, avatar: {row.Find("LobbyImg").GetComponent<UnityEngine.UI.Image>().sprite != null}");
        }

        Console.WriteLine("== Join on the first row");
        Rows()[0].Find("Button").GetComponent<Button>().onClick.Invoke();
        Console.WriteLine($"Alice's lobby has {alice.MemberCount}/{alice.MaxMembers}; main page open: {MenuManager.instance.transform.Find("Main") != null}");

        Console.WriteLine("== Join Game, then Connect to friend");
        JoinGame();
        Click("Image/ConnectToFriendButton");

        Console.WriteLine("== This player hosts a lobby, unlocks and locks it");
        SteamManager.instance.HostLobby();
        Lobby own = Traverse.Create(SteamManager.instance).Field<Lobby>("currentLobby").Value;
        SteamManager.instance.UnlockLobby();
        Console.WriteLine($"unlocked: {Listed(own)}");
        SteamManager.instance.LockLobby();
        Console.WriteLine($"locked: {Listed(own)}");
    }

    /// <summary>
    /// Another player hosts a public, joinable lobby of the given build.
    /// </summary>
    public static Lobby Host(string owner, int maxMembers, string build, Steamworks.Data.Image? avatar)
    {
        Lobby lobby = new Lobby(new Friend(owner, avatar), maxMembers);
        lobby.SetData("BuildName", build);
        lobby.SetPublic();
        lobby.SetJoinable(true);
        return lobby;
    }

    /// <summary>
    /// Join Game pressed on a freshly opened main page.
    /// </summary>
    public static void JoinGame()
    {
        MenuManager.instance.PageCloseAll();
        MenuManager.instance.PageOpen(MenuPageIndex.Main).GetComponent<MenuPageMain>().ButtonEventJoinGame();
    }

    /// <summary>
    /// A click on a button of the newest server list.
    /// </summary>
    public static void Click(string path)
    {
        REPO_ServerList.REPO_ServerList.TempServerScreenObject.transform.Find(path).GetComponent<Button>().onClick.Invoke();
    }

    public static List<Transform> Rows()
    {
        List<Transform> rows = new List<Transform>();
        Transform content = REPO_ServerList.REPO_ServerList.TempServerScreenObject.transform.Find("Image/Scroll View/Viewport/Content");
        for (Transform row; (row = content.Find($"Lobby_{rows.Count}")) != null;)
        {
            rows.Add(row);
        }
        return rows;
    }

    public static string Text(Transform row, string name)
    {
        return row.Find(name).GetComponent<TextMeshProUGUI>().text;
    }

    /// <summary>
    /// Whether the lobby shows in the public search, and whether it lets a player in.
    /// </summary>
    public static string Listed(Lobby lobby)
    {
        bool listed = SteamMatchmaking.LobbyList.RequestAsync().Result.Contains(lobby);
        RoomEnter entered = lobby.Join().Result;
        lobby.Leave();
        return $"public {listed}, join {entered}";
    }

    private static GameObject Add(GameObject parent, string name, params Type[] components)
    {
        GameObject obj = new GameObject(name);
        obj.transform.SetParent(parent?.transform);
        foreach (Type type in components)
        {
            obj.AddComponent(type);
        }
        return obj;
    }
}
