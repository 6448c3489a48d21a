/*
 * Tests scoring, score popups, the level table and the menu stones, driven through Session
 * commands and by reading and setting GameLogic's private state with reflection. StartGame brings
 * a fresh session to a running level. LineUp then freezes the level's gems into a row at a chosen
 * spacing, so the result of a tap can be predicted. ScreenPoint turns a world point on the gems'
 * plane (z = 100) into the screen position the tap command takes. LineUp reads GameLogic.instance,
 * so it must only be called after StartGame.
 */
using System;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

namespace SolbeLix.Tests
{
	/// <summary>The rules play rests on, through the scene's GameLogic.</summary>
	public class PlayTests
	{
		/// <summary>
		/// Reads a non-public instance field by name. If the name is wrong, GetField returns null
		/// and the call fails with a null reference rather than a clear message.
		/// </summary>
		static object Field(object target, string name)
		{
			return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
		}

		static Session StartGame()
		{
			Session s = new Session();
			s.ToMainMenu();
			s.Do("press NewGameButton\nwait 5");
			return s;
		}

		/// <summary>The level's ten gems, held still in a row from x = 20.</summary>
		static void LineUp(float spacing)
		{
			// The stones array must hold at least ten entries, or GetValue throws.
			int count = 10;
			Array stones = (Array)Field(GameLogic.instance, "stones");
			for (int i = 0; i < count; i++)
			{
				object stone = stones.GetValue(i);
				// A zero direction stops each gem drifting, so the row keeps its spacing through
				// the waits that follow.
				stone.GetType().GetField("direction").SetValue(stone, new Vector2(0f, 0f));
				((Transform)stone.GetType().GetField("trans").GetValue(stone)).position = new Vector3(20f + spacing * i, 140f, 100f);
			}
		}

		static Vector3 ScreenPoint(float x, float y)
		{
			// This hierarchy path must match the scene. If it does not, Find returns null and
			// GetComponent throws.
			Camera camera = GameObject.Find("GameCameraCont/GameCameraShake/GameCamera").GetComponent<Camera>();
			return camera.WorldToScreenPoint(new Vector3(x, y, 100f));
		}

		[Fact]
		public void EachLinkOfAChainScoresFiftyMoreAndClearingTheLevelPaysTheBonus()
		{
			using (Session s = StartGame())
			{
				LineUp(10f);
				// Just left of the first gem: each gem is then reached first by its neighbour's
				// explosion, not by the tap's.
				Vector3 tap = ScreenPoint(18f, 140f);
				// Rounded so the command gets whole pixel values, the same form Gems parses from
				// the screen.
				s.Do("tap " + Math.Round(tap.x) + " " + Math.Round(tap.y) + "\nwait 4");
				// 50 + 100 + ... + 500 for the ten links, then 800 + 200 x level 1.
				Assert.Contains("HUD/Score: 0003750", s.Screen());
				// Ten explosions counted against the level-one target of 01.
				Assert.Contains("HUD/ExplosionTXT: 10 / 01", s.Screen());
			}
		}

		[Fact]
		public void ScorePopupsRiseAndGoBackToThePool()
		{
			using (Session s = StartGame())
			{
				// Too far apart for an explosion to reach the next gem.
				LineUp(25f);
				// A tap right on the first gem, at x = 20.
				Vector3 tap = ScreenPoint(20f, 140f);
				s.Do("tap " + Math.Round(tap.x) + " " + Math.Round(tap.y));
				// The pool keeps inactive copies of the popup, so activeSelf picks out the one
				// this tap just spawned.
				Transform popup = GameObject.Find("Pools/Prefabs").transform.Cast<Transform>().First(t => t.name.StartsWith("ScoreTXT") && t.gameObject.activeSelf);
				float y = popup.position.y;
				s.Do("wait 0.5");
				// A rise of about 3 units in 0.5 s, roughly 6 units a second.
				Assert.InRange(popup.position.y - y, 2.9f, 3.1f);
				Assert.Contains("Pools/Prefabs/" + popup.name + ": 50", s.Screen());
				s.Do("wait 2");
				// By 2.5 s in total the popup is inactive again, and show no longer lists it.
				Assert.False(popup.gameObject.activeSelf);
				Assert.DoesNotContain(popup.name, s.Screen());
			}
		}

		[Fact]
		public void TheLevelTableSetsGemsAndTargetsAndSlowsTheGemsPastLevel35()
		{
			using (Session s = StartGame())
			{
				// startLevel is private, so it is called through reflection.
				MethodInfo startLevel = typeof(GameLogic).GetMethod("startLevel", BindingFlags.Instance | BindingFlags.NonPublic);
				PropertyInfo level = typeof(GameLogic).GetProperty("levelNumber");
				// Each row holds a level, its expected gem count and its explosion target; level
				// 25, for example, expects 57 gems and a target of 50.
				foreach (int[] row in new[] { new[] { 4, 16, 5 }, new[] { 25, 57, 50 }, new[] { 36, 60, 59 }, new[] { 40, 60, 59 } })
				{
					// The level number is set before startLevel, so the table is read for that
					// level.
					level.SetValue(GameLogic.instance, row[0]);
					startLevel.Invoke(GameLogic.instance, new object[] { false });
					Transform screen = GameObject.Find("GameCameraCont/GameCameraShake/GameCamera/InGameMenu/NewLevelScreen").transform;
					// The "00" format pads to two digits, so level 4 must show "04".
					Assert.Equal(row[0].ToString("00"), screen.Find("LevelTXT").GetComponent<TextMeshPro>().text);
					Assert.Equal(row[1].ToString("00"), screen.Find("StonesTXT").GetComponent<TextMeshPro>().text);
					Assert.Equal(row[2].ToString("00"), screen.Find("ExplosionTXT").GetComponent<TextMeshPro>().text);
				}
				// Level 40 is five past 35: 27.8 - 5 x 0.2 units a second.
				object stone = ((Array)Field(GameLogic.instance, "stones")).GetValue(0);
				Vector2 direction = (Vector2)stone.GetType().GetField("direction").GetValue(stone);
				// Compared to three decimal places.
				Assert.Equal(26.8f, direction.magnitude, 3);
			}
		}

		[Fact]
		public void MenuStonesBounceInsideTheirBox()
		{
			using (Session s = new Session())
			{
				s.Do("wait 40");
				foreach (Transform stone in GameObject.Find("MenuStones").transform)
				{
					// The box is x = 500 ± 1.76 and y = ± 1.3; after 40 s of bouncing, no stone
					// may be outside it.
					Assert.InRange(stone.position.x, 498.24f, 501.76f);
					Assert.InRange(stone.position.y, -1.3f, 1.3f);
				}
			}
		}
	}
}
