/*
 * Checks the REPO_ServerList plugin through the host's menu: loading its embedded bundle, Join
 * Game turning the save page into a server list, the refresh that lists lobbies, the row and
 * friend buttons, and the lobby lock patches. The plugin, the menu and the hosted lobbies persist
 * across tests. Each test therefore finds its rows in the newest list by a unique owner name, and
 * puts back any run or Steam state it changes.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Steamworks.Data;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using ServerList = REPO_ServerList.REPO_ServerList;

[Collection("Host")]
public class ServerListTests
{
    /// <summary>
    /// Lobbies are listed only when their build matches this title.
    /// </summary>
    private static string Build => BuildManager.instance.version.title;

    private static Transform Menu => MenuManager.instance.transform;

    [Fact]
    public void OnlyTheFirstSceneLoadReadsTheEmbeddedBundle()
    {
        Assert.Equal("Teko", ServerList.newFontTextMeshPro.name);
        Assert.Equal("Canvas", ServerList.ServerListCanvasObject.name);
        Assert.Equal("Lobby_{0}", ServerList.LobbyObj.name);
        Assert.NotNull(GameObject.Find("REPO_ServerList"));
        GameObject canvas = ServerList.ServerListCanvasObject;
        // Loading the menu scene again must not reload the bundle: no "Canvas founded!" message
        // appears and the canvas stays the same object.
        Assert.DoesNotContain("Canvas founded!", HostFixture.Capture(() => SceneManager.LoadScene("Main Menu")));
        Assert.Same(canvas, ServerList.ServerListCanvasObject);
    }

    [Fact]
    public void JoinGameTurnsTheSavePageIntoTheServerList()
    {
        string log = HostFixture.Capture(Program.JoinGame);
        // The game's own Join Game output is absent. Instead the main page closes and the save
        // page opens in its place, retitled and with its save parts hidden.
        Assert.DoesNotContain("the game's own Join Game", log);
        Assert.Contains("main menu set to singleplayer", log);
        Assert.Null(Menu.Find("Main"));
        Transform page = Menu.Find("SaveMenu");
        Assert.Equal("SERVER LIST", page.Find("Header/Text (TMP)").GetComponent<TextMeshProUGUI>().text);
        Assert.All(new[] { "Mode Header", "Save File Info", "Menu Scroll Box" }, name => Assert.False(page.Find(name).gameObject.activeSelf));
        // The fade and video images stop catching rays and the UI canvas loses its raycaster. A
        // copy of the overlay camera, without the overlay component or a target texture, becomes
        // the HUD canvas camera.
        Assert.False(GameObject.Find("UI/HUD/HUD Canvas/Fade").GetComponent<UnityEngine.UI.Image>().raycastTarget);
        Assert.False(GameObject.Find("UI/HUD/HUD Canvas/Render Texture Video").GetComponent<RawImage>().raycastTarget);
        Assert.Null(GameObject.Find("UI/UI/Canvas").GetComponent<GraphicRaycaster>());
        GameObject copy = GameObject.Find("UI/HUD/clearCameraRay");
        Assert.Null(copy.GetComponent<CameraOverlay>());
        Assert.Null(copy.GetComponent<Camera>().targetTexture);
        Assert.NotNull(GameObject.Find("UI/HUD/Camera Overlay").GetComponent<CameraOverlay>());
        Assert.Same(copy.GetComponent<Camera>(), GameObject.Find("UI/HUD/HUD Canvas").GetComponent<Canvas>().worldCamera);
        Assert.Same(page, ServerList.TempServerScreenObject.transform.parent);
    }

    [Fact]
    public void TheCameraCopyIsMadeOnceAndOnlyThePendingPageIsTurned()
    {
        Program.JoinGame();
        Camera copy = GameObject.Find("UI/HUD/clearCameraRay").GetComponent<Camera>();
        // The second Join Game reuses the camera copy rather than making another.
        Program.JoinGame();
        Assert.Same(copy, GameObject.Find("UI/HUD/HUD Canvas").GetComponent<Canvas>().worldCamera);
        // The save page opened directly, not through Join Game, keeps its own "SAVES" title.
        MenuPage next = MenuManager.instance.PageOpen(MenuPageIndex.SaveMenu);
        Assert.Equal("SAVES", next.transform.Find("Header/Text (TMP)").GetComponent<TextMeshProUGUI>().text);
        ServerList.IsServerListMenuOpened = true;
        next.GetComponent<MenuPageSaves>().OnGoBack();
        Assert.False(ServerList.IsServerListMenuOpened);
    }

    [Fact]
    public void RefreshListsTheLobbiesOfThisBuildThatLetAPlayerIn()
    {
        // A 2 by 2 image needs 2 × 2 × 4 = 16 bytes, four per pixel.
        Program.Host("Frank", 4, Build, new Steamworks.Data.Image { Width = 2, Height = 2, Data = new byte[16] });
        Refresh();
        Transform row = Row("Frank");
        // The host counts as the one member of the four allowed.
        Assert.Equal("1/4", Program.Text(row, "LobbyPlayerCount"));
        Assert.Equal(2, row.Find("LobbyImg").GetComponent<UnityEngine.UI.Image>().sprite.texture.height);
        Assert.Equal(Quaternion.Euler(0, 0, -180), row.Find("LobbyImg").GetComponent<RectTransform>().localRotation);
        Assert.True(row.gameObject.activeSelf);
    }

    [Fact]
    public void FullAndOtherBuildLobbiesAreLeftOutAndASecondRefreshReplacesTheRows()
    {
        // Grace's lobby allows one player, the host, so it is full; Heidi's has another build;
        // Ivan's has no image.
        Program.Host("Grace", 1, Build, null);
        Program.Host("Heidi", 4, "another build", null);
        Program.Host("Ivan", 4, Build, null);
        Refresh();
        List<Transform> first = Program.Rows();
        Program.Click("Image/RefreshLobbiesButton");
        Assert.Null(Row("Grace"));
        Assert.Null(Row("Heidi"));
        // A lobby without an image gets a row whose image has no sprite.
        Assert.Null(Row("Ivan").Find("LobbyImg").GetComponent<UnityEngine.UI.Image>().sprite);
        // The second refresh detaches every row of the first list.
        Assert.All(first, row => Assert.Null(row.parent));
    }

    [Fact]
    public void JoinOnARowJoinsThatLobbyAndOpensTheMainPageOnlyWhenItLetsThePlayerIn()
    {
        Lobby lobby = Program.Host("Judy", 4, Build, null);
        Refresh();
        Transform row = Row("Judy");
        // joinLobby starts false so the later check shows that only a join that succeeds sets it.
        Traverse.Create(SteamManager.instance).Field("joinLobby").SetValue(false);
        lobby.SetJoinable(false);
        // A lobby that is not joinable leaves the save page open.
        row.Find("Button").GetComponent<Button>().onClick.Invoke();
        Assert.NotNull(Menu.Find("SaveMenu"));
        Assert.False(Traverse.Create(SteamManager.instance).Field<bool>("joinLobby").Value);
        lobby.SetJoinable(true);
        string log = HostFixture.Capture(row.Find("Button").GetComponent<Button>().onClick.Invoke);
        // Now the player joins, which makes two members, and the main page replaces the save page.
        // No level change is logged because the run is at the main menu.
        Assert.Equal(2, lobby.MemberCount);
        Assert.NotNull(Menu.Find("Main"));
        Assert.Null(Menu.Find("SaveMenu"));
        Assert.True(Traverse.Create(SteamManager.instance).Field<bool>("joinLobby").Value);
        Assert.DoesNotContain("change level", log);
    }

    [Fact]
    public void AJoinFromALevelStartsEveryOutroAndAnIdThatIsNoNumberDoesNothing()
    {
        Lobby lobby = Program.Host("Mallory", 4, Build, null);
        // Any level other than the main menu makes the join run the outros and change level.
        RunManager.instance.levelCurrent = new Level();
        string log;
        try
        {
            log = HostFixture.Capture(() => ServerList.Join_Lobby_Btn(lobby.Id.ToString()));
        }
        finally
        {
            // Puts back the main menu level and clears lobbyJoin so later joins start from the
            // menu.
            RunManager.instance.levelCurrent = RunManager.instance.levelMainMenu;
            Traverse.Create(RunManager.instance).Field("lobbyJoin").SetValue(false);
        }
        Assert.Contains("outro of Player", log);
        Assert.Contains("outro of Teammate", log);
        Assert.Contains("change level to Lobby (lobby join: True)", log);
        // An id that is not a number prints nothing.
        Assert.Empty(HostFixture.Capture(() => ServerList.Join_Lobby_Btn("lobby")));
    }

    [Fact]
    public void ConnectToFriendOpensTheMainPageAndTheOverlay()
    {
        Program.JoinGame();
        Assert.Contains("Steam overlay opened", HostFixture.Capture(() => Program.Click("Image/ConnectToFriendButton")));
        Assert.NotNull(Menu.Find("Main"));
        Assert.Null(Menu.Find("SaveMenu"));
    }

    [Fact]
    public void LockAndUnlockKeepTheHostedLobbyPublic()
    {
        SteamManager.instance.HostLobby();
        Lobby own = Traverse.Create(SteamManager.instance).Field<Lobby>("currentLobby").Value;
        // Unlock and lock change only whether joining is allowed; the hosted lobby stays public in
        // both cases.
        SteamManager.instance.UnlockLobby();
        Assert.Equal("public True, join Success", Program.Listed(own));
        SteamManager.instance.LockLobby();
        Assert.Equal("public True, join NotAllowed", Program.Listed(own));
    }

    /// <summary>
    /// Join Game, then Refresh on the new list.
    /// </summary>
    private static void Refresh()
    {
        Program.JoinGame();
        Program.Click("Image/RefreshLobbiesButton");
    }

    /// <summary>
    /// The row of the newest list that shows the owner's lobby, if any.
    /// </summary>
    private static Transform Row(string owner)
    {
        return Program.Rows().SingleOrDefault(row => Program.Text(row, "LobbyName") == "Lobby of " + owner);
    }
}
