/*
 * Each test drives the game through a Session that runs scripts of press, click, key, stick, tap,
 * wait and show commands, and then checks the screen dump the session returns. Tests that need
 * stored values use Seeded, which writes a temporary prefs file in an offline session before each
 * Run opens a fresh session on it. Taps that depend on the gems go through Tap: Paths samples gem
 * positions from three screens, Speed and Track extend each gem's path with wall bounces, and Hits
 * simulates chain reactions. With these, a hit picks the most productive gem and a miss picks the
 * grid spot farthest from every path. Miss and PlayTo build on Tap to end a level or to reach a
 * given level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

namespace SolbeLix.Tests
{
	/// <summary>
	/// The in-game flow: game over, retry, pause, leaving the game, power-ups and upgrades in play.
	/// Gems drift, so a tap that must miss (or chain) is chosen by following the gems' paths.
	/// </summary>
	public class InGameTests
	{
		// The explosion at upgrade level 1 on the 1920x1080 screen: radius in pixels, life in seconds.
		const float Radius = 106.4f, Life = 3.304f;

		[Fact]
		public void AMissedLevelShowsTheGameOverPanelAndANewRecordBlinks()
		{
			using (Session s = Started(new Session()))
			{
				s.Do("press NewGameButton\nwait 5");
				// PlayTo returns the screen once level 2 is reached, and its HUD score is the
				// figure the game-over panel must show.
				int score = Score(PlayTo(s, 2, Radius));
				Miss(s);
				string screen = s.Screen();
				Assert.Contains("ScoreTXT: Your score: " + score.ToString("N0"), screen);
				// Chain points earned are the score divided by 1,000 with integer division; for
				// example, 2,345 gives 2.
				Assert.Contains("ChainPointsTXT: / 1,000 = " + score / 1000, screen);
				Assert.Contains("RetryTXT: Retry (3)", screen);
				Assert.Contains("RetryCostTXT: 10", screen);
				Assert.DoesNotContain("NewRecordTXT", screen);
				// The new-record label is absent at first and appears only after a further 2.5 s,
				// so it is checked in two steps.
				Assert.Contains("NewRecordTXT: New record!", s.Do("wait 2.5\nshow"));
			}
		}

		[Fact]
		public void APaidRetryBringsTheSameGemsBackUntilNoRetryIsLeft()
		{
			// The 100 chain points pay for three retries at 10 each, and the 70 left over is
			// checked on the menu.
			using (Seeded prefs = new Seeded(() => ObscuredPrefs.SetInt("ChainPoints", 100)))
			using (Session s = prefs.Run())
			{
				// The gem names and places 1.5 s after New game form the layout that every retry
				// must reproduce.
				Dictionary<string, Vector2> layout = Named(s.Do("press NewGameButton\nwait 1.5\nshow"));
				s.Do("wait 3.5");
				// The Retry label counts down from 3 before each paid retry; after the third
				// retry, the fourth miss offers only Return.
				for (int retries = 3; retries > 0; retries--)
				{
					Miss(s);
					Assert.Contains("RetryTXT: Retry (" + retries + ")", s.Screen());
					SameLayout(layout, Named(s.Do("press RetryGame\nwait 1.5\nshow")));
					s.Do("wait 3.5");
				}
				Miss(s);
				string screen = s.Screen();
				Assert.Contains("ReturnContainer/BtnReturn/Text: Return", screen);
				Assert.DoesNotContain("RetryBtn", screen);
				// 100 minus three retries at 10 leaves 70, shown zero-padded to six digits.
				Assert.Contains("ChainPoints: 000070", s.Do("press GameOverReturn\nwait 2\nshow"));
			}
		}

		[Fact]
		public void AnUnpaidRetryShowsTheErrorAndThePanelComesBack()
		{
			using (Session s = Started(new Session()))
			{
				s.Do("press NewGameButton\nwait 5");
				Miss(s);
				// A fresh session has no chain points, so Retry opens the store with the error.
				string screen = s.Do("press RetryGame\nwait 2\nshow");
				Assert.Contains("MenuError/Text: You don't have enough chain points.", screen);
				Assert.Contains("MenuStore/BtnReturn", screen);
				// JoystickButton0 dismisses the error, and the game-over panel comes back with its
				// retry count unchanged.
				Assert.Contains("RetryTXT: Retry (3)", s.Do("key JoystickButton0\nwait 2\nshow"));
				// Left through the store while the error is up: the error stays behind.
				screen = s.Do("press RetryGame\nwait 2\npress ReturnToMainMenu\nwait 2\nshow");
				Assert.Contains("RetryTXT: Retry (3)", screen);
				// After the pad button, the retry text is the line the dump marks with an
				// asterisk.
				Assert.Matches(@"\* \S+/RetryBtn/RetryTXT", s.Do("key JoystickButton0\nshow"));
				screen = s.Do("press GameOverReturn\nwait 2\nshow");
				Assert.Contains("MenuMain/BtnNewGame", screen);
				Assert.DoesNotContain("MenuError", screen);
			}
		}

		[Fact]
		public void ReturningToTheMenuCreditsTheScoreOnceAndCountsTheGame()
		{
			using (Seeded prefs = new Seeded(() =>
			{
				ObscuredPrefs.SetInt("ChainPoints", 100);
				ObscuredPrefs.SetInt("GamesPlayed", 199);
				// Explosions 20% bigger and longer make the chains to level 5 sure.
				ObscuredPrefs.SetInt("explosionSize", 5);
				ObscuredPrefs.SetInt("explosionTime", 5);
			}))
			{
				string balance;
				using (Session s = prefs.Run())
				{
					s.Do("press NewGameButton\nwait 1.5\npress StartGame\nwait 5");
					PlayTo(s, 5, Radius * 1.2f);
					Miss(s, Radius * 1.2f, Life * 1.2f);
					string screen = s.Screen();
					// 10 + level / 5 * 5; any retry on the way cost 10.
					Assert.Contains("RetryCostTXT: 15", screen);
					// The retries left are read from the label; for example, Retry (2) means one
					// retry at 10 was spent inside PlayTo, so spent is 15 + 10 = 25.
					int spent = 15 + 10 * (3 - int.Parse(Regex.Match(screen, @"Retry \((\d)\)").Groups[1].Value));
					Assert.Equal(5, ObscuredPrefs.GetInt("MaxLevelReached"));
					s.Do("press RetryGame\nwait 5");
					Miss(s, Radius * 1.2f, Life * 1.2f);
					// The chain points on the panel must equal the HUD score over 1,000 and be
					// positive, or the balance check below would show no credit.
					int points = int.Parse(Regex.Match(s.Screen(), @"ChainPointsTXT: / 1,000 = (\d+)").Groups[1].Value);
					Assert.Equal(Score(s.Screen()) / 1000, points);
					Assert.True(points > 0);
					// For example, with spent 25 and points 3 the menu reads ChainPoints: 000078.
					balance = "ChainPoints: " + (100 - spent + points).ToString("000000");
					screen = s.Do("press GameOverReturn\nwait 2\nshow");
					Assert.Contains(balance, screen);
					Assert.Contains("MenuSuccess/Text: You unlocked a new power-up!", screen);
				}
				// A second session on the same file shows the same balance and no unlock message,
				// so neither is repeated on start.
				using (Session s = prefs.Run())
				{
					Assert.Contains(balance, s.Screen());
					Assert.DoesNotContain("MenuSuccess/Text", s.Screen());
				}
			}
		}

		[Fact]
		public void PauseStopsTheExplosionsAndTheGameCanBeLeft()
		{
			using (Session s = Started(new Session()))
			{
				s.Do("press NewGameButton\nwait 5");
				// Unpaused, the missed level ends Life + 1.5 s after the tap.
				Tap(s, false, Radius, Life + 0.5f);
				Assert.Contains("BtnResume/Text: Resume", s.Do("wait 1\nkey Escape\nwait 5\nshow"));
				string screen = s.Do("key Escape\nwait 3\nshow");
				Assert.DoesNotContain("PauseScreen", screen);
				Assert.DoesNotContain("GameOverTXT", screen);
				Assert.Contains("PauseTitle: Pause", s.Do("key Return\nshow"));
				Assert.DoesNotContain("PauseScreen", s.Do("key Return\nshow"));
				Assert.Contains("PauseTitle: Pause", s.Do("press RequestPauseGame\nshow"));
				// The running time after the tap adds up to 1 + 3 + 0.3 = 4.3 s, under Life + 1.5
				// ≈ 4.8 s, so there is no game over yet; 1.5 s more passes that time.
				Assert.DoesNotContain("GameOverTXT", s.Do("press ResumeGame\nwait 0.3\nshow"));
				Assert.Contains("GameOverTXT", s.Do("wait 1.5\nshow"));

				// Left with a new record, which is kept without the game-over panel.
				s.Do("press GameOverReturn\nwait 2\npress NewGameButton\nwait 5");
				// A scoring tap sets the new record that leaving must keep.
				Tap(s, true, Radius, Life);
				s.Do("wait 0.2\npress RequestPauseGame");
				Assert.Contains("LeaveQuestion: Leave this game?", s.Do("press RequestLeaveGame\nshow"));
				Assert.Contains("BtnLeave/Text: Leave game", s.Do("press CancelLeaveGame\nshow"));
				screen = s.Do("press RequestLeaveGame\npress ConfirmLeaveGame\nwait 2\nshow");
				Assert.Contains("MenuMain/BtnNewGame", screen);
				// Once the game is left, the game camera is gone from the dump and nothing has
				// been logged as an error.
				Assert.DoesNotContain("[GameCamera]", screen);
				Assert.Empty(EngineHost.Errors);
			}
		}

		[Fact]
		public void BackStepsThroughEachPauseState()
		{
			using (Session s = Started(new Session()))
			{
				s.Do("press NewGameButton\nwait 5");
				// JoystickButton1 opens and closes the pause screen just as Escape does.
				Assert.Contains("PauseTitle: Pause", s.Do("key JoystickButton1\nshow"));
				Assert.DoesNotContain("PauseScreen", s.Do("key JoystickButton1\nshow"));
				s.Do("key Escape\npress RequestLeaveGame");
				// From the leave question, Back returns to the pause menu, and Back again resumes
				// the game.
				Assert.Contains("PauseTitle: Pause", s.Do("key Escape\nshow"));
				Assert.DoesNotContain("PauseScreen", s.Do("key Escape\nshow"));
				Miss(s);
				// Without the points for a retry: Back dismisses the error, then leaves the game.
				Assert.Contains("MenuError/Text", s.Do("press RetryGame\nwait 2\nshow"));
				Assert.Contains("RetryTXT: Retry (3)", s.Do("key Escape\nwait 2\nshow"));
				Assert.Contains("MenuMain/BtnNewGame", s.Do("key Escape\nwait 2\nshow"));
				// On the main menu, Back opens the exit question, and Back again closes it.
				Assert.Contains("MenuExit/ExitQuestion", s.Do("key Escape\nwait 1.5\nshow"));
				Assert.Contains("MenuMain/BtnNewGame", s.Do("key Escape\nwait 1.5\nshow"));
			}
		}

		[Fact]
		public void ChosenPowerUpsAreChargedAndTakeEffectInPlay()
		{
			using (Seeded prefs = new Seeded(() =>
			{
				ObscuredPrefs.SetInt("ChainPoints", 1000);
				// These power-ups are seeded as unlocked, so all four toggles can be chosen.
				foreach (string key in new[] { "PowerUpDoubleExplosion", "PowerUpQuickerGems", "PowerUpExplosionTime", "PowerUpLessGems" })
					ObscuredPrefs.SetBool(key, true);
			}))
			using (Session s = prefs.Run())
			{
				Assert.Contains("Cost: 0", s.Do("press NewGameButton\nwait 1.5\nshow"));
				// Each power-up's hint: a touch on its button, or the pad from the power-up up to it.
				Assert.Contains("ExplanationText: Explosion time: your first", s.Do("click StartMenu/MenuPowerUps/HintPU3\nwait 1\nshow"));
				Assert.Contains("ExplanationText: Double explosion: you get a second tap once per game.", s.Do("stick 1 0\nstick 0 0\nstick 0 1\nstick 0 0\nkey JoystickButton0\nwait 1\nshow"));
				// The cost rises with each choice, to 1500 for all four, which is more than the
				// balance of 1000.
				Assert.Contains("Cost: 100", s.Do("press ToggleEnablePU1\nshow"));
				Assert.Contains("Cost: 300", s.Do("press ToggleEnablePU2\nshow"));
				Assert.Contains("Cost: 700", s.Do("press ToggleEnablePU3\nshow"));
				Assert.Contains("Cost: 1500", s.Do("press ToggleEnablePU4\nshow"));
				string screen = s.Do("press StartGame\nwait 1.5\nshow");
				Assert.Contains("You don't have enough chain points for these power-ups.", screen);
				Assert.Contains("MenuStore/BtnReturn", screen);
				s.Do("press DismissError\nwait 1\npress ReturnToMainMenu\nwait 1.5\npress ToggleEnablePU3");
				// Second shot, quicker gems (216 px/s times 1.05), one gem less.
				screen = s.Do("press StartGame\nwait 5\nshow");
				Assert.Contains("HUD/ExplosionTXT: 00 / 00", screen);
				Dictionary<string, Vector2> before = Named(screen), after = Named(s.Do("wait 1\nshow"));
				// In 1 s the fastest gem moves 216 × 1.05 ≈ 227 px, checked within 6 px either
				// way.
				Assert.InRange(after.Max(g => Dist(g.Value, before[g.Key])), 221f, 233f);
				Tap(s, false, Radius, Life);
				s.Do("wait 0.3");
				Vector2 gem = s.Gems()[0];
				// The first shot misses; the second, on a gem 0.3 s later, must score, which only
				// the double explosion allows.
				Assert.DoesNotContain("Score: 0000000", s.Do("tap " + gem.x + " " + gem.y + "\nwait 0.1\nshow"));
				// 1000 minus the 700 charged leaves 300, to which the score over 1,000 is added on
				// leaving.
				int balance = 300 + Score(s.Do("wait 0.5\npress RequestPauseGame\nshow")) / 1000;
				screen = s.Do("press RequestLeaveGame\npress ConfirmLeaveGame\nwait 2\nshow");
				Assert.Contains("ChainPoints: " + balance.ToString("000000"), screen);

				// The last choice comes back; then the longer first explosion alone.
				Assert.Contains("Cost: 700", s.Do("press NewGameButton\nwait 1.5\nshow"));
				// Toggling 1, 2 and 4 off and 3 on leaves only the longer explosion.
				s.Do("press ToggleEnablePU1\npress ToggleEnablePU2\npress ToggleEnablePU4\npress ToggleEnablePU3\npress StartGame\nwait 5");
				// The panel comes about 1.5 s after the lengthened explosion ends, measured from
				// the tap.
				Assert.InRange(Miss(s, Radius, Life * 1.5f), Life * 1.5f + 1.45f, Life * 1.5f + 1.65f);
				// The missed tap earns nothing, so the balance on return is lower by exactly this
				// game's charge of 100.
				Assert.Contains("ChainPoints: " + (balance - 100).ToString("000000"), s.Do("press GameOverReturn\nwait 2\nshow"));
				Assert.Empty(EngineHost.Errors);
			}
		}

		[Fact]
		public void UpgradesAreChargedAndMakeExplosionsBiggerAndLonger()
		{
			using (Seeded prefs = new Seeded(() => ObscuredPrefs.SetInt("ChainPoints", 2000)))
			using (Session s = prefs.Run())
			{
				string screen = s.Do("press RequestUpgradeMenu\nwait 1.5\nshow");
				Assert.Contains("priceUpgradeSize: 10", screen);
				Assert.Contains("priceUpgradeTime: 12", screen);
				// Each purchase raises that upgrade's next price tenfold.
				screen = s.Do("press UpgradeExplosionSize\npress UpgradeExplosionTime\nshow");
				Assert.Contains("priceUpgradeSize: 100", screen);
				Assert.Contains("priceUpgradeTime: 120", screen);
				screen = s.Do("press UpgradeExplosionSize\npress UpgradeExplosionTime\nshow");
				Assert.Contains("priceUpgradeSize: 1,000", screen);
				Assert.Contains("priceUpgradeTime: 1,200", screen);
				// 2000 − (10 + 12 + 100 + 120) = 1758.
				Assert.Contains("ChainPoints: 001758", screen);
				// Level 3 of each: 10% bigger and 10% longer.
				s.Do("press ReturnToMainMenu\nwait 1.5\npress NewGameButton\nwait 5");
				Assert.InRange(Miss(s, Radius * 1.1f, Life * 1.1f), Life * 1.1f + 1.45f, Life * 1.1f + 1.65f);
				// The pooled white explosion prefab's start size is its base value scaled by the
				// same 1.1.
				ParticleSystem explosion = GameObject.Find("Pools/Prefabs").transform.Cast<Transform>()
					.Single(t => t.name.StartsWith("ExplosionWhite")).GetComponent<ParticleSystem>();
				Assert.Equal(0.48f * 14.5f * 1.1f, explosion.startSize, 3);
			}
		}

		[Fact]
		public void TheSecondShotPunchesTheCamera()
		{
			using (Seeded prefs = new Seeded(() =>
			{
				ObscuredPrefs.SetInt("ChainPoints", 100);
				ObscuredPrefs.SetBool("PowerUpDoubleExplosion", true);
			}))
			using (Session s = prefs.Run())
			{
				s.Do("press NewGameButton\nwait 1.5\npress ToggleEnablePU1\npress StartGame\nwait 5");
				Transform shake = GameObject.Find("GameCameraCont/GameCameraShake").transform;
				// Two shots clear of the gems: only the second moves the camera, along z.
				float[] highest = new float[2];
				for (int shot = 0; shot < 2; shot++)
				{
					Tap(s, false, Radius, Life);
					// Twenty frames of about 1/60 s after each shot sample the camera offset,
					// keeping the largest absolute z.
					for (int frame = 0; frame < 20; frame++)
					{
						s.Do("wait 0.017");
						highest[shot] = Math.Max(highest[shot], Math.Abs(shake.localPosition.z));
					}
				}
				Assert.Equal(0f, highest[0]);
				Assert.InRange(highest[1], 2f, 4f);
			}
		}

		[Fact]
		public void BothUpgradesAtFiveShowTheirBonusAndNoPurchaseRow()
		{
			using (Seeded prefs = new Seeded(() =>
			{
				ObscuredPrefs.SetInt("explosionSize", 5);
				ObscuredPrefs.SetInt("explosionTime", 5);
			}))
			using (Session s = prefs.Run())
			{
				string screen = s.Do("press RequestUpgradeMenu\nwait 1.5\nshow");
				Assert.Contains("levelUpgradeSize: 5 (+ 20%)", screen);
				Assert.Contains("levelUpgradeTime: 5 (+ 20%)", screen);
				Assert.Contains("upgradeUpgradeTime: MAX", screen);
				// At the top level, neither a price nor an upgrade button is listed.
				Assert.DoesNotContain("txtPrice", screen);
				Assert.DoesNotContain("BtnUpgradeSize", screen);
			}
		}

		[Fact]
		public void AValueEditedOutsideTheGameDropsTheBalance()
		{
			using (Seeded prefs = new Seeded(() =>
			{
				ObscuredPrefs.SetInt("ChainPoints", 500);
				ObscuredPrefs.SetInt("GamesPlayed", 3);
			}))
			{
				using (Session s = prefs.Run())
					Assert.Contains("ChainPoints: 000500", s.Screen());
				// Another value's digit changed, its check left as it was.
				string text = File.ReadAllText(prefs.File);
				// The pattern keeps the key, the string tag and the i: prefix and stops at the
				// next colon, so only the stored value text changes.
				File.WriteAllText(prefs.File, Regex.Replace(text, "(\"GamesPlayed\":\\s*\\[\\s*\"string\",\\s*\"i:)[^:]+", "${1}dg=="));
				using (Session s = prefs.Run())
					Assert.Contains("ChainPoints: 000000", s.Screen());
			}
		}

		static Session Started(Session s)
		{
			// Every test that uses this starts on the main menu.
			s.ToMainMenu();
			return s;
		}

		/// <summary>A prefs file past the first start holding what seed stored in a run before.</summary>
		sealed class Seeded : IDisposable
		{
			/// <summary>
			/// A new temporary path for each instance keeps tests from sharing stored values.
			/// </summary>
			public readonly string File = Path.Combine(Path.GetTempPath(), "solbelix-" + Guid.NewGuid().ToString("N") + ".prefs");

			public Seeded(Action seed)
			{
				// Seeding runs offline; the first-start flag and the current version are stored so
				// the file reads as past the first start.
				using (new Session(prefsFile: File, online: false))
				{
					ObscuredPrefs.SetBool("GameFirstStart", false);
					ObscuredPrefs.SetString("LastVersionPlayed", Application.version);
					// seed runs while the session is open, so its writes land in this file.
					seed();
				}
			}

			public Session Run()
			{
				// Each Run opens a new session on the same file, so values written by one run are
				// read by the next.
				return Started(new Session(prefsFile: File));
			}

			public void Dispose()
			{
				System.IO.File.Delete(File);
			}
		}

		static Dictionary<string, Vector2> Named(string screen)
		{
			// Names come from lines such as gem NAME at x y; ToDictionary throws if two gems share
			// a name.
			return Regex.Matches(screen, @"gem (\S+) at (-?\d+) (-?\d+)").ToDictionary(m => m.Groups[1].Value,
				m => new Vector2(float.Parse(m.Groups[2].Value), float.Parse(m.Groups[3].Value)));
		}

		static float Dist(Vector2 a, Vector2 b)
		{
			return (a - b).magnitude;
		}

		static int Score(string screen)
		{
			return int.Parse(Regex.Match(screen, @"HUD/Score: (\d+)").Groups[1].Value);
		}

		/// <summary>Each gem has one of its colour (the prefab's digit) within 25 pixels in the other look.</summary>
		static void SameLayout(Dictionary<string, Vector2> a, Dictionary<string, Vector2> b)
		{
			// The counts must match first; then each gem in a needs a gem of the same colour near
			// it in b, though one gem in b may serve several in a.
			Assert.Equal(a.Count, b.Count);
			foreach (KeyValuePair<string, Vector2> g in a)
				Assert.Contains(b, h => h.Key[5] == g.Key[5] && Dist(h.Value, g.Value) < 25f);
		}

		/// <summary>
		/// Taps the gem whose explosion sets off the most along the gems' paths (hit), or the spot
		/// that stays farthest from them for `life` seconds (a miss, asserted clear by 30 pixels).
		/// </summary>
		static void Tap(Session s, bool hit, float radius, float life)
		{
			// A miss may look up to 21 times, each costing the 1 s that Paths waits plus 0.3 s,
			// before the assertion fails.
			for (int attempt = 0; ; attempt++)
			{
				List<Vector2[]> paths = Paths(s, life);
				List<Vector2> spots = new List<Vector2>();
				// The candidate miss spots form a 60 px grid, x from 60 to 1860 and y from 60 to
				// 840.
				for (int x = 60; x < 1880; x += 60)
					for (int y = 60; y < 900; y += 60)
						spots.Add(new Vector2(x, y));
				// A hit considers only the gems' current places, ranked by a simulated chain with
				// a radius 15 px smaller as a margin.
				Vector2 best = hit
					? paths.Select(path => path[0]).OrderByDescending(p => Hits(paths, p, radius - 15f)).First()
					: spots.OrderByDescending(p => paths.Min(path => path.Min(q => Dist(p, q)))).First();
				// Only a miss needs clearance: radius + 30 px from every predicted place, which is
				// 136.4 px at level 1.
				if (hit || paths.Min(path => path.Min(q => Dist(best, q))) > radius + 30f)
				{
					s.Do("tap " + best.x + " " + best.y);
					return;
				}
				Assert.True(attempt < 20, "no spot clear of the gems");
				s.Do("wait 0.3");
			}
		}

		/// <summary>
		/// Each gem's coming places, from three looks 0.5 s apart: per axis, two like steps give the
		/// speed; else the gem bounced in the shorter step, and the other gives speed and way.
		/// </summary>
		static List<Vector2[]> Paths(Session s, float seconds)
		{
			// The three looks take 1 s; paths start from the last look, c, so a gem in c that is
			// missing from a or b throws.
			Dictionary<string, Vector2> a = Named(s.Screen()), b = Named(s.Do("wait 0.5\nshow")), c = Named(s.Do("wait 0.5\nshow"));
			return c.Select(g =>
			{
				// d1 and d2 are displacements over 0.5 s, which Speed turns into pixels per
				// second.
				Vector2 d1 = b[g.Key] - a[g.Key], d2 = g.Value - b[g.Key];
				return Track(g.Value, new Vector2(Speed(d1.x, d2.x), Speed(d1.y, d2.y)), seconds);
			}).ToList();
		}

		static float Speed(float d1, float d2)
		{
			// For example, steps of 100 and 102 differ by at most 3, giving 202 px/s; steps of 100
			// and -40 mean a bounce, and the longer step gives -200.
			if (Math.Abs(d1 - d2) <= 3f)
				return d1 + d2;
			return Math.Abs(d2) >= Math.Abs(d1) ? d2 * 2f : -d1 * 2f;
		}

		/// <summary>A gem's places every frame, put back on a wall it crosses as the game does.</summary>
		static Vector2[] Track(Vector2 p, Vector2 v, float seconds)
		{
			// There are 60 places per second; for example, the 3.804 s a Miss passes gives 228
			// frames.
			Vector2[] path = new Vector2[(int)(seconds * 60f)];
			for (int i = 0; i < path.Length; i++)
			{
				path[i] = p;
				p += v / 60f;
				// Crossing x at 17 or 1903 clamps the position and reverses that velocity, as
				// crossing y at 22 or 929 does, so the path reflects instead of leaving the field.
				if (p.x < 17 || p.x > 1903)
				{
					p.x = Math.Clamp(p.x, 17f, 1903f);
					v.x = -v.x;
				}
				if (p.y < 22 || p.y > 929)
				{
					p.y = Math.Clamp(p.y, 22f, 929f);
					v.y = -v.y;
				}
			}
			return path;
		}

		/// <summary>How many gems a tap at p sets off, each hit exploding in turn.</summary>
		static int Hits(List<Vector2[]> paths, Vector2 p, float radius)
		{
			// Each explosion keeps its place in x and y and its start frame in z; z drops out when
			// it is converted to the Vector2 that Dist takes.
			List<Vector3> explosions = new List<Vector3> { new Vector3(p.x, p.y, 0) };
			bool[] hit = new bool[paths.Count];
			for (int t = 0; t < paths[0].Length; t++)
			{
				// An explosion added in this frame is reached later in the same loop, at age 0.
				for (int e = 0; e < explosions.Count; e++)
				{
					float age = (t - explosions[e].z) / 60f;
					// The radius grows from 16% to full over 0.3 s and is zero after Life; for
					// example, at 0.15 s it is 58% of the full radius.
					float r = age > Life ? 0f : radius * Math.Min(1f, 0.16f + 0.84f * age / 0.3f);
					for (int g = 0; g < paths.Count; g++)
					{
						if (!hit[g] && Dist(paths[g][t], explosions[e]) <= r)
						{
							hit[g] = true;
							explosions.Add(new Vector3(paths[g][t].x, paths[g][t].y, t));
						}
					}
				}
			}
			return hit.Count(h => h);
		}

		/// <summary>Misses the level on purpose; returns the seconds from the tap to the game-over panel.</summary>
		static float Miss(Session s, float radius = Radius, float life = Life)
		{
			// The tap stays clear for half a second past the explosion life; polling in steps of
			// 0.05 s for up to 15 s times the game over.
			Tap(s, false, radius, life + 0.5f);
			for (float t = 0.05f; t < 15f; t += 0.05f)
			{
				if (s.Do("wait 0.05\nshow").Contains("GameOverScreen/Center/GameOverTXT"))
					return t;
			}
			throw new Exception("no game over");
		}

		/// <summary>Plays the best taps (retrying a chain that falls short) until the HUD shows the level.</summary>
		static string PlayTo(Session s, int level, float radius)
		{
			string screen = s.Screen();
			while (!screen.Contains("HUD/Level: " + level.ToString("00")))
			{
				// The current level label is kept so the loop can wait until it changes.
				string current = Regex.Match(screen, @"HUD/Level: \d+").Value;
				// Hit taps look 6 s ahead along the paths.
				Tap(s, true, radius, 6f);
				// Polls of 0.5 s, at most 60 of them (30 s), run until the level label changes or
				// the game ends.
				for (int i = 0; i < 60 && screen.Contains(current) && !screen.Contains("GameOverTXT"); i++)
					screen = s.Do("wait 0.5\nshow");
				// A chain that falls short is retried with 2.7 s to settle; otherwise 1.5 s lets
				// the next level start.
				screen = s.Do((screen.Contains("GameOverTXT") ? "press RetryGame\nwait 2.7" : "wait 1.5") + "\nshow");
			}
			return screen;
		}
	}
}
