// The host's part: builds the objects of scene 0 (splash) and scene 1 (the game) as the engine
// would from the scene files: game objects, components, the serialized fields and the inspector
// values. No game logic lives here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using PathologicalGames;
using SolbeLix;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SolbeLix.Example
{
	/// <summary>
	/// Builds, in code, the objects of scene 0 and scene 1, and wires the serialized fields of
	/// MenuLogic, GameLogic, TxtGameOver and the score popups by reflection through Set. Register
	/// must run first: the scene 1 builder keeps the Settings object and reads its ServerUrl only
	/// when BuildGame runs. BuildGame shares two static values with the helpers. menuLogicObject is
	/// the SendMessage target that Bind gives every click, so it is set before the first Button
	/// call. fontSize is read by Text when each text is made, raised to 12 for the game side and
	/// put back to 1 afterwards. Menu screens hang under StartMenu at local x -1.74 when shown and
	/// -5.74 when parked.
	/// </summary>
	public class Settings
	{
		/// <summary>Root of the game's web service (CBManager.urlRootProduction).</summary>
		public string ServerUrl = "http://127.0.0.1:5080/";
	}

	/// <summary>
	/// Static builder state lives here: menuLogicObject and fontSize keep their values between
	/// calls, so a second BuildGame replaces the first target and relies on fontSize having been
	/// reset to 1.
	/// </summary>
	public static class Scenes
	{
		/// <summary>
		/// Each code gives MenuLanguages one button named after the code and one label keyed
		/// "LANGUAGE_" plus the code. Each row sits 0.2 below the last, so "ES", at index 1, sits
		/// at y -0.2 inside Content.
		/// </summary>
		static readonly string[] LanguageCodes = { "EN", "ES" };

		/// <summary>
		/// Fills builder slots 0 and 1. The lambda keeps the settings reference, so a ServerUrl
		/// changed after Register but before scene 1 is built is still the one copied into
		/// CBManager.
		/// </summary>
		public static void Register(Settings settings)
		{
			SceneManager.SceneBuilders[0] = BuildSplash;
			SceneManager.SceneBuilders[1] = () => BuildGame(settings);
		}

		/// <summary>
		/// The overlay's colour has alpha 0, so it covers nothing until something changes that
		/// colour; the Splash object only carries finishscene.
		/// </summary>
		public static void BuildSplash()
		{
			GameObject black = new GameObject("BlackScreen");
			black.tag = "BlackScreen";
			black.AddComponent<GUITexture>().color = new Color(0f, 0f, 0f, 0f);
			new GameObject("Splash").AddComponent<finishscene>();
		}

		/// <summary>
		/// Set in BuildGame before any Button, Scrollbar or Bind call that has a method. Bind
		/// copies it into each item's sendMessageTarget when the item is built, so items made
		/// before it is assigned would keep the old or null value.
		/// </summary>
		static GameObject menuLogicObject;

		/// <summary>
		/// Builds the menu side first, then the game side, then the pools. Only after all of these
		/// does it push the collected references into MenuLogic. Changing the order of steps that
		/// touch fontSize or menuLogicObject changes which texts get which size and which buttons
		/// get a target.
		/// </summary>
		public static void BuildGame(Settings settings)
		{
			GameObject cb = Root("CBManager");
			CBManager cbManager = cb.AddComponent<CBManager>();
			// The URL is copied once, when the scene is built; later changes to Settings do not
			// reach this CBManager.
			cbManager.urlRootProduction = settings.ServerUrl;
			Root("UniRate").AddComponent<UniRate>();

			// Menu side: the camera looks at x = 500; screens rest at local x -1.74 of StartMenu.
			GameObject menuCamera = Root("MenuCamera", 500f, 0f, -10f);
			// Unity's Camera.main looks objects up by the "MainCamera" tag, so this menu camera,
			// not the game camera, is the one it returns.
			menuCamera.tag = "MainCamera";
			Camera menuCam = menuCamera.AddComponent<Camera>();
			// An orthographic size of 1 makes the view 2 units tall, the menu unit scale that the
			// font size of 1 and the y offsets below assume.
			menuCam.orthographicSize = 1f;
			GameObject black = Root("BlackScreen");
			GUITexture blackTex = black.AddComponent<GUITexture>();
			// This is a second transparent overlay, separate from the splash one. Its component
			// reaches MenuLogic as "BlackTex".
			blackTex.color = new Color(0f, 0f, 0f, 0f);

			GameObject stones = Root("MenuStones", 0f, 0f, 2f);
			for (int i = 0; i < 21; i++)
			{
				// All 21 stones share local (500, 0, 2) under a parent at z 2, which puts each one
				// at world (500, 0, 4), behind the menu at z 0 as seen from the camera at z -10.
				Obj("Stone" + (i + 1), stones.transform, 500f, 0f, 2f).AddComponent<tk2dSprite>();
			}

			// At x 501.74, a child placed at local -1.74 lands at world x 500, straight in front
			// of the menu camera.
			GameObject start = Root("StartMenu", 501.74f, 0f, 0f);
			Transform sm = start.transform;
			menuLogicObject = Root("MenuLogic");
			// This must come before the first Button call below; Bind reads menuLogicObject when
			// each button is built.
			MenuLogic ml = menuLogicObject.AddComponent<MenuLogic>();

			// Title with the chain points.
			Transform title = Obj("GameTitle", sm, -0.75f, 0.7f).transform;
			Text("Title", title, 0f, 0.1f, "SolbeLix");
			Obj("TitleStone", title, 0.9f, 0.1f).AddComponent<RotateStone>();
			Label("PointsInfo", title, 0f, 0f, "CHAINPOINTS");
			// The balance stays in view on every screen, right-aligned at the top.
			Transform pointsBar = Obj("ChainPointsBar", sm, -0.2f, 0.88f).transform;
			// The zero string only fills the text until MenuLogic, which gets it as
			// "ChainPointsTXT", writes the balance.
			TextMeshPro chainPoints = Text("ChainPoints", pointsBar, 0f, 0f, "000000");

			// Main, languages, options and upgrades are built shown, so all four start active at
			// the rest place; the other screens start parked and inactive.
			Transform main = MenuScreen("MenuMain", sm, true);
			// Its label takes a line a word.
			Text("Text", Button(main, "BtnNewGame", 0f, 0.3f, "NewGameButton", null).transform, 0f, 0f, string.Empty)
				.gameObject.AddComponent<TMProLocalizeM2H_spaces>().keyValue = "NEWGAME";
			Button(main, "BtnUpgrades", 0f, 0.15f, "RequestUpgradeMenu", "UPGRADES");
			Button(main, "BtnSocial", 0f, 0f, "RequestSocial", "SOCIAL");
			Button(main, "BtnStore", 0f, -0.15f, "RequestBuyChainPoints", "STORE");
			Button(main, "BtnOptions", 0f, -0.3f, "RequestOptions", "OPTIONS");
			Button(main, "BtnOtherGames", 0f, -0.45f, "RequestOtherGames", "OTHERGAMES");
			Button(main, "BtnExit", 0f, -0.6f, "RequestExit", "EXIT");
			// centerX is given the same -1.74 at which screens rest.
			Obj("Fade", main, 0f, 0f).AddComponent<OutOfScreenFadeOut>().centerX = -1.74f;
			// Find resolves the Fade child made on the line above. The 0.1 z puts the background
			// just behind the buttons, further from the camera.
			Obj("Background", main.Find("Fade"), 0f, 0f, 0.1f).AddComponent<tk2dSlicedSprite>();

			Transform languages = MenuScreen("MenuLanguages", sm, true);
			languages.gameObject.AddComponent<tk2dUIScrollableArea>();
			Transform content = Obj("Content", languages, 0f, 0.5f).transform;
			for (int i = 0; i < LanguageCodes.Length; i++)
			{
				string code = LanguageCodes[i];
				// A null key means Button adds no label; the label is added two lines below under
				// ButtonGraphic instead.
				tk2dUIItem item = Button(content, code, 0f, -0.2f * i, "SelectLanguage", null);
				// Bind inside Button has just set Selectable to Button; this line has to come
				// after the Button call to leave these items as Image.
				item.Selectable = tk2dUIItem.SelectableUI.Image;
				Transform graphic = Obj("ButtonGraphic", item.transform, 0f, 0f).transform;
				// The labels sit at screen y 0.5 for "EN" and 0.3 for "ES", because Content is at
				// y 0.5.
				Label("Text" + code, graphic, 0f, 0f, "LANGUAGE_" + code);
			}
			Button(languages, "BtnReturn", 0f, -0.7f, "ReturnToMainMenu", "RETURN");

			Transform options = MenuScreen("MenuOptions", sm, true);
			tk2dUIScrollbar music = Scrollbar(options, "MusicLevel", 0.3f, 0.3f);
			Label("MusicLabel", music.transform, -0.8f, 0f, "MUSIC");
			tk2dUIScrollbar sfx = Scrollbar(options, "SFXLevel", 0.3f, 0.1f);
			Label("SFXLabel", sfx.transform, -0.8f, 0f, "EFFECTS");
			// The scrollbars are not built through Bind, so their scroll target and method names
			// are set by hand here, pointing at the same MenuLogic object as the buttons.
			music.sendMessageTarget = menuLogicObject;
			music.SendMessageOnScrollMethodName = "MusicLevelChanged";
			sfx.sendMessageTarget = menuLogicObject;
			sfx.SendMessageOnScrollMethodName = "SFXLevelChanged";
			Button(options, "BtnLanguages", 0f, -0.1f, "RequestLanguages", "LANGUAGES");
			Button(options, "BtnAccount", 0f, -0.25f, "RequestAccountOptions", "ACCOUNT");
			Button(options, "BtnReturn", 0f, -0.6f, "ReturnToMainMenu", "RETURN");

			Transform upgrades = MenuScreen("MenuUpgrades", sm, true);
			Label("txtUpgrade", upgrades, 0.3f, 0.5f, "TXTUPGRADE");
			Label("txtPrice", upgrades, 0.8f, 0.5f, "TXTPRICE");
			Label("txtSize", upgrades, -0.8f, 0.3f, "TXTEXPLOSIONSIZE");
			// The three blank texts in each upgrade row are left empty here. Rows are 0.2 apart:
			// size at y 0.3, time at y 0.1.
			Text("levelUpgradeSize", upgrades, -0.3f, 0.3f, "");
			Text("upgradeUpgradeSize", upgrades, 0.3f, 0.3f, "");
			Text("priceUpgradeSize", upgrades, 0.8f, 0.3f, "");
			Button(upgrades, "BtnUpgradeSize", 1.2f, 0.3f, "UpgradeExplosionSize", "BUY");
			Label("txtTime", upgrades, -0.8f, 0.1f, "TXTEXPLOSIONTIME");
			Text("levelUpgradeTime", upgrades, -0.3f, 0.1f, "");
			Text("upgradeUpgradeTime", upgrades, 0.3f, 0.1f, "");
			Text("priceUpgradeTime", upgrades, 0.8f, 0.1f, "");
			Button(upgrades, "BtnUpgradeTime", 1.2f, 0.1f, "UpgradeExplosionTime", "BUY");
			Button(upgrades, "BtnPurchase", 0f, -0.3f, "RequestBuyChainPoints", "STORE");
			Button(upgrades, "BtnReturn", 0f, -0.6f, "ReturnToMainMenu", "RETURN");

			Transform store = MenuScreen("MenuStore", sm, false);
			string[] packs = { "25", "250", "2500", "25000" };
			for (int i = 0; i < packs.Length; i++)
			{
				// Each pack gives three objects in a row. For "2500", at index 2, the row sits at
				// y 0.4 - 0.4 = 0 and holds "2500CP", "2500CPPrice" and a button calling
				// "RequestPurchase2500CP".
				Text(packs[i] + "CP", store, -0.6f, 0.4f - 0.2f * i, packs[i] + " CP");
				Text(packs[i] + "CPPrice", store, 0.1f, 0.4f - 0.2f * i, "");
				Button(store, "Btn" + packs[i] + "CP", 0.8f, 0.4f - 0.2f * i, "RequestPurchase" + packs[i] + "CP", "BUY");
			}
			Button(store, "BtnRestore", 0f, -0.4f, "RequestRestoreTransactions", "RESTORE");
			Button(store, "BtnReturn", 0f, -0.6f, "ReturnToMainMenu", "RETURN");

			Transform powerUps = MenuScreen("MenuPowerUps", sm, false);
			Label("PowerUpsTitle", powerUps, 0f, 0.6f, "POWERUPS");
			// These are the x positions of the four power-up buttons, shared by their hint buttons
			// above them at y 0.45.
			float[] puX = { -0.5680047f, -0.1886712f, 0.1906623f, 0.5569953f };
			GameObject[] puItems = new GameObject[4];
			for (int i = 0; i < 4; i++)
			{
				// The click methods run ToggleEnablePU1 to ToggleEnablePU4 in the order of puX.
				// The buttons get no label, since their look comes from the sliced sprite and the
				// icon.
				tk2dUIItem item = Button(powerUps, "PowerUp" + (i + 1), puX[i], 0.3f, "ToggleEnablePU" + (i + 1), null);
				// The button's collection: off ("button clear") and selected ("Button").
				item.gameObject.AddComponent<tk2dSlicedSprite>().spriteNames.AddRange(new[] { "button clear", "Button" });
				Obj("Icon", item.transform, 0f, 0f).AddComponent<tk2dSprite>();
				// puItems keeps the button objects so their texts and components can be looked up
				// by name further down.
				puItems[i] = item.gameObject;
				// Above each, what shows its explanation.
				Text("Text", Button(powerUps, "HintPU" + (i + 1), puX[i], 0.45f, "ShowHintPU" + (i + 1), null).transform, 0f, 0f, "?");
			}
			// Only items 1, 3 and 4 get a text. The fields list finds these by the names given
			// here through Find, so a renamed child leaves Find returning null and the
			// GetComponent call after it throws.
			Text("PowerUp1Text", puItems[0].transform, 0f, -0.1f, "x2");
			Text("PowerUp3Text", puItems[2].transform, 0f, -0.1f, "x1.5");
			Text("PowerUp4Text", puItems[3].transform, 0f, -0.1f, "-1");
			// The explanation starts at x -2, well left of the screen's other contents.
			Transform explanation = Obj("Explanation", powerUps, -2f, 0f).transform;
			TextMeshPro explanationText = Text("ExplanationText", explanation, 0f, 0f, "");
			Transform arrow = Obj("Arrow", powerUps, 0f, 0.15f).transform;
			Label("CostLabel", powerUps, -0.3f, -0.25f, "TXTPRICE");
			TextMeshPro puCost = Text("Cost", powerUps, 0.2f, -0.25f, "0");
			Button(powerUps, "BtnStart", 0f, -0.4f, "StartGame", "NEWGAME");
			Button(powerUps, "BtnStore", 0.8f, -0.4f, "RequestBuyChainPoints", "STORE");
			Button(powerUps, "BtnReturn", 0f, -0.6f, "ReturnToMainMenu", "RETURN");

			Transform social = MenuScreen("MenuSocial", sm, false);
			Button(social, "BtnRankings", 0f, 0.3f, "RequestRankings", "RANKINGS");
			Button(social, "BtnAddFriends", 0f, 0.15f, "RequestAddFriends", "ADDFRIENDS");
			Button(social, "BtnCheckFriends", 0f, 0f, "RequestCheckNewFriends", "FRIENDREQUESTS");
			Button(social, "BtnFriendsList", 0f, -0.15f, "RequestFriendsList", "FRIENDSLIST");
			// ShareBtn is a bare object with no component; MenuLogic gets it as "ShareBtn".
			GameObject shareBtn = Obj("ShareBtn", social, 0.8f, -0.3f);
			Button(social, "BtnReturn", 0f, -0.6f, "ReturnToMainMenu", "RETURN");

			Transform chooseRankings = MenuScreen("MenuChooseRankings", sm, false);
			Button(chooseRankings, "BtnGlobal", 0f, 0.2f, "RequestGlobalRankings", "GLOBALRANKINGS");
			Button(chooseRankings, "BtnFriends", 0f, 0f, "RequestFriendRankings", "FRIENDSRANKINGS");
			Button(chooseRankings, "BtnOwn", 0f, -0.2f, "RequestOwnRankings", "OWNRANKINGS");
			Button(chooseRankings, "BtnReturn", 0f, -0.6f, "ReturnToMainMenu", "RETURN");

			Transform globalRankings = ListScreen("MenuGlobalRankings", sm, "GlobalRankingsPage", "NoRankings", "TXTNORANKINGS");
			Transform friendsRankings = ListScreen("MenuFriendsRankings", sm, "FriendRankingsPage", "NoRankings", "TXTNORANKINGS");
			// The empty-list label made by ListScreen is already hidden; this extra label is
			// hidden too.
			Label("RankingAlone", friendsRankings, 0f, -0.45f, "TXTRANKINGALONE").gameObject.SetActive(false);
			// This screen is raised like a list screen but built by hand, with no page buttons.
			// Its Return button sits at -1.57, as in ListScreen.
			Transform ownRankings = Raised(MenuScreen("MenuOwnRankings", sm, false));
			Label("NoRankings", ownRankings, 0f, 0f, "TXTNORANKINGS").gameObject.SetActive(false);
			Button(ownRankings, "BtnReturn", 0f, -1.57f, "ReturnToMainMenu", "RETURN");

			Transform addFriends = MenuScreen("MenuAddFriends", sm, false);
			tk2dUITextInput inputAddFriend = TextInput(addFriends, "InputAddFriend", 0f, 0.3f);
			Button(addFriends, "BtnAdd", 0f, 0.1f, "AddFriend", "ADDFRIEND");
			// Only the object is kept, since MenuLogic takes it as a GameObject field.
			GameObject friendsFromFB = IconButton(addFriends, "BtnFriendsFromFB", 0f, -0.1f, "RequestNewFBFriendsList", "FBFRIENDS").gameObject;
			Button(addFriends, "BtnReturn", 0f, -0.6f, "ReturnToMainMenu", "RETURN");

			// This is ListScreen's layout with the page methods written out. Unlike ListScreen,
			// its empty label stays active, and it gets a second ShareBtn that MenuLogic takes
			// separately.
			Transform checkFriends = Raised(MenuScreen("MenuCheckNewFriends", sm, false));
			Button(checkFriends, "BtnPrevious", -0.8f, -1.45f, "PreviousCheckFriendsPage", "PREVIOUS");
			Button(checkFriends, "BtnNext", 0.8f, -1.45f, "NextCheckFriendsPage", "NEXT");
			GameObject noRequests = Label("NoRequests", checkFriends, 0f, 0f, "TXTNOFRIENDREQUESTS").gameObject;
			GameObject shareNoRequests = Obj("ShareBtn", checkFriends, 0.8f, -0.3f);
			Button(checkFriends, "BtnReturn", 0f, -1.57f, "ReturnToMainMenu", "RETURN");

			Transform friendsList = ListScreen("MenuFriendsList", sm, "FriendsPage", "NoFriends", "TXTNOFRIENDS");
			Transform fbFriends = ListScreen("MenuNewFBFriends", sm, "NewFBFriendsPage", "NoFriends", "TXTNOFRIENDS");

			Transform exit = MenuScreen("MenuExit", sm, false);
			Label("ExitQuestion", exit, 0f, 0.3f, "TXTEXITQUESTION");
			Button(exit, "BtnYes", -0.4f, 0f, "ExitGame", "YES");
			Button(exit, "BtnNo", 0.4f, 0f, "ReturnToMainMenu", "NO");
			Button(exit, "BtnOtherGames", 0f, -0.3f, "RequestOtherGamesExit", "OTHERGAMES");

			Transform account = MenuScreen("MenuAccount", sm, false);
			TextMeshPro epgUsername = Text("Username", account, 0f, 0.3f, "");
			Button(account, "BtnLogOut", 0f, 0f, "SolbeLixLogOut", "LOGOUT");
			Button(account, "BtnReturn", 0f, -0.6f, "ReturnToMainMenu", "RETURN");

			Transform login = MenuScreen("MenuLogin", sm, false);
			tk2dUITextInput loginUser = TextInput(login, "Username", 0f, 0.4f);
			tk2dUITextInput loginPass = TextInput(login, "Password", 0f, 0.25f);
			Button(login, "BtnLogin", 0f, 0.1f, "SolbeLixLogin", "LOGIN");
			Button(login, "BtnNewAccount", 0f, -0.05f, "SolbeLixNewAccount", "NEWACCOUNT");
			GameObject loginFB = IconButton(login, "BtnLoginFB", 0f, -0.2f, "SolbeLixConnectWithFB", "CONNECTFB").gameObject;
			Button(login, "BtnForgot", 0f, -0.35f, "ForgotPassword", "FORGOTPASSWORD");
			tk2dUIItem loginReturn = Button(login, "BtnReturn", 0f, -0.6f, "ReturnToMainMenu", "RETURN");
			// Find("Text") works only because this Button call had a non-null key, so Button added
			// a child named "Text" that carries TMProLocalizeM2H.
			TMProLocalizeM2H loginReturnText = loginReturn.transform.Find("Text").GetComponent<TMProLocalizeM2H>();

			Transform newAccount = MenuScreen("MenuNewAccount", sm, false);
			tk2dUITextInput newUser = TextInput(newAccount, "Username", 0f, 0.4f);
			tk2dUITextInput newPass = TextInput(newAccount, "Password", 0f, 0.25f);
			tk2dUITextInput newMail = TextInput(newAccount, "Email", 0f, 0.1f);
			Button(newAccount, "BtnCreate", 0f, -0.1f, "SolbeLixConfirmNewAccount", "CREATEACCOUNT");
			Button(newAccount, "BtnReturn", 0f, -0.6f, "ReturnToMainMenu", "RETURN");

			Transform nickname = MenuScreen("MenuChooseNickname", sm, false);
			Label("NicknameQuestion", nickname, 0f, 0.4f, "TXTCHOOSENICKNAME");
			tk2dUITextInput fbNickname = TextInput(nickname, "Nickname", 0f, 0.2f);
			Button(nickname, "BtnOK", 0f, 0f, "SolbeLixFBSetNickname", "OK");
			Button(nickname, "BtnReturn", 0f, -0.6f, "ReturnToMainMenu", "RETURN");

			Transform rate = MenuScreen("MenuRate", sm, false);
			TextMeshPro rateTitle = Text("RateTitle", rate, 0f, 0.5f, "");
			TextMeshPro rateDesc = Text("RateDesc", rate, 0f, 0.3f, "");
			Button(rate, "BtnRateYes", 0f, 0f, "RateYes", "YES");
			Button(rate, "BtnRateNo", 0f, -0.2f, "RateNo", "NO");
			Button(rate, "BtnRateLater", 0f, -0.4f, "RateRemindLater", "LATER");

			Transform otherGames = MenuScreen("MenuOtherGames", sm, false);
			otherGames.gameObject.AddComponent<tk2dUIScrollableArea>();
			Transform otherContent = Obj("Content", otherGames, 0f, 0f).transform;
			// This fetches the area added at the top of this block so it can be configured; the
			// languages area is left at its defaults.
			tk2dUIScrollableArea otherArea = otherGames.GetComponent<tk2dUIScrollableArea>();
			otherArea.scrollAxes = tk2dUIScrollableArea.Axes.XAxis;
			otherArea.contentContainer = otherContent.gameObject;
			// The content scrolls along x inside a visible length of 2.35 units.
			otherArea.VisibleAreaLength = 2.35f;
			Button(otherGames, "BtnReturn", 0f, -0.6f, "ReturnToMainMenu", "RETURN");

			// Panels over the screens: parked off screen, slid in by the code.
			Transform error = Obj("MenuError", sm, -5.74f, 0f, -0.5f).transform;
			// Error and prize stay active while parked, whereas the new-in and please-wait panels
			// are made inactive.
			TextMeshPro errorText = Text("Text", error, 0f, 0.1f, "");
			Button(error, "BtnOK", 0f, -0.2f, "DismissError", "OK");
			Transform prize = Obj("MenuPrize", sm, -5.74f, 0f, -0.5f).transform;
			Label("PrizeTitle", prize, 0f, 0.3f, "TXTDAILYPRIZE");
			TextMeshPro prizeText = Text("Points", prize, 0f, 0.1f, "");
			Button(prize, "BtnOK", 0f, -0.2f, "DismissPrize", "OK");
			// The panels' z values of -0.5, -0.6, -0.7 and -0.8 put each later panel nearer the
			// camera, in front of the earlier ones.
			Transform newIn = Obj("MenuNewInThisVersion", sm, -5.74f, 0f, -0.6f).transform;
			tk2dSprite newInOverlay = newIn.gameObject.AddComponent<tk2dSprite>();
			TextMeshPro newInText = Text("Text", newIn, 0f, 0.1f, "");
			Button(newIn, "BtnOK", 0f, -0.3f, "DismissNewInThisVersion", "OK");
			newIn.gameObject.SetActive(false);
			Transform wait = Obj("MenuPleaseWait", sm, -5.74f, 0f, -0.7f).transform;
			Label("Text", wait, 0f, 0f, "TXTPLEASEWAIT");
			Obj("Spinner", wait, 0f, -0.2f).AddComponent<CircleRotate>();
			wait.gameObject.SetActive(false);
			// Success parks above the view instead of to the left: x -1.74 is the rest column, and
			// y 2 is past the 1-unit half-height of the menu camera.
			Transform success = Obj("MenuSuccess", sm, -1.74f, 2f, -0.8f).transform;
			TextMeshPro successText = Text("Text", success, 0f, 0f, "");
			// The whole panel is the click item, so touching it anywhere calls SuccessTouched.
			Bind(success.gameObject.AddComponent<tk2dUIItem>(), "SuccessTouched");

			// Game side: the field spans x -8..254 and y 77..203.
			fontSize = 12f;
			// The camera hangs under a shake transform under a container, so an offset on the
			// shake moves the view without moving the container's place.
			GameObject camCont = Root("GameCameraCont", 123f, 149f, 0f);
			Transform camShake = Obj("GameCameraShake", camCont.transform, 0f, 0f).transform;
			GameObject gameCamera = Obj("GameCamera", camShake, 0f, 0f);
			// Size 75 gives a view 150 units tall, the game scale that fontSize 12 is set for.
			gameCamera.AddComponent<Camera>().orthographicSize = 75f;
			// As a child of the camera, the in-game menu moves with it. The z of 50 is local to
			// the camera.
			Transform inGame = Obj("InGameMenu", gameCamera.transform, 0f, 0f, 50f).transform;
			Transform hud = Obj("HUD", inGame, 0f, 0f).transform;
			tk2dSprite hudBottom = Obj("Bottom", hud, 0f, -95f).AddComponent<tk2dSprite>();
			GameObject bottomImg = Obj("BottomImage", hud, 0f, -98f);
			tk2dSprite hudCenter = Obj("Center", hud, 0f, 90f).AddComponent<tk2dSprite>();
			tk2dSprite hudLeft = Obj("Left", hud, -120f, 90f).AddComponent<tk2dSprite>();
			tk2dSprite hudRight = Obj("Right", hud, 120f, 90f).AddComponent<tk2dSprite>();
			TextMeshPro hudExplosions = Text("ExplosionTXT", hud, -142f, 90f, "00 / 01");
			Transform explosionTXT = hudExplosions.transform;
			tk2dSprite explosionsIcon = Obj("ExplosionsIcon", hud, -165f, 90f).AddComponent<tk2dSprite>();
			TextMeshPro hudLevel = Text("Level", hud, -40f, 90f, "01");
			TextMeshPro hudScore = Text("Score", hud, 120f, 90f, "0000000");
			tk2dSprite[] puIcons = new tk2dSprite[4];
			GameObject[] puIngame = new GameObject[4];
			for (int i = 0; i < 4; i++)
			{
				// All four in-game icons start stacked at (31.7, 90). MenuLogic gets each object
				// and its transform.
				puIngame[i] = Obj("PowerUpIngame" + (i + 1), hud, 31.7f, 90f);
				puIcons[i] = puIngame[i].AddComponent<tk2dSprite>();
			}
			Transform pauseCont = Obj("PauseButtonCont", inGame, 0f, 0f).transform;
			// The pause button is bound through Bind, so it too sends its click to MenuLogic.
			Bind(Obj("PauseButton", pauseCont, -179f, 82.4f).AddComponent<tk2dUIItem>(), "RequestPauseGame");

			// The new-level screen starts at x -250 and inactive.
			Transform newLevel = Obj("NewLevelScreen", inGame, -250f, 0f).transform;
			Label("LevelLabel", newLevel, -30f, 20f, "LEVEL");
			Text("LevelTXT", newLevel, 30f, 20f, "01");
			Label("StonesLabel", newLevel, -30f, 0f, "GEMS");
			Text("StonesTXT", newLevel, 30f, 0f, "10");
			Label("ExplosionLabel", newLevel, -30f, -20f, "TARGET");
			Text("ExplosionTXT", newLevel, 30f, -20f, "01");
			newLevel.gameObject.SetActive(false);

			Transform pause = Obj("PauseScreen", inGame, 0f, 0f, -5f).transform;
			Label("PauseTitle", pause, 0f, 40f, "PAUSE");
			Button(pause, "BtnResume", 0f, 0f, "ResumeGame", "RESUME");
			Button(pause, "BtnLeave", 0f, -30f, "RequestLeaveGame", "LEAVEGAME");
			pause.gameObject.SetActive(false);
			Transform pauseExit = Obj("PauseExitScreen", inGame, 0f, 0f, -5f).transform;
			Label("LeaveQuestion", pauseExit, 0f, 40f, "TXTLEAVEQUESTION");
			Button(pauseExit, "BtnYes", -40f, 0f, "ConfirmLeaveGame", "YES");
			Button(pauseExit, "BtnNo", 40f, 0f, "CancelLeaveGame", "NO");
			pauseExit.gameObject.SetActive(false);

			Transform gameOver = Obj("GameOverScreen", inGame, 0f, 0f, -5f).transform;
			TxtGameOver txtGameOver = gameOver.gameObject.AddComponent<TxtGameOver>();
			Transform center = Obj("Center", gameOver, 0f, 0f).transform;
			TextMeshPro goTitle = Label("GameOverTXT", center, 0f, 60f, "GAMEOVER");
			// The game-over and new-record titles share a spot at y 60.
			TextMeshPro goRecord = Label("NewRecordTXT", center, 0f, 60f, "NEWRECORD");
			TextMeshPro goScore = Text("ScoreTXT", center, 0f, 35f, "");
			TextMeshPro goPoints = Text("ChainPointsTXT", center, 0f, 15f, "");
			GameObject retryBtn = Button(gameOver, "RetryBtn", 0f, -25f, "RetryGame", null).gameObject;
			TextMeshPro retryText = Text("RetryTXT", retryBtn.transform, 0f, 0f, "");
			TextMeshPro retryCost = Text("RetryCostTXT", retryBtn.transform, 60f, 0f, "");
			Transform returnCont = Obj("ReturnContainer", gameOver, 0f, -49.85438f).transform;
			Button(returnCont, "BtnReturn", 0f, 0f, "GameOverReturn", "RETURN");
			tk2dSprite goBackground = Obj("Background", gameOver, 0f, 0f, 5f).AddComponent<tk2dSprite>();
			gameOver.gameObject.SetActive(false);
			// Each Set call needs the field's type to accept the value given. The title gets a
			// TextMeshPro, but score, record and points get their GameObject, and
			// FieldInfo.SetValue throws ArgumentException on a mismatch.
			Set(txtGameOver, "txtGameOver", goTitle);
			Set(txtGameOver, "txtScore", goScore.gameObject);
			Set(txtGameOver, "txtNewRecord", goRecord.gameObject);
			Set(txtGameOver, "txtChainPoints", goPoints.gameObject);
			Set(txtGameOver, "txtRetry", retryText);
			Set(txtGameOver, "RetryBtn", retryBtn);
			Set(txtGameOver, "ReturnContainer", returnCont);
			Set(txtGameOver, "RetryCostTXT", retryCost);
			Set(txtGameOver, "background", goBackground);
			Set(txtGameOver, "centerContainer", center);

			GameObject logic = Root("GameLogic");
			GameLogic gl = logic.AddComponent<GameLogic>();
			// GameLogic gets the game camera and the same HUD texts that MenuLogic receives as hud
			// fields.
			Set(gl, "GameCamera", gameCamera);
			Set(gl, "txtExplosions", hudExplosions);
			Set(gl, "txtScore", hudScore);
			Set(gl, "txtLevel", hudLevel);
			Root("ControlLogic").AddComponent<ControlLogic>();

			// BuildPools still runs while fontSize is 12, so every text it makes uses that size.
			BuildPools();
			// This reset has to stay: BuildGame does not set fontSize at its start, so a later
			// build would otherwise make its menu texts at 12.
			fontSize = 1f;

			Material[] gradients = new Material[8];
			for (int i = 0; i < gradients.Length; i++)
			{
				// Each gradient is a separate Sprite-shader material named Gradient0 to Gradient7;
				// MenuLogic gets them as one array.
				gradients[i] = new Material(Shader.Find("Sprite")) { name = "Gradient" + i };
			}
			// The file is read from Data under the app's base directory while the scene is built.
			// If it is missing, ReadAllText throws and none of MenuLogic's fields get set.
			TextAsset otherGamesJson = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "OtherGamesInfo.txt")));

			// The keys are MenuLogic field names and the values are the objects built above. A key
			// repeated in this initializer throws ArgumentException. Entries built with Find and
			// GetComponent depend on the child names given earlier.
			Dictionary<string, object> fields = new Dictionary<string, object>
			{
				{ "BlackTex", blackTex }, { "GameCamera", gameCamera }, { "GameCameraCont", camCont.transform },
				{ "GameCameraShake", camShake }, { "bottomHUDImg", bottomImg }, { "MenuCamera", menuCamera },
				{ "MenuCameraCam", menuCam }, { "GameOverSCP", txtGameOver }, { "GameTitleTrans", title },
				{ "InGameMenu", inGame }, { "MenuStonesCont", stones.transform }, { "ChainPointsTXT", chainPoints },
				{ "PauseScreen", pause }, { "PauseExitScreen", pauseExit }, { "NewLevelScreen", newLevel },
				{ "GameOverScreen", gameOver }, { "UpgradesScreen", upgrades }, { "StoreScreen", store },
				{ "iOSPauseButton", pauseCont }, { "hudBottom", hudBottom }, { "hudCenter", hudCenter },
				{ "hudExplosions", hudExplosions }, { "hudExplosionsIcon", explosionsIcon }, { "hudIconPU1", puIcons[0] },
				{ "hudIconPU2", puIcons[1] }, { "hudIconPU3", puIcons[2] }, { "hudIconPU4", puIcons[3] },
				{ "hudLeft", hudLeft }, { "hudLevel", hudLevel }, { "hudRight", hudRight }, { "hudScore", hudScore },
				{ "rateTitle", rateTitle }, { "rateDesc", rateDesc }, { "MainMenuScreen", main },
				{ "OtherSolbeLix", otherGames }, { "OtherSolbeLixContent", otherContent }, { "OptionsScreen", options },
				{ "musicLevelScrollBar", music }, { "sfxLevelScrollBar", sfx }, { "LanguagesScreen", languages },
				{ "ShareBtn", shareBtn }, { "SocialScreen", social }, { "GlobalRankingsScreen", globalRankings },
				{ "FriendsRankingsScreen", friendsRankings }, { "Your10BestScoresScreen", ownRankings },
				{ "ChooseRankingsScreen", chooseRankings }, { "AddFriendsScreen", addFriends },
				{ "CheckNewFriendsScreen", checkFriends }, { "newFriendsNoRequests", noRequests },
				{ "shareBtnNoFriendRequests", shareNoRequests }, { "FriendsListScreen", friendsList },
				{ "NewFBFriendsListScreen", fbFriends }, { "ExitScreen", exit }, { "SolbeLixAccountTrans", account },
				{ "SolbeLixLoginTrans", login }, { "SolbeLixLoginWithFBBtn", loginFB },
				{ "SolbeLixFriendsFromFBBtn", friendsFromFB }, { "SolbeLixNewAccountTrans", newAccount },
				{ "MenuError", error }, { "MenuPrize", prize }, { "MenuPrizeTXT", prizeText },
				{ "MenuNewInThisVersion", newIn }, { "newInThisVersionTXT", newInText }, { "MenuPleaseWait", wait },
				{ "RateScreen", rate }, { "MenuSuccess", success }, { "ChooseNicknameScreen", nickname },
				{ "newInThisVersionOverlay", newInOverlay }, { "EPGUsername", epgUsername },
				{ "txtSolbeLixLoginReturn", loginReturnText }, { "MenuErrorTXT", errorText },
				{ "MenuSuccessTXT", successText }, { "SolbeLixUsernameLogin", loginUser },
				{ "SolbeLixPasswordLogin", loginPass }, { "SolbeLixUsernameNewAcc", newUser },
				{ "SolbeLixPasswordNewAcc", newPass }, { "SolbeLixEmailNewAcc", newMail },
				{ "InputAddFriend", inputAddFriend }, { "SolbeLixFBNickname", fbNickname },
				{ "powerUpsScreen", powerUps },
				{ "powerUpDoubleExplosionUIItem", puItems[0].GetComponent<tk2dUIItem>() },
				{ "powerUpDoubleExplosionButton", puItems[0].GetComponent<tk2dSlicedSprite>() },
				{ "powerUpDoubleExplosionSprite", puItems[0].transform.Find("Icon").GetComponent<tk2dSprite>() },
				{ "powerUpDoubleExplosionText", puItems[0].transform.Find("PowerUp1Text").GetComponent<TextMeshPro>() },
				{ "powerUpQuickGemsUIItem", puItems[1].GetComponent<tk2dUIItem>() },
				{ "powerUpQuickGemsButton", puItems[1].GetComponent<tk2dSlicedSprite>() },
				{ "powerUpQuickGemsSprite", puItems[1].transform.Find("Icon").GetComponent<tk2dSprite>() },
				{ "powerUpExplosionTimeUIItem", puItems[2].GetComponent<tk2dUIItem>() },
				{ "powerUpExplosionTimeButton", puItems[2].GetComponent<tk2dSlicedSprite>() },
				{ "powerUpInitialExplosionTimeSprite", puItems[2].transform.Find("Icon").GetComponent<tk2dSprite>() },
				{ "powerUpInitialExplosionTimeText", puItems[2].transform.Find("PowerUp3Text").GetComponent<TextMeshPro>() },
				{ "powerUpLessGemsUIItem", puItems[3].GetComponent<tk2dUIItem>() },
				{ "powerUpLessGemsButton", puItems[3].GetComponent<tk2dSlicedSprite>() },
				{ "powerUpLessGemsSprite", puItems[3].transform.Find("Icon").GetComponent<tk2dSprite>() },
				{ "powerUpLessGemsText", puItems[3].transform.Find("PowerUp4Text").GetComponent<TextMeshPro>() },
				{ "powerUpExplanationText", explanationText }, { "powerUpExplanationTrans", explanation },
				{ "powerUpArrowTrans", arrow }, { "powerUpCostTXT", puCost }, { "explosionTXT", explosionTXT },
				{ "powerUpIngameDoubleExplosion", puIngame[0] }, { "powerUpIngameDoubleExplosionTrans", puIngame[0].transform },
				{ "powerUpIngameQuickGems", puIngame[1] }, { "powerUpIngameQuickGemsTrans", puIngame[1].transform },
				{ "powerUpIngameExplosionTime", puIngame[2] }, { "powerUpIngameExplosionTimeTrans", puIngame[2].transform },
				{ "powerUpIngameLessGems", puIngame[3] }, { "powerUpIngameLessGemsTrans", puIngame[3].transform },
				{ "fontGradients", gradients }, { "matMenu", new Material(Shader.Find("Sprite")) }, { "matMenuOutline", new Material(Shader.Find("Sprite")) },
				{ "matMenuOutlineBotones", new Material(Shader.Find("Sprite")) }, { "matOtherGames", new Material(Shader.Find("Sprite")) },
				{ "matOtherGamesOutline", new Material(Shader.Find("Sprite")) }, { "txtOtherGamesjson", otherGamesJson },
				{ "spriteColOtherGames", new GameObject("OtherGamesCollection").AddComponent<tk2dSpriteCollectionData>() },
			};
			// Fields are set in the dictionary's enumeration order. The first name that MenuLogic
			// lacks throws, and any fields after it stay unset.
			foreach (KeyValuePair<string, object> field in fields)
			{
				Set(ml, field.Key, field.Value);
			}
		}

		/// <summary>
		/// Makes two spawn pools. "Prefabs" holds explosions, stones and score popups, and "Menus"
		/// holds list rows; each template is added through Template.
		/// </summary>
		static void BuildPools()
		{
			GameObject pools = Root("Pools");
			SpawnPool prefabs = Obj("Prefabs", pools.transform, 0f, 0f).AddComponent<SpawnPool>();
			prefabs.poolName = "Prefabs";
			// All eight types get an explosion, ExplosionWhite included, but only types 1 to 7 get
			// a stone, so there is no StoneWhite.
			string[] types = { "White", "1", "2", "3", "4", "5", "6", "7" };
			foreach (string type in types)
			{
				GameObject explosion = Template(prefabs, "Explosion" + type);
				explosion.AddComponent<ParticleSystem>();
				// The glow is a child particle system of the explosion, so it moves with it.
				Obj("Big Glow", explosion.transform, 0f, 0f).AddComponent<ParticleSystem>();
				if (type != "White")
				{
					Template(prefabs, "Stone" + type).AddComponent<tk2dSprite>();
				}
			}
			foreach (string name in new[] { "ScoreTXT", "BigScoreTXT" })
			{
				GameObject popup = Template(prefabs, name);
				scoreTXTup up = popup.AddComponent<scoreTXTup>();
				// The text and transform fields are filled from components on the same popup
				// object.
				Set(up, "text", popup.AddComponent<TextMeshPro>());
				Set(up, "trans", popup.transform);
			}

			SpawnPool menus = Obj("Menus", pools.transform, 0f, 0f).AddComponent<SpawnPool>();
			menus.poolName = "Menus";
			GameObject rankFlag = Template(menus, "RankFlag");
			// The column names begin with digits, which keeps them in a fixed order: RowTexts
			// places the first at x -1, then -0.4, then 0.2.
			RowTexts(rankFlag.transform, "1Number", "2User", "3Score");
			// The flags' collection: the server sends no country code, so only the fallback is drawn.
			Obj("Flag", rankFlag.transform, -0.2f, 0f).AddComponent<tk2dSprite>().spriteNames.Add("Earth");
			RowTexts(Template(menus, "Rank").transform, "1Number", "2User", "3Score");
			GameObject request = Template(menus, "NewFriendRequest");
			RowTexts(request.transform, "1User");
			// With a null method, Bind only marks the item as a Button; it gives the item no
			// target or method.
			Bind(Obj("BtnIgnore", request.transform, 0.6f, 0f).AddComponent<tk2dUIItem>(), null);
			Bind(Obj("BtnAdd", request.transform, 1f, 0f).AddComponent<tk2dUIItem>(), null);
			GameObject member = Template(menus, "FriendListMember");
			RowTexts(member.transform, "1User");
			Bind(Obj("BtnRemove", member.transform, 1f, 0f).AddComponent<tk2dUIItem>(), null);
			GameObject fbFriend = Template(menus, "NewFBFriend");
			RowTexts(fbFriend.transform, "1User");
			Bind(Obj("BtnAdd", fbFriend.transform, 1f, 0f).AddComponent<tk2dUIItem>(), null);
			tk2dUIItem otherGame = Template(menus, "OtherGame").AddComponent<tk2dUIItem>();
			// Here Selectable is set directly with no Bind, so the item is an OtherGames
			// selectable and has no click method.
			otherGame.Selectable = tk2dUIItem.SelectableUI.OtherGames;
			Text("Name", otherGame.transform, 0f, 0f, "");
		}

		/// <summary>
		/// Each template's transform is appended to the pool's prefabs list in call order, and the
		/// object is returned so the caller can add components.
		/// </summary>
		static GameObject Template(SpawnPool pool, string name)
		{
			GameObject prefab = EngineHost.CreatePrefab(name);
			pool.prefabs.Add(prefab.transform);
			return prefab;
		}

		/// <summary>
		/// Spaces the texts 0.6 apart from x -1: with three names they land at -1, -0.4 and 0.2. An
		/// empty array adds nothing.
		/// </summary>
		static void RowTexts(Transform row, params string[] names)
		{
			for (int i = 0; i < names.Length; i++)
			{
				Text(names[i], row, -1f + 0.6f * i, 0f, "");
			}
		}

		/// <summary>
		/// The position is world space, since the object has no parent.
		/// </summary>
		static GameObject Root(string name, float x = 0f, float y = 0f, float z = 0f)
		{
			GameObject go = new GameObject(name);
			go.transform.position = new Vector3(x, y, z);
			return go;
		}

		static GameObject Obj(string name, Transform parent, float x, float y, float z = 0f)
		{
			GameObject go = new GameObject(name);
			// Passing false as worldPositionStays keeps local values through the reparenting, so
			// the localPosition set next is relative to the parent. Under StartMenu, x -1.74 means
			// world 500.
			go.transform.SetParent(parent, false);
			go.transform.localPosition = new Vector3(x, y, z);
			return go;
		}

		/// <summary>A menu screen: at rest when shown, parked off screen and inactive otherwise.</summary>
		static Transform MenuScreen(string name, Transform parent, bool shown)
		{
			// Under StartMenu at 501.74, a shown screen lands at world x 500 and a parked one at
			// 496. The y is 0 until Raised changes it.
			GameObject go = Obj(name, parent, shown ? -1.74f : -5.74f, 0f);
			go.SetActive(shown);
			return go.transform;
		}

		static Transform ListScreen(string name, Transform parent, string pageMethods, string emptyName, string emptyKey)
		{
			// The screen is raised, so its children's y values are relative to 0.65. Page buttons
			// at -1.45 end up at -0.8, and Return at -1.57 at -0.92, inside the ±1 view.
			Transform screen = Raised(MenuScreen(name, parent, false));
			// The page methods are built by prefixing, so pageMethods "FriendsPage" gives
			// "PreviousFriendsPage" and "NextFriendsPage".
			Button(screen, "BtnPrevious", -0.8f, -1.45f, "Previous" + pageMethods, "PREVIOUS");
			Button(screen, "BtnNext", 0.8f, -1.45f, "Next" + pageMethods, "NEXT");
			Label(emptyName, screen, 0f, 0f, emptyKey).gameObject.SetActive(false);
			Button(screen, "BtnReturn", 0f, -1.57f, "ReturnToMainMenu", "RETURN");
			return screen;
		}

		/// <summary>A list screen's origin is its first row's place: the code spawns the rows
		/// downwards from it (ten 0.15 apart, or six 0.24 apart), all inside the view.</summary>
		static Transform Raised(Transform screen)
		{
			// This keeps x, moves y to 0.65 and resets z to 0. From 0.65, the tenth row at 0.15
			// apart sits at 0.65 - 9 × 0.15 = -0.7, and the sixth at 0.24 apart at 0.65 - 5 × 0.24
			// = -0.55.
			screen.localPosition = new Vector3(screen.localPosition.x, 0.65f, 0f);
			return screen;
		}

		// Menu units are about a screen's height of 2; the game field's about 150.
		static float fontSize = 1f;

		static TextMeshPro Text(string name, Transform parent, float x, float y, string text)
		{
			TextMeshPro tmp = Obj(name, parent, x, y).AddComponent<TextMeshPro>();
			tmp.text = text;
			// The size comes from the static fontSize at the moment of the call, not from the
			// parent. The same helper makes size-1 texts on the menu side and size-12 texts on the
			// game side.
			tmp.fontSize = fontSize;
			return tmp;
		}

		/// <summary>A text localized by its key.</summary>
		static TextMeshPro Label(string name, Transform parent, float x, float y, string key)
		{
			// The text starts empty; the localizing component gets the key and fills the text from
			// it.
			TextMeshPro tmp = Text(name, parent, x, y, string.Empty);
			tmp.gameObject.AddComponent<TMProLocalizeM2H>().keyValue = key;
			return tmp;
		}

		/// <summary>
		/// The parameter order is parent first, then name, the reverse of Obj, Text and Label. A
		/// null key leaves the button without a child, so callers can add their own "Text".
		/// </summary>
		static tk2dUIItem Button(Transform parent, string name, float x, float y, string method, string key)
		{
			GameObject go = Obj(name, parent, x, y);
			tk2dUIItem item = go.AddComponent<tk2dUIItem>();
			// Binding comes before the label, and callers that want another Selectable have to set
			// it after this returns.
			Bind(item, method);
			if (key != null)
			{
				Label("Text", go.transform, 0f, 0f, key);
			}
			return item;
		}

		/// <summary>A button with an icon at its left; the label's right end stays at 0.55 whatever
		/// the width of its text.</summary>
		static tk2dUIItem IconButton(Transform parent, string name, float x, float y, string method, string key)
		{
			// A null key keeps Button from adding a plain label, so the only "Text" child is the
			// one with the image-aware localizer.
			tk2dUIItem item = Button(parent, name, x, y, method, null);
			Obj("Icon", item.transform, -0.6f, 0f).AddComponent<tk2dSprite>();
			TMProLocalizeM2H_withimage label = Text("Text", item.transform, 0f, 0f, string.Empty).gameObject.AddComponent<TMProLocalizeM2H_withimage>();
			label.keyValue = key;
			label.centerX = 0.55f;
			return item;
		}

		static void Bind(tk2dUIItem item, string method)
		{
			// Selectable is always overwritten with Button. When method is null, sendMessageTarget
			// and the method name are left as they were.
			item.Selectable = tk2dUIItem.SelectableUI.Button;
			if (method != null)
			{
				item.sendMessageTarget = menuLogicObject;
				item.SendMessageOnClickMethodName = method;
			}
		}

		static tk2dUIScrollbar Scrollbar(Transform parent, string name, float x, float y)
		{
			GameObject go = Obj(name, parent, x, y);
			// The scrollbar sends no scroll messages until its caller gives it a target and method
			// name, as the options screen does.
			go.AddComponent<tk2dUIItem>().Selectable = tk2dUIItem.SelectableUI.HorizontalScrollbar;
			return go.AddComponent<tk2dUIScrollbar>();
		}

		static tk2dUITextInput TextInput(Transform parent, string name, float x, float y)
		{
			GameObject go = Obj(name, parent, x, y);
			// The item's Selectable marks it as a text input; the input component is returned for
			// MenuLogic's fields.
			go.AddComponent<tk2dUIItem>().Selectable = tk2dUIItem.SelectableUI.TextInput;
			return go.AddComponent<tk2dUITextInput>();
		}

		/// <summary>Sets a serialized field, private or not, as the inspector does.</summary>
		public static void Set(object target, string field, object value)
		{
			// GetField with these flags finds public and private instance fields declared on the
			// type, and public inherited ones, but a private field declared in a base class is not
			// found and ends in the exception below. A null target throws at GetType.
			FieldInfo info = target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (info == null)
				throw new ArgumentException(target.GetType().Name + " has no field " + field);
			// SetValue throws ArgumentException when the value cannot be assigned to the field's
			// type.
			info.SetValue(target, value);
		}
	}
}
