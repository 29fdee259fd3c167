/*
 * Adds a public lobby browser to the game's main menu as a BepInEx plugin with Harmony patches. On
 * the first scene load it reads an embedded asset bundle for a canvas prefab and a font. The main
 * menu's Join Game button is redirected to the save page, which a postfix then rebuilds into the
 * server list once the shared IsServerListMenuOpened flag is raised. Pressing refresh queries
 * Steam for lobbies, briefly joins each one whose build matches the running game, and draws one
 * row per lobby that accepted, while refreshNumber cancels stale refreshes. A row's button joins
 * that lobby, and further prefixes take over the game's lobby lock and unlock.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.IO;
using TMPro;
using Steamworks;
using System;
using System.Collections.Generic;
using Steamworks.Data;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Linq;

namespace REPO_ServerList
{
	[BepInPlugin("com.github.rendario.REPO_ServerList", "REPO_ServerList", "1.0")]
	[HarmonyPatch]
	public class REPO_ServerList : BaseUnityPlugin
	{
        /// <summary>
        /// Static so that the static Harmony patches and button callbacks can reach the plugin, its
        /// logger and its loaded assets.
        /// </summary>
        public static REPO_ServerList PluginInstance;
        public static new ManualLogSource Log;
        public static Harmony HarmonyInstance;

        /// <summary>
        /// Stays null if the bundle holds no font named Teko.
        /// </summary>
        public static TMP_FontAsset newFontTextMeshPro;

        public static GameObject MainGameObject;

        /// <summary>
        /// Prefab taken from the bundle; each opening of the list instantiates a fresh copy of it.
        /// </summary>
        public static GameObject ServerListCanvasObject;
        /// <summary>
        /// Template row that is cloned for each lobby shown in the list.
        /// </summary>
        public static GameObject LobbyObj;
        public static bool OneTimeInit;

        /// <summary>
        /// Canvas copy currently shown inside the save page; RefreshLobbies clears and fills its
        /// content.
        /// </summary>
        public static GameObject TempServerScreenObject;

        public static Lobby[] currentLobbyList;
        /// <summary>
        /// Lobbies that accepted a test join during the latest refresh, in the order their joins
        /// finished.
        /// </summary>
        public static List<Lobby> currentLobbyListWithData;
        /// <summary>
        /// Incremented by each refresh; a refresh whose own number no longer matches stops at its
        /// next check.
        /// </summary>
        public static int refreshNumber;

        private void Awake()
		{
            PluginInstance = this; 
			Log = base.Logger;

            // PatchAll applies every Harmony patch attribute in this assembly, including the
            // prefixes and postfixes below.
            HarmonyInstance = new Harmony("REPO_ServerList");
            HarmonyInstance.PatchAll();

            SceneManager.sceneLoaded += SceneManager_sceneLoaded;
            
            Log.LogInfo("Loaded!");
		}

        /// <summary>
        /// Builds the hierarchy path by walking up the parents, e.g. Button under Image under
        /// Canvas gives "/Canvas/Image/Button".
        /// </summary>
        public static string GetGameObjectPath(GameObject obj)
        {
            string path = "/" + obj.name;
            while (obj.transform.parent != null)
            {
                obj = obj.transform.parent.gameObject;
                path = "/" + obj.name + path;
            }
            return path;
        }

        void SceneManager_sceneLoaded(UnityEngine.SceneManagement.Scene arg0, LoadSceneMode arg1)
        {
            // Runs only on the first scene load, because the bundle is read from memory once and
            // its assets are then kept in static fields.
            if (!OneTimeInit)
            {
                OneTimeInit = true;

				// The bundle bytes come from the embedded resource exposed by the Resources class.
				var serverListBundle = AssetBundle.LoadFromMemory(Properties.Resources.ServerList1);

                var fonts = serverListBundle.LoadAllAssets<Font>();

                foreach (var font in fonts)
                {
                    // The first font named Teko is turned into a TextMeshPro font asset and the
                    // search stops there.
                    if (font.name == "Teko")
                    {
                        newFontTextMeshPro = TMP_FontAsset.CreateFontAsset(font);
                        break;
                    }
                }

                var canvasGameObjects = serverListBundle.LoadAllAssets<GameObject>();

                foreach (var canvasGameObject in canvasGameObjects)
                {
                    // If several objects are named Canvas, the last one found is kept.
                    if (canvasGameObject.name == "Canvas")
                    {
                        ServerListCanvasObject = canvasGameObject;
                        Log.LogInfo("Canvas founded!");
                    }
                }

                // Passing false frees the bundle but keeps the assets already loaded from it, so
                // the stored prefab and font stay usable.
                serverListBundle.Unload(false);

                if (MainGameObject == null)
                {
                    MainGameObject = new GameObject("REPO_ServerList");

                    // Keeps this holder object alive across later scene loads.
                    DontDestroyOnLoad(MainGameObject);
					Log.LogInfo("Loaded!");
                }

                if (ServerListCanvasObject != null)
                {
                    // The template row's name literally contains {0}, so this path names it
                    // exactly and is not a format string.
                    LobbyObj = ServerListCanvasObject.transform.Find("Image/Scroll View/Viewport/Content/Lobby_{0}").gameObject;
                }

                // Gives JoinLobby a list to add to even before the first refresh creates a new
                // one.
                currentLobbyListWithData = new List<Lobby>();
            }
        }

        /// <summary>
        /// Test-joins a lobby and records it only on success; the lobby is left in both cases, so
        /// no membership remains afterwards.
        /// </summary>
        public static async Task JoinLobby(Lobby lobby)
        {
            // The list reference is taken before awaiting, so a join that finishes after a newer
            // refresh has replaced the list lands in the old list, not the new one.
            List<Lobby> lobbiesWithData = currentLobbyListWithData;
            RoomEnter joinResult = await lobby.Join();
            if (joinResult == RoomEnter.Success)
            {
                lobbiesWithData.Add(lobby);

                lobby.Leave();
            }
            else
            {
                // Failed to join for some reason.
                lobby.Leave();
            }
        }

        /// <summary>
        /// Called by the refresh button without waiting for it; concurrent calls are resolved by
        /// refreshNumber, e.g. refresh 1 is still awaiting Steam when refresh 2 starts, so refresh
        /// 1 sees 1 != 2 on resuming and returns without touching the UI.
        /// </summary>
        public static async void RefreshLobbies()
        {
            // A refresh that a newer one has started over stops at its next await.
            int thisRefresh = ++refreshNumber;
            currentLobbyList = null;

            Log.LogInfo("Requested server list");

            // Removes rows from earlier refreshes, which are named Lobby_0 to Lobby_49 by the
            // numbering below.
            for (int i = 0; i < 50; i++)
            {
                if (TempServerScreenObject != null) {
					Transform currLobby = TempServerScreenObject.transform.Find(string.Format("Image/Scroll View/Viewport/Content/Lobby_{0}", i));
					if (currLobby != null)
					{
						Destroy(currLobby.gameObject);
					}
				}
            }

			// Asks Steam for lobbies with no distance limit.
			LobbyQuery lobbyQuery = SteamMatchmaking.LobbyList.FilterDistanceWorldwide();
            currentLobbyList = await lobbyQuery.RequestAsync();
            if (thisRefresh != refreshNumber) { return; }

            if (currentLobbyList != null)
            {
                Log.LogInfo($"Lobbies getted: {currentLobbyList.Length}");

                // A new list is started before the join pass, so only lobbies that accept a join
                // during this refresh are shown.
                currentLobbyListWithData = new List<Lobby>();

                foreach (Lobby lobby in currentLobbyList)
                {
                    // Only lobbies that advertise the same BuildName as the running game's version
                    // title are test-joined.
                    if (lobby.GetData("BuildName").ToString() == BuildManager.instance.version.title) 
                    {
                        await JoinLobby(lobby);
                        if (thisRefresh != refreshNumber) { return; }
                    }
                }

				// Rows go under the Content object of the scroll view in the shown canvas copy.
				Transform contentLobbyList = TempServerScreenObject.transform.Find("Image/Scroll View/Viewport/Content");

                int lobbyNumber = 0;

                foreach (Lobby filledLobby in currentLobbyListWithData)
                {
                    if (TempServerScreenObject != null)
					{
						if (contentLobbyList != null)
						{
							GameObject newLobbyRow = Instantiate(LobbyObj, contentLobbyList);
							
							// Rows are numbered from 0 in display order, e.g. the third shown
							// lobby becomes Lobby_2, which is what the clearing loop looks for.
							newLobbyRow.name = string.Format("Lobby_{0}", lobbyNumber);

							newLobbyRow.transform.Find("LobbyName").GetComponent<TextMeshProUGUI>().text = "Lobby of " + filledLobby.Owner.Name;
							newLobbyRow.transform.Find("LobbyPlayerCount").GetComponent<TextMeshProUGUI>().text = $"{filledLobby.MemberCount}/{filledLobby.MaxMembers}";
							
							// The avatar fetch is awaited per row, so rows appear one at a time
							// and a newer refresh can cut this one short after any row.
							Steamworks.Data.Image? ownerImg = await filledLobby.Owner.GetMediumAvatarAsync();
							if (thisRefresh != refreshNumber) { return; }
		
							if (ownerImg != null)
							{
								// Steam returns raw RGBA bytes, so the texture is created with the
								// image's own width and height in RGBA32 format before the bytes
								// are loaded.
								Texture2D avatarTexture = new Texture2D((int)ownerImg.Value.Width, (int)ownerImg.Value.Height, TextureFormat.RGBA32, false, true);
								avatarTexture.LoadRawTextureData(ownerImg.Value.Data);
								avatarTexture.Apply();
								
								newLobbyRow.transform.Find("LobbyImg").GetComponent<UnityEngine.UI.Image>().sprite = ConvertToSprite(avatarTexture);

                                // The avatar image is turned by 180 degrees around the z axis
                                // after its sprite is set.
                                newLobbyRow.transform.Find("LobbyImg").GetComponent<RectTransform>().localRotation = Quaternion.Euler(0, 0, -180);
							}
							
							Button btn = newLobbyRow.transform.Find("Button").GetComponent<Button>();

                            // The listener captures this lobby's id as a string, which
                            // TryToJoinInLobby parses back.
                            Lobby local = filledLobby;

							btn.onClick.AddListener(delegate () {
								Join_Lobby_Btn(local.Id.ToString());
							});

							newLobbyRow.SetActive(true);
        
							lobbyNumber++;
						}
					}
				}
            }
            else
            {
                Log.LogInfo("Something not work");
            }
        }

        /// <summary>
        /// Async void adapter so a button listener, which cannot await, can start the join.
        /// </summary>
        public static async void Join_Lobby_Btn(string lobbyId)
        {
            await TryToJoinInLobby(lobbyId);
        }

        public static async Task TryToJoinInLobby(string lobbyId)
        {
            ulong lobbyIdUlong; 

            // An id that does not parse as an unsigned 64-bit number makes the method do nothing.
            if (ulong.TryParse(lobbyId, out lobbyIdUlong))
            {
				SteamId lobbyIdSteam = lobbyIdUlong;

                Debug.Log("[TryToJoinInLobby]SteamId lobby: " + lobbyIdSteam.ToString());

                // A lobby that refuses the join (full, closed or gone) leaves the menus as they are.
                if (!(await SteamMatchmaking.JoinLobbyAsync(lobbyIdSteam)).HasValue) { return; }

                // The menu is reset to the main page only after Steam has accepted the join.
                MenuManager.instance.PageCloseAll();
                MenuManager.instance.PageOpen(MenuPageIndex.Main);

                // Outside the main menu, every player plays the outro and the run manager is
                // flagged as joining a lobby before the level changes to the lobby.
                if (RunManager.instance.levelCurrent != RunManager.instance.levelMainMenu)
                {
                    foreach (PlayerAvatar player in GameDirector.instance.PlayerList)
                    {
                        player.OutroStartRPC();
                    }
                    // lobbyJoin is private, so it is set by reflection; if that field did not
                    // exist, GetField would return null and SetValue would throw.
                    typeof(RunManager).GetField("lobbyJoin",
                        BindingFlags.Instance | BindingFlags.NonPublic)
                        .SetValue(RunManager.instance, true);
                    RunManager.instance.ChangeLevel(true, false, RunManager.ChangeLevelType.Lobby);
                }
                // Sets SteamManager's private joinLobby flag, also by reflection, whichever level
                // is current.
                typeof(SteamManager).GetField("joinLobby",
                    BindingFlags.Instance | BindingFlags.NonPublic)
                    .SetValue(SteamManager.instance, true);
            }
        }

		public static Sprite ConvertToSprite(Texture2D texture)
		{
			// The rectangle covers the whole texture, and a zero pivot places the sprite's origin
			// at its bottom-left corner.
			return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
		}

        
        [HarmonyPrefix]
        [HarmonyPatch(typeof(MenuPageMain), "ButtonEventJoinGame")]
        public static bool OV_MenuPageMain_ButtonEventJoinGame(MenuPageMain __instance)
        {
            // Returning false skips the game's own Join Game handler; it runs only when no
            // instance is passed.
            if (__instance != null) 
            { 
                SemiFunc.MainMenuSetSingleplayer();
                MenuManager.instance.PageCloseAll();

                // Must be raised before PageOpen, because the PageOpen postfix checks this flag
                // while the save page opens.
                IsServerListMenuOpened = true;

                MenuManager.instance.PageOpen(MenuPageIndex.SaveMenu);
                return false;
            }

            return true;
        }
        
        [HarmonyPostfix]
        [HarmonyPatch(typeof(MenuManager), "PageOpen")]
        public static void OV_MenuManager_PageOpen(MenuManager __instance, MenuPage __result)
        {
            // __result is the page that PageOpen returned.
            if (__instance != null && __result != null)
            {
                if (IsServerListMenuOpened)
                {
                    // The flag is consumed here, so only the page opened right after Join Game is
                    // turned into the server list.
                    IsServerListMenuOpened = false;

                    Log.LogInfo("Opened server list menu!");

                    GameObject gameobject = __result.gameObject;

					if (gameobject == null) { return; }

                    // The game wrote all its UI interaction from scratch, so the vanilla event system
                    // does not reach the server list. The changes below let it.

                    GameObject FadeGameobject = GameObject.Find("UI/HUD/HUD Canvas/Fade");

                    UnityEngine.UI.Image FadeImage = FadeGameobject.GetComponent<UnityEngine.UI.Image>();

                    // The fade and video images stop catching clicks so the list underneath can
                    // receive them.
                    FadeImage.raycastTarget = false;

                    GameObject RenderTextureVideoGameobject = GameObject.Find("UI/HUD/HUD Canvas/Render Texture Video");

                    RawImage RenderTextureVideoImage = RenderTextureVideoGameobject.GetComponent<RawImage>();

                    RenderTextureVideoImage.raycastTarget = false;

                    GameObject MainCanvasGameobject = GameObject.Find("UI/UI/Canvas");

                    GraphicRaycaster MainCanvasGraphicRaycaster = MainCanvasGameobject.GetComponent<GraphicRaycaster>();

                    // Removing the main canvas raycaster keeps that canvas from handling pointer
                    // events over the list.
                    Destroy(MainCanvasGraphicRaycaster);

                    GameObject CameraOverlay = GameObject.Find("UI/HUD/Camera Overlay");

                    Camera CameraOverlayComponent = CameraOverlay.GetComponent<Camera>();

                    GameObject CopyCameraOverlay = GameObject.Find("UI/HUD/clearCameraRay");

                    // The copied camera is created only once; later openings find it by its name
                    // under the HUD.
                    if (CopyCameraOverlay == null)
					{
						// The original overlay camera is inactive while it is copied and both are
						// activated afterwards.
						CameraOverlay.SetActive(false);

						CopyCameraOverlay = Instantiate(CameraOverlay, GameObject.Find("UI/HUD/").transform);

						// The copy keeps the Camera but loses the game's CameraOverlay script.
						Destroy(CopyCameraOverlay.GetComponent<CameraOverlay>());

						CopyCameraOverlay.name = "clearCameraRay";

						CopyCameraOverlay.transform.position = CameraOverlay.transform.position;

						CameraOverlay.SetActive(true);
						CopyCameraOverlay.SetActive(true);
					}

					Camera ComponentCopyCameraOverlay = CopyCameraOverlay.GetComponent<Camera>();

					// A null target texture makes the copied camera render to the screen rather
					// than to a texture.
					ComponentCopyCameraOverlay.targetTexture = null;

					GameObject UIHUDCanvas = GameObject.Find("UI/HUD/HUD Canvas");

					Canvas UIHUDCanvasComponent = UIHUDCanvas.GetComponent<Canvas>();

					// The HUD canvas now uses the copied camera for its events and rendering.
					UIHUDCanvasComponent.worldCamera = ComponentCopyCameraOverlay;


					// The save page's own parts are hidden and its header reads SERVER LIST, so
					// only the added canvas remains as content.
					gameobject.transform.Find("Mode Header").gameObject.SetActive(false);
                    gameobject.transform.Find("Save File Info").gameObject.SetActive(false);

                    gameobject.transform.Find("Header").Find("Text (TMP)").GetComponent<TextMeshProUGUI>().text = "SERVER LIST";

                    gameobject.transform.Find("Menu Scroll Box").gameObject.SetActive(false);

                    // Each opening makes a new canvas copy and points TempServerScreenObject at
                    // it, which is what RefreshLobbies reads.
                    TempServerScreenObject = Instantiate(ServerListCanvasObject);

					TempServerScreenObject.transform.SetParent(gameobject.transform);

                    // Scaled to 0.4 and placed at a fixed world position inside the save page.
                    TempServerScreenObject.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
					TempServerScreenObject.transform.position = new Vector3(350, 170, 0);
		
					Button refreshLobbiesButton = TempServerScreenObject.transform.Find("Image/RefreshLobbiesButton").GetComponent<Button>();

					refreshLobbiesButton.onClick.AddListener(RefreshLobbies);

					Button ConnectToFriendButton = TempServerScreenObject.transform.Find("Image/ConnectToFriendButton").GetComponent<Button>();

					ConnectToFriendButton.onClick.AddListener(ConnectToFriend);
                }
            }
        }

        /// <summary>
        /// Starts HostLobby_Async and returns false so that a Harmony prefix would skip the
        /// original method.
        /// </summary>
        public static bool OV_SteamManager_HostLobby(SteamManager __instance)
        {
            HostLobby_Async();
            return false;
        }

        public static async void HostLobby_Async()
        {
            Debug.Log("Steam: Hosting public lobby...");
			// Creates a lobby with room for up to 250 members.
			var lobby = await SteamMatchmaking.CreateLobbyAsync(250);

			if (!lobby.HasValue)
			{
				Debug.LogError("Lobby created but not correctly instantiated.");
				return;
			}

			lobby.Value.SetPublic(); // Makes the lobby appear in public search.
			lobby.Value.SetJoinable(false); // We're not ready, lets make them wait.
		}
        
        [HarmonyPrefix]
        [HarmonyPatch(typeof(SteamManager), "UnlockLobby")]
        public static bool OV_SteamManager_UnlockLobby(SteamManager __instance)
        {
            Lobby currentLobby = (Lobby)typeof(SteamManager).GetField("currentLobby",
                BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(SteamManager.instance);

            currentLobby.SetPublic();

            currentLobby.SetJoinable(true);
            return false;
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(SteamManager), "LockLobby")]
        public static bool OV_SteamManager_LockLobby(SteamManager __instance)
        {
            Lobby currentLobby = (Lobby)typeof(SteamManager).GetField("currentLobby",
                BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(SteamManager.instance);

            currentLobby.SetPublic();

            currentLobby.SetJoinable(false);
            return false;
        }
        
        /// <summary>
        /// Returns to the main menu and opens the Steam overlay, where a friend's lobby can be
        /// chosen.
        /// </summary>
        public static void ConnectToFriend()
        {
            MenuManager.instance.PageCloseAll();
            MenuManager.instance.PageOpen(MenuPageIndex.Main);
            SteamManager.instance.OpenSteamOverlayToLobby();
        }

        /// <summary>
        /// Raised by the Join Game prefix, consumed by the PageOpen postfix and cleared by
        /// OnGoBack.
        /// </summary>
        public static bool IsServerListMenuOpened = false;

        /// <summary>
        /// Builds the same server list view as the PageOpen postfix without changing cameras or
        /// raycasters and without wiring the buttons, and leaves the flag set.
        /// </summary>
        public static void OV_MenuPageSaves_Start(MenuPageSaves __instance)
        {
            if (__instance != null) 
            { 
                if (IsServerListMenuOpened) 
                { 

                    Log.LogInfo("Opened server list menu!");

                    GameObject gameobject = __instance.gameObject;

                    if (gameobject == null) { return; }

					gameobject.transform.Find("Mode Header").gameObject.SetActive(false);
					gameobject.transform.Find("Save File Info").gameObject.SetActive(false);

					gameobject.transform.Find("Header").Find("Text (TMP)").GetComponent<TextMeshProUGUI>().text = "SERVER LIST";

					gameobject.transform.Find("Menu Scroll Box").gameObject.SetActive(false);

                    // Turns off the object holding the active EventSystem.
                    UnityEngine.EventSystems.EventSystem.current.gameObject.SetActive(false);

					GameObject ServerListCanvas = Instantiate(ServerListCanvasObject);
					ServerListCanvas.transform.SetParent(gameobject.transform);

                    ServerListCanvas.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
					ServerListCanvas.transform.position = new Vector3(350, 170, 0);
                }
            }
        }

        /// <summary>
        /// Clears the flag when the user leaves the save page while it is still raised, so a later
        /// save page opens normally.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(MenuPageSaves), "OnGoBack")]
        public static void OnGoBack()
        {
            if (IsServerListMenuOpened)
            {
                Log.LogInfo("Closed server list menu!");
                IsServerListMenuOpened = false;
            }
        }

	}
}
