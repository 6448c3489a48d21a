/*
 * Tests the start-up flow and a first level through Session: the splash and the language screen,
 * menu focus moved by stick and button, and a tap that starts a chain and clears level one. Each
 * test builds its own Session with a fresh prefs file, which is the first-start case that brings
 * up the language screen.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace SolbeLix.Tests
{
	public class StartTests
	{
		[Fact]
		public void SplashFadesIntoTheLanguageScreenOnAFirstStart()
		{
			using (Session s = new Session())
			{
				// At 4 s the splash is still up, so the language screen must not be listed yet.
				s.Do("wait 4");
				Assert.DoesNotContain("MenuLanguages", s.Screen());
				// By 7 s both the start menu and the language screen show, and a fresh prefs file
				// gives a zero balance.
				string screen = s.Do("wait 3\nshow");
				Assert.Contains("StartMenu/ChainPointsBar/ChainPoints: 000000", screen);
				Assert.Contains("MenuLanguages/Content/EN/ButtonGraphic/TextEN: English", screen);
				screen = s.Do("press ReturnToMainMenu\nwait 1\nshow");
				// The escaped backslash matches the literal \n that show prints for the button's
				// line break.
				Assert.Contains("MenuMain/BtnNewGame/Text: New\\ngame", screen);
				Assert.DoesNotContain("MenuLanguages", screen);
			}
			// A key ends the splash before its 5 s.
			using (Session s = new Session())
			{
				// A key at 1 s, then 2 s more: the language screen is up by 3 s instead of 7.
				Assert.Contains("TextEN: English", s.Do("wait 1\nkey Return\nwait 2\nshow"));
			}
		}

		[Fact]
		public void StickMovesTheFocusAndTheAButtonPressesIt()
		{
			using (Session s = new Session())
			{
				s.ToMainMenu();
				// The stick goes back to centre between pushes. Two downward pushes put the focus
				// on BtnUpgrades, which show marks with an asterisk.
				string screen = s.Do("stick 0 -1\nstick 0 0\nstick 0 -1\nstick 0 0\nshow");
				Assert.Contains("* StartMenu/MenuMain/BtnUpgrades/Text", screen);
				// JoystickButton0 presses the focused button and opens the upgrades menu.
				screen = s.Do("key JoystickButton0\nwait 1\nshow");
				Assert.Contains("MenuUpgrades/priceUpgradeSize: 10", screen);
			}
		}

		[Fact]
		public void ATapOnAGemChainsAndPassesTheLevel()
		{
			using (Session s = new Session())
			{
				s.ToMainMenu();
				string screen = s.Do("press NewGameButton\nwait 5\nshow");
				Assert.Contains("HUD/ExplosionTXT: 00 / 01", screen);
				Assert.Equal(10, s.Gems().Length);
				// Outside the field nothing starts.
				s.Do("tap 5 1075\nwait 0.5");
				Assert.Contains("HUD/Score: 0000000", s.Screen());
				// The gem farthest from the others, so the tap's first frame reaches it alone.
				Vector2[] gems = s.Gems();
				// For each gem this finds the distance to its nearest neighbour, then takes the
				// gem whose nearest neighbour is farthest away.
				Vector2 gem = gems.OrderByDescending(g => gems.Where(o => o != g).Min(o => (g - o).magnitude)).First();
				// 0.05 s is short enough that only the tapped gem's first link of 50 has scored.
				s.Do("tap " + gem.x + " " + gem.y + "\nwait 0.05");
				screen = s.Screen();
				Assert.Contains("HUD/Score: 0000050", screen);
				Assert.Contains("HUD/ExplosionTXT: 01 / 01", screen);
				// The chain may reach more gems; the level ends 1.5 s after its last explosion.
				for (int i = 0; i < 80 && !screen.Contains("NewLevelScreen/LevelTXT: 02"); i++)
					screen = s.Do("wait 0.5\nshow");
				Assert.Contains("NewLevelScreen/LevelTXT: 02", screen);
				// Level 2 starts with 12 gems, and Gems must find all of them.
				Assert.Contains("NewLevelScreen/StonesTXT: 12", screen);
				Assert.Equal(12, s.Gems().Length);
			}
		}
	}
}
