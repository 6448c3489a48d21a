/*
 * Drives the start menu through scripted sessions and checks what each screen shows. Each test
 * opens one or more Sessions, sends command scripts (press, key, stick, click, type, wait, show)
 * through Do, and asserts on the returned screen dump, where a leading "* " marks the focused
 * element. Tests that need state to survive a restart open a second Session on the same temporary
 * prefs file and delete that file in a finally block. The Console helper swaps the process-wide
 * console writer so the pages the game opens can be read back as text.
 */
using System;
using System.IO;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using Xunit;

namespace SolbeLix.Tests
{
	public class MenuTests
	{
		/// <summary>
		/// Builds a unique path in the temp folder from a fresh GUID without dashes; nothing
		/// creates the file here, and File.Delete does not throw when no run wrote it.
		/// </summary>
		static string TempPrefs()
		{
			return Path.Combine(Path.GetTempPath(), "solbelix-" + Guid.NewGuid().ToString("N") + ".prefs");
		}

		/// <summary>
		/// Looks a scene object up by its slash-separated hierarchy path; a wrong path makes
		/// GameObject.Find return null, so the GetComponent call throws and the test fails at once.
		/// </summary>
		static T Find<T>(string path) where T : Component
		{
			return GameObject.Find(path).GetComponent<T>();
		}

		/// <summary>What the game printed to the console (opened pages) while the commands ran.</summary>
		static string Console(Session s, string commands)
		{
			// The writer is saved and put back in finally, so a command that throws still leaves
			// later output going to the real console.
			TextWriter saved = System.Console.Out;
			StringWriter captured = new StringWriter();
			System.Console.SetOut(captured);
			try { s.Do(commands); }
			finally { System.Console.SetOut(saved); }
			return captured.ToString();
		}

		[Fact]
		public void OptionsVolumesMoveWithTheStickAndStartThereNextRun()
		{
			// Both sessions use the same prefs file, which is how the second run sees the levels
			// the first one saved.
			string prefs = TempPrefs();
			try
			{
				using (Session s = new Session(prefs, online: false))
				{
					s.ToMainMenu();
					Assert.Contains("MenuOptions/BtnAccount/Text: Account", s.Do("press RequestOptions\nwait 1\nshow"));
					// A focuses the music bar; the stick moves it, then down to the effects bar.
					Assert.Contains("* StartMenu/MenuOptions/MusicLevel/MusicLabel: Music", s.Do("key JoystickButton0\nshow"));
					// Each stick push is followed by a return to centre, so every pair is one
					// step: two steps left on the music bar, one step down to the effects bar,
					// then one step left there.
					s.Do("stick -1 0\nstick 0 0\nstick -1 0\nstick 0 0\nstick 0 -1\nstick 0 0\nstick -1 0\nstick 0 0");
					// After two steps on music and one on effects the levels read 0.8 and 0.9,
					// compared to three decimal places.
					Assert.Equal(0.8f, MasterAudio.PlaylistMasterVolume, 3);
					Assert.Equal(0.9f, MasterAudio.MasterVolumeLevel, 3);
					Assert.Contains("MenuMain/BtnOptions", s.Do("press ReturnToMainMenu\nwait 1\nshow"));
				}
				using (Session s = new Session(prefs, online: false))
				{
					s.ToMainMenu();
					s.Do("press RequestOptions\nwait 1");
					// On the next run the sliders start at the saved levels, and the playlist
					// volume is applied again without touching any control.
					Assert.Equal(0.8f, Find<tk2dUIScrollbar>("StartMenu/MenuOptions/MusicLevel").Value, 3);
					Assert.Equal(0.9f, Find<tk2dUIScrollbar>("StartMenu/MenuOptions/SFXLevel").Value, 3);
					Assert.Equal(0.8f, MasterAudio.PlaylistMasterVolume, 3);
				}
			}
			finally { File.Delete(prefs); }
		}

