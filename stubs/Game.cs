// Stand-in for the game that the plugins patch: its sounds, enemies, player, menu and managers,
// holding only the members the plugins and their host call. Each manager sets its static instance
// in its Awake.
using System.Collections.Generic;
using Steamworks;
using Steamworks.Data;
using TMPro;
using UnityEngine;

public class Sound
{
    public AudioClip[] Sounds;
    public float Volume = 1f;

    /// <summary>
    /// A sound of one clip of the game's own.
    /// </summary>
    internal static Sound Own(string clip)
    {
        return new Sound { Sounds = new AudioClip[] { new AudioClip { name = clip } } };
    }
}

public class EnemyDuckAnim : MonoBehaviour
{
    public Sound quackSound;
    public Sound attackLoopSound;
    public Sound stunSound;
    public Sound stunStopSound;
    public Sound transformSound;
    public Sound deathSound;
    public Sound noticeSound;

    private void Awake()
    {
        quackSound = Sound.Own("duck quack");
        attackLoopSound = Sound.Own("duck attack loop");
        stunSound = Sound.Own("duck stun");
        stunStopSound = Sound.Own("duck stun stop");
        transformSound = Sound.Own("duck transform");
        deathSound = Sound.Own("duck death");
        noticeSound = Sound.Own("duck notice");
    }
}

public class EnemyGnome : MonoBehaviour
{
    public Sound soundDeath;

    private void Awake()
    {
        soundDeath = Sound.Own("gnome death");
    }
}

public class PlayerController : MonoBehaviour
{
    private float EnergySprintDrain = 1f;
    public float EnergyCurrent = 40f;

    /// <summary>
    /// The player is taken to be sprinting, so each frame spends energy at the drain in force.
    /// </summary>
    public void Update()
    {
        EnergyCurrent -= EnergySprintDrain;
    }
}

public enum MenuPageIndex
{
    Main,
    SaveMenu
}

public class MenuPage : MonoBehaviour
{
}

public class MenuPageMain : MonoBehaviour
{
    public void ButtonEventJoinGame()
    {
        Debug.Log("MenuPageMain: the game's own Join Game");
    }
}

public class MenuPageSaves : MonoBehaviour
{
    private void Start()
    {
    }

    public void OnGoBack()
    {
        MenuManager.instance.PageCloseAll();
        MenuManager.instance.Open(MenuPageIndex.Main);
    }
}

public class MenuManager : MonoBehaviour
{
    public static MenuManager instance;
    private readonly List<GameObject> openPages = new List<GameObject>();

    private void Awake()
    {
        instance = this;
    }

    public MenuPage PageOpen(MenuPageIndex index)
    {
        return Open(index);
    }

    /// <summary>
    /// The page is made as a child of the manager's object, named after its index. Going back from
    /// a page opens the main page this way, not through PageOpen.
    /// </summary>
    internal MenuPage Open(MenuPageIndex index)
    {
        GameObject page = new GameObject(index.ToString());
        page.transform.SetParent(transform);
        openPages.Add(page);
        if (index == MenuPageIndex.Main)
        {
            page.AddComponent<MenuPageMain>();
        }
        else
        {
            foreach (string child in new string[] { "Header", "Mode Header", "Save File Info", "Menu Scroll Box" })
            {
                new GameObject(child).transform.SetParent(page.transform);
            }
            GameObject header = new GameObject("Text (TMP)");
            header.transform.SetParent(page.transform.Find("Header"));
            header.AddComponent<TextMeshProUGUI>().text = "SAVES";
            page.AddComponent<MenuPageSaves>();
        }
        return page.AddComponent<MenuPage>();
    }

    public void PageCloseAll()
    {
        foreach (GameObject page in openPages)
        {
            Destroy(page);
        }
        openPages.Clear();
    }
}

public static class SemiFunc
{
    public static void MainMenuSetSingleplayer()
    {
        Debug.Log("SemiFunc: main menu set to singleplayer");
    }
}

public class Level : Object
{
}

public class RunManager : MonoBehaviour
{
    public enum ChangeLevelType
    {
        Lobby
    }

    public static RunManager instance;
    public Level levelMainMenu = new Level { name = "Main Menu" };
    public Level levelCurrent;
    private bool lobbyJoin;

    private void Awake()
    {
        instance = this;
        levelCurrent = levelMainMenu;
    }

    public void ChangeLevel(bool completedLevel, bool levelFailed, ChangeLevelType changeLevelType)
    {
        Debug.Log($"RunManager: change level to {changeLevelType} (lobby join: {lobbyJoin})");
    }
}

public class GameDirector : MonoBehaviour
{
    public static GameDirector instance;
    public List<PlayerAvatar> PlayerList = new List<PlayerAvatar>();

    private void Awake()
    {
        instance = this;
    }
}

public class PlayerAvatar : MonoBehaviour
{
    public void OutroStartRPC()
    {
        Debug.Log("PlayerAvatar: outro of " + gameObject.name);
    }
}

public class SteamManager : MonoBehaviour
{
    public static SteamManager instance;
    private Lobby currentLobby;
    private bool joinLobby;

    private void Awake()
    {
        instance = this;
    }

    public async void HostLobby()
    {
        Lobby? lobby = await SteamMatchmaking.CreateLobbyAsync(6);
        currentLobby = lobby.Value;
        currentLobby.SetData("BuildName", BuildManager.instance.version.title);
    }

    public void LockLobby()
    {
        currentLobby.SetJoinable(false);
    }

    public void UnlockLobby()
    {
        currentLobby.SetJoinable(true);
    }

    public void OpenSteamOverlayToLobby()
    {
        Debug.Log($"SteamManager: Steam overlay opened to the lobby (join lobby: {joinLobby})");
    }
}

public class Version
{
    public string title;
}

public class BuildManager : MonoBehaviour
{
    public static BuildManager instance;
    public Version version = new Version { title = "v0.1.0" };

    private void Awake()
    {
        instance = this;
    }
}

public class CameraOverlay : MonoBehaviour
{
}