		[Fact]
		public void APickedLanguageRelabelsTheScreenMarksItselfAndIsKept()
		{
			string prefs = TempPrefs();
			try
			{
				using (Session s = new Session(prefs, online: false))
				{
					// First start: stick down twice to Español, A picks it and focuses Return.
					Assert.Contains("* StartMenu/MenuLanguages/Content/ES/ButtonGraphic/TextES: Español", s.Do("wait 7\nstick 0 -1\nstick 0 0\nstick 0 -1\nstick 0 0\nshow"));
					// A on the focused language applies it at once: the Return label is already
					// relabelled and focus has moved to it.
					string screen = s.Do("key JoystickButton0\nshow");
					Assert.Contains("* StartMenu/MenuLanguages/BtnReturn/Text: Volver", screen);
					// The picked entry carries the Gradient3 material while the unpicked English
					// entry has none, which is how the list marks the current choice.
					Assert.Equal("Gradient3", Find<TextMeshPro>("StartMenu/MenuLanguages/Content/ES/ButtonGraphic/TextES").fontSharedMaterial.name);
					Assert.Null(Find<TextMeshPro>("StartMenu/MenuLanguages/Content/EN/ButtonGraphic/TextEN").fontSharedMaterial);
					// Walking from the main menu through options and account to the log-in form
					// with empty fields shows the new-account label and the empty-name error, both
					// in the picked language.
					screen = s.Do("press ReturnToMainMenu\nwait 1\npress RequestOptions\nwait 1\npress RequestAccountOptions\nwait 1\npress SolbeLixLogin\nwait 1\nshow");
					Assert.Contains("MenuLogin/BtnNewAccount/Text: Cuenta nueva", screen);
					Assert.Contains("MenuError/Text: Escribe un nombre de usuario.", screen);
					// The Facebook label ends at its icon whatever its width.
					TextMeshPro facebook = Find<TextMeshPro>("StartMenu/MenuLogin/BtnLoginFB/Text");
					Assert.Equal("Conectar con Facebook", facebook.text);
					// The label's x position plus half its mesh width is its right edge; it must
					// land at 0.55 for the longer translated text too, so the right end stays put.
					Assert.Equal(0.55f, facebook.transform.localPosition.x + facebook.mesh.bounds.extents.x, 3);
					// The main-menu label's line break is printed as a literal backslash-n in the
					// dump.
					Assert.Contains("MenuMain/BtnNewGame/Text: Nueva\\npartida", s.Do("press DismissError\nwait 1\npress ReturnToMainMenu\nwait 1\npress ReturnToMainMenu\nwait 1\nshow"));
				}
				using (Session s = new Session(prefs, online: false))
				{
					// A second run on the same prefs brings the language screen up again after the
					// start-up wait, already in the saved language with its entry marked.
					Assert.Contains("MenuLanguages/BtnReturn/Text: Volver", s.Do("wait 7\nshow"));
					Assert.Equal("Gradient3", Find<TextMeshPro>("StartMenu/MenuLanguages/Content/ES/ButtonGraphic/TextES").fontSharedMaterial.name);
					// From the options, back to English.
					string screen = s.Do("press ReturnToMainMenu\nwait 1\npress RequestOptions\nwait 1\npress RequestLanguages\nwait 1\nclick StartMenu/MenuLanguages/Content/EN\nshow");
					Assert.Contains("MenuLanguages/BtnReturn/Text: Return", screen);
					// Clicking EN moves the mark to it and relabels the screen in English.
					Assert.Equal("Gradient3", Find<TextMeshPro>("StartMenu/MenuLanguages/Content/EN/ButtonGraphic/TextEN").fontSharedMaterial.name);
					Assert.Contains("MenuOptions/BtnLanguages/Text: Languages", s.Do("press ReturnToMainMenu\nwait 1\nshow"));
				}
			}
			finally { File.Delete(prefs); }
		}

		[Fact]
		public void TheAccountScreenOfTheOptionsFollowsTheLogInState()
		{
			using (Session s = new Session())
			{
				s.ToMainMenu();
				// Logged out: the log-in screen, and a new account made from it.
				string screen = s.Do("press RequestOptions\nwait 1\npress RequestAccountOptions\nwait 1\nshow");
				Assert.Contains("MenuLogin/BtnNewAccount/Text: New account", screen);
				// The account made from the log-in screen also logs the player in, which the
				// account screen below depends on.
				s.Do("press SolbeLixNewAccount\nwait 1\ntype SolbeLixUsernameNewAcc ana\ntype SolbeLixPasswordNewAcc secret1\npress SolbeLixConfirmNewAccount\nwait 1");
				screen = s.Do("press ReturnToMainMenu\nwait 1\nshow");
				Assert.Contains("MenuOptions/BtnAccount", screen);
				// Logged in: the account screen; logging out returns to the options.
				screen = s.Do("press RequestAccountOptions\nwait 1\nshow");
				Assert.Contains("MenuAccount/Username: ana", screen);
				Assert.Contains("MenuAccount/BtnLogOut/Text: Log out", screen);
				// Logging out from the account screen goes back to the options screen.
				screen = s.Do("press SolbeLixLogOut\nwait 1\nshow");
				Assert.Contains("MenuOptions/BtnAccount", screen);
				// The success messages queue: the second slides in once the first has gone.
				Assert.Contains("MenuSuccess/Text: Your account has been created!", screen);
				// Four seconds later the first message has gone and the second is showing.
				Assert.Contains("MenuSuccess/Text: You are logged out.", s.Do("wait 4\nshow"));
				// Logged out again, the account button leads back to the log-in form.
				Assert.Contains("MenuLogin/BtnLogin", s.Do("press RequestAccountOptions\nwait 1\nshow"));
			}
		}

		[Fact]
		public void OtherGamesListTheDownloadedGamesAndOpenTheirPages()
		{
			string info = Path.GetTempFileName();
			// Two entries keyed by id, each with a display name and page URL; the ids become the
			// child names under Content.
			File.WriteAllText(info, "{\"version\":2,\"games\":{\"NightOrbs\":{\"name\":\"Night Orbs\",\"url\":\"https://games.example/night-orbs/\"},"
				+ "\"Pebbles\":{\"name\":\"Pebbles\",\"url\":\"https://games.example/pebbles/\"}}}");
			try
			{
				using (Session s = new Session())
				{
					s.Server.OtherGamesInfoPath = info;
					s.ToMainMenu();
					// Two steps right move the focus to the second game, which the dump marks with
					// "* " while the first keeps two leading spaces.
					string screen = s.Do("press RequestOtherGames\nwait 1\nstick 1 0\nstick 0 0\nstick 1 0\nstick 0 0\nshow");
					Assert.Contains("  StartMenu/MenuOtherGames/Content/NightOrbs/Name: Night Orbs", screen);
					Assert.Contains("* StartMenu/MenuOtherGames/Content/Pebbles/Name: Pebbles", screen);
					// A on the focused entry and a click on the other each print that game's page
					// as an [OpenURL] line on the captured console.
					Assert.Contains("[OpenURL] https://games.example/pebbles/", Console(s, "key JoystickButton0"));
					Assert.Contains("[OpenURL] https://games.example/night-orbs/", Console(s, "click StartMenu/MenuOtherGames/Content/NightOrbs"));
				}
			}
			finally { File.Delete(info); }
		}

		[Fact]
		public void WithNothingDownloadedOtherGamesListTheShippedFileAlsoFromTheExitScreen()
		{
			// Offline nothing is downloaded, so the list comes from the file shipped with the
			// game; here it is opened through the exit screen's own button.
			using (Session s = new Session(online: false))
			{
				s.ToMainMenu();
				string screen = s.Do("press RequestExit\nwait 1\npress RequestOtherGamesExit\nwait 1.2\nshow");
				Assert.Contains("MenuOtherGames/Content/GemDrift/Name: Gem Drift", screen);
				Assert.Contains("MenuOtherGames/Content/OrbitBlocks/Name: Orbit Blocks", screen);
				// 1.75 apart: the third comes into view as the focus moves to it.
				Assert.DoesNotContain("Star Chain", screen);
				// Three steps right put the focus on the third game; the list scrolls so it is
				// visible and the first one is pushed out of view.
				screen = s.Do("stick 1 0\nstick 0 0\nstick 1 0\nstick 0 0\nstick 1 0\nstick 0 0\nshow");
				Assert.Contains("* StartMenu/MenuOtherGames/Content/StarChain/Name: Star Chain", screen);
				Assert.DoesNotContain("Gem Drift", screen);
			}
		}

		[Fact]
		public void TheRatingPromptComesOnNewGameAndEachAnswerReturnsToTheMenu()
		{
			// Four short runs each add one use to the warm prefs, so the start inside the loop
			// below is the fifth.
			string warm = TempPrefs();
			try
			{
				// The plug-in's rule: five uses.
				for (int run = 0; run < 4; run++)
					using (Session s = new Session(warm, online: false)) s.Do("wait 7");
				foreach (string answer in new[] { "RateYes", "RateNo", "RateRemindLater" })
				{
					string prefs = TempPrefs();
					// Each answer starts from its own copy of the warmed prefs, so one answer's
					// saved choice cannot change what the next one sees.
					File.Copy(warm, prefs);
					try
					{
						using (Session s = new Session(prefs, online: false))
						{
							s.ToMainMenu();
							// No game starts, nor is one reported.
							Assert.DoesNotContain("StartGame", Console(s, "press NewGameButton\nwait 1"));
							string screen = s.Screen();
							Assert.Contains("MenuRate/RateTitle: Rate SolbeLix", screen);
							Assert.Contains("MenuRate/RateDesc: If you enjoy playing SolbeLix", screen);
							Assert.DoesNotContain("[GameCamera]", screen);
							string opened = Console(s, "press " + answer + "\nwait 1");
							// Only RateYes opens the store page; the other two answers must print
							// no such URL.
							Assert.Equal(answer == "RateYes", opened.Contains("[OpenURL] market://details?id=com.example.solbelix"));
							Assert.Contains("MenuMain/BtnNewGame", s.Screen());
							// After any answer, the next New Game press starts a game, and the
							// game camera shows within two seconds.
							Assert.Contains("[GameCamera]", s.Do("press NewGameButton\nwait 2\nshow"));
						}
					}
					finally { File.Delete(prefs); }
				}
			}
			finally { File.Delete(warm); }
		}

		[Fact]
		public void ExitAsksThenFadesMusicAndScreenAndQuits()
		{
			using (Session s = new Session(online: false))
			{
				s.ToMainMenu();
				// Escape on the main menu opens the exit question; No leads back to the main menu.
				Assert.Contains("MenuExit/ExitQuestion: Do you want to leave the game?", s.Do("key Escape\nwait 1\nshow"));
				Assert.Contains("MenuMain/BtnNewGame", s.Do("click StartMenu/MenuExit/BtnNo\nwait 1\nshow"));
				// 0.3 s after Yes, quit has not been requested yet and the music is part way
				// through its fade.
				s.Do("press RequestExit\nwait 1\nclick StartMenu/MenuExit/BtnYes\nwait 0.3");
				Assert.False(EngineHost.QuitRequested);
				Assert.InRange(MasterAudio.PlaylistVolume, 0.01f, 0.99f);
				// By 0.9 s in all the music is silent, the black screen is at least 60% opaque and
				// quit has been requested, so quitting waits for both fades.
				s.Do("wait 0.6");
				Assert.Equal(0f, MasterAudio.PlaylistVolume);
				Assert.True(Find<GUITexture>("BlackScreen").color.a >= 0.6f);
				Assert.True(EngineHost.QuitRequested);
				// Puts the playlist volume back to full with no fade time, since the static
				// MasterAudio level would otherwise stay at zero for tests run after this one.
				MasterAudio.FadeAllPlaylistsToVolume(1f, 0f);
			}
		}

		[Fact]
		public void NewInThisVersionShowsOnceANewVersionAndGoesWithAOrBack()
		{
			string prefs = TempPrefs();
			try
			{
				// Each Session runs with the version set just before it starts, which is how the
				// test moves from one build to the next.
				Application.version = "1.2.0";
				using (Session s = new Session(prefs))
				{
					// An account ends the first starts; the version played is kept.
					s.ToMainMenu();
					s.Do("press RequestSocial\nwait 1\npress SolbeLixNewAccount\nwait 1\ntype SolbeLixUsernameNewAcc bea\ntype SolbeLixPasswordNewAcc pw\npress SolbeLixConfirmNewAccount\nwait 1");
					// Logged out, the next runs try no log-in (whose error would come first).
					s.Do("press SolbeLixLogOut\nwait 1");
				}
				Application.version = "1.2.1";
				using (Session s = new Session(prefs, online: false))
				{
					// A higher version on the next run shows the panel once, with that version in
					// its heading; A closes it.
					Assert.Contains("MenuNewInThisVersion/Text: New in version 1.2.1:", s.Do("wait 7\nshow"));
					Assert.DoesNotContain("MenuNewInThisVersion", s.Do("key JoystickButton0\nwait 1\nshow"));
				}
				// The same version again shows no panel.
				using (Session s = new Session(prefs, online: false))
					Assert.DoesNotContain("MenuNewInThisVersion", s.Do("wait 7\nshow"));
				Application.version = "1.3.0";
				using (Session s = new Session(prefs, online: false))
				{
					// The stick keeps to the panel's OK.
					string screen = s.Do("wait 7\nstick 0 -1\nstick 0 0\nshow");
					// For this version the generic heading appears, and Escape also closes the
					// panel.
					Assert.Contains("MenuNewInThisVersion/Text: New in this version:", screen);
					Assert.Contains("* StartMenu/MenuNewInThisVersion/BtnOK/Text: OK", screen);
					Assert.DoesNotContain("MenuNewInThisVersion", s.Do("key Escape\nwait 1\nshow"));
				}
			}
			finally
			{
				// Puts the version back for the other tests, whatever happened above.
				Application.version = "1.2.1";
				File.Delete(prefs);
			}
		}

		[Fact]
		public void PleaseWaitShowsOnlyWhileARequestOutlastsItsDelay()
		{
			// Opens the buy screen, asks for the 25-point pack and waits 0.2 s, so the purchase is
			// pending when the test completes it.
			const string Buy = "press RequestBuyChainPoints\nwait 1\npress RequestPurchase25CP\nwait 0.2";
			const string Receipt = "{\"json\":\"{}\",\"signature\":\"s\"}";
			// The receipt check answers at once: no panel.
			using (Session s = new Session())
			{
				s.ToMainMenu();
				s.Do(Buy);
				// Completing the purchase starts the receipt check; online it answers within the
				// two seconds and the panel never shows.
				Unibiller.TestCompletePurchase("ChainPoints.25", Receipt);
				Assert.DoesNotContain("Please wait", s.Do("wait 2\nshow"));
			}
			// Its host can't be reached and the check is tried again: the panel after 0.6 s.
			using (Session s = new Session(online: false))
			{
				s.ToMainMenu();
				s.Do(Buy);
				Unibiller.TestCompletePurchase("ChainPoints.25", Receipt);
				// Offline the check fails and is tried again: no panel at 0.4 s, the panel up by
				// 1.0 s.
				Assert.DoesNotContain("Please wait", s.Do("wait 0.4\nshow"));
				Assert.Contains("MenuPleaseWait/Text: Please wait...", s.Do("wait 0.6\nshow"));
				// Clears the purchase still waiting on its check before the session ends.
				Unibiller.clearTransactions();
			}
		}

		[Fact]
		public void AMenuScreenIsWholeInViewAndFadesOutAsItSlidesAway()
		{
			using (Session s = new Session(online: false))
			{
				s.ToMainMenu();
				Transform main = GameObject.Find("StartMenu/MenuMain").transform;
				tk2dSlicedSprite background = Find<tk2dSlicedSprite>("StartMenu/MenuMain/Fade/Background");
				Camera camera = Find<Camera>("MenuCamera");
				// Half the camera's visible width in world units: the orthographic half-height
				// times the aspect ratio.
				float half = camera.orthographicSize * camera.aspect;
				Assert.Equal(1f, background.color.a);
				s.Do("press RequestOptions");
				int ramp = 0;
				while (main.gameObject.activeSelf)
				{
					// How far the menu sits from x = -1.74, measured before the step; the alpha
					// read after the step is checked against it.
					float diff = Mathf.Abs(main.localPosition.x + 1.74f);
					s.Do("wait 0.017");
					// Alpha is 1 while the offset is at most half a width, falls linearly to 0 at
					// a full width, and stays 0 beyond; with half = 2, an offset of 3 gives 1 - (3
					// - 2) / 2 = 0.5.
					float expected = Mathf.Clamp01(1f - (diff - half) / half);
					Assert.Equal(expected, background.color.a, 3);
					// Counts frames caught strictly between opaque and clear.
					if (expected > 0f && expected < 1f)
						ramp++;
				}
				// At least two such frames show the fade is gradual rather than a single jump from
				// 1 to 0.
				Assert.True(ramp >= 2);
				// Once the menu is deactivated its background is fully transparent.
				Assert.Equal(0f, background.color.a);
			}
		}
	}
}
