/*
 * Handles gamepad navigation of the paused menus, HUD fades, the new-level banner and the power-up
 * flow from unlock to purchase to in-game icons. Vertical input goes to PressY, which moves focus
 * to the nearest selectable item in that direction and wraps to the far end when none is found.
 * The A button is routed to open dialogs, the focused item or PressY. Power-up state is kept in
 * shared fields: the *Available flags are saved in ObscuredPrefs by UpdatePowerUpsAvailable, while
 * the per-game flags are set by NewGameButton and the ToggleEnablePU methods, and
 * UpdateEnabledPowerUps redraws the menu from both. StartGame charges ChainPoints through
 * ChargePowerUps before DoStartNewGame swaps cameras, places the icons and hands control to
 * GameLogic.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using DarkTonic.MasterAudio;
using System.Collections;
using TMPro;
using UnityEngine;

namespace SolbeLix
{
	public partial class MenuLogic : MonoBehaviour
	{
		/// <summary>
		/// A positive sign moves focus up (toward larger y) and a negative sign moves it down. When
		/// a vertical scrollbar has focus, the input scrolls it instead of moving focus. Input is
		/// acted on only while ControlLogic's padRepeat is exactly 0 or above 0.8, so values in
		/// between are ignored.
		/// </summary>
		public void PressY(float sign)
		{
			if (ActiveUIITem != null && ActiveUIITem.Selectable == tk2dUIItem.SelectableUI.VerticalScrollbar)
			{
				if (ControlLogic.instance.padRepeat == 0f || ControlLogic.instance.padRepeat > 0.8f)
				{
				if (sign > 0f)
				{
					ActiveUIITem.transform.GetComponent<tk2dUIScrollbar>().ScrollUpFixed();
				}
				else
				{
					ActiveUIITem.transform.GetComponent<tk2dUIScrollbar>().ScrollDownFixed();
				}
				}
			}
			else if (paused || gamepaused)
			{
				if (ControlLogic.instance.padRepeat == 0f || ControlLogic.instance.padRepeat > 0.8f)
				{
				if (!loadingMenu && !menuTransition && ActiveMenu != null)
				{
					float currentPos;
					float distance;
					float bestDistance;
					tk2dUIItem candidate;
					// GetComponentsInChildren skips inactive objects by default, so hidden items
					// are never candidates.
					tk2dUIItem[] items = ActiveMenu.GetComponentsInChildren<tk2dUIItem>();
					candidate = null;
					// An open error or what's-new dialog pins focus to its BtnOK whatever the
					// direction. The click sound plays only when focus actually changes.
					if (showingError)
					{
						candidate = MenuError.Find("BtnOK").GetComponent<tk2dUIItem>();
						if (ActiveUIITem != candidate)
						{
							MasterAudio.PlaySoundAndForget("Click");
							if (ActiveUIITem != null) ActiveUIITem.Exit();
							ActiveUIITem = candidate;
							ActiveUIITem.Select();
						}
					}
					else if (showingNewInThisVersion)
					{
						candidate = MenuNewInThisVersion.Find("BtnOK").GetComponent<tk2dUIItem>();
						if (ActiveUIITem != candidate)
						{
							MasterAudio.PlaySoundAndForget("Click");
							if (ActiveUIITem != null) ActiveUIITem.Exit();
							ActiveUIITem = candidate;
							ActiveUIITem.Select();
						}
					}
					else if (ActiveUIITem != null)
					{
						currentPos = ActiveUIITem.transform.position.y;
						bestDistance = 9999999f;
						foreach (tk2dUIItem uiitem in items)
						{
							if (uiitem != ActiveUIITem && uiitem.Selectable != tk2dUIItem.SelectableUI.None)
							{
								// Items pass only if they lie in the move direction (positive
								// score), and then the horizontal gap is added with weight 4 so
								// items in the same column win. Example with the current item at
								// (0,0) moving up: an item at (0,1) scores 1, while one at
								// (0.5,0.6) scores 0.6+2=2.6, so the first is chosen.
								distance = (uiitem.transform.position.y - currentPos) * sign;
								if (distance > 0f)
								{
									distance += Mathf.Abs(ActiveUIITem.transform.position.x - uiitem.transform.position.x) * 4f;
									if (distance < bestDistance)
									{
										candidate = uiitem;
										bestDistance = distance;
									}
								}
							}
						}
						if (candidate != null)
						{
							MasterAudio.PlaySoundAndForget("Click");
							ActiveUIITem.Exit();
							ActiveUIITem = candidate;
							ActiveUIITem.Select();
						}
					}
					// This pass runs when nothing lies in the move direction or no item had focus;
					// a dialog's BtnOK leaves candidate set, so it is skipped then. Moving up with
					// sign 1, the score (y-9999) is smallest for the lowest item, so focus wraps
					// to the bottom. Moving down with sign -1, the score 9999-y is smallest for
					// the highest item, so focus wraps to the top.
					if (candidate == null)
					{
						bestDistance = 9999999f;
						candidate = null;
						foreach (tk2dUIItem uiitem in items)
						{
							if (uiitem != ActiveUIITem && uiitem.Selectable != tk2dUIItem.SelectableUI.None)
							{
								distance = (uiitem.transform.position.y - 9999f) * sign;
								if (distance < bestDistance)
								{
									candidate = uiitem;
									bestDistance = distance;
								}
							}
						}
						if (candidate != null)
						{
							MasterAudio.PlaySoundAndForget("Click");
							if (ActiveUIITem != null)
							{
								ActiveUIITem.Exit();
							}
							ActiveUIITem = candidate;
							ActiveUIITem.Select();
						}
					}
					// On the languages list, the scroll area follows the newly focused entry using
					// its local y. The WithoutEvent call moves the area without firing its scroll
					// callbacks.
					if (ActiveMenu == LanguagesScreen && ActiveUIITem != null && ActiveUIITem.Selectable == tk2dUIItem.SelectableUI.Image)
					{
						currentPos = -ActiveUIITem.transform.localPosition.y - 0.0477746f;
						LanguagesScreen.GetComponent<tk2dUIScrollableArea>().SetScrollPercentWithoutEvent(currentPos / 7.5078874f);
					}
					// The same follow-scroll runs horizontally for the OtherSolbeLix list. The
					// divisor grows by 1.75 for each entry counted in otherSolbeLixCount.
					if (ActiveMenu == OtherSolbeLix && ActiveUIITem != null && ActiveUIITem.Selectable == tk2dUIItem.SelectableUI.OtherGames)
					{
						currentPos = ActiveUIITem.transform.localPosition.x - 0.7946167f;
						OtherSolbeLix.GetComponent<tk2dUIScrollableArea>().SetScrollPercentWithoutEvent(currentPos / (-2.35f + otherSolbeLixCount * 1.75f));
					}
				}
				}
			}
		}

		/// <summary>
		/// Nothing happens during a menu transition. Otherwise the order of priority is: error
		/// dialog, what's-new dialog, focused item, and finally, with no focus, a downward PressY
		/// that through the fallback pass focuses the top-most selectable item.
		/// </summary>
		public void AButtonPressed()
		{
			if (menuTransition == false)
			{
			if (showingError)
			{
				StartCoroutine(DismissError());
			}
			else if (showingNewInThisVersion)
			{
				StartCoroutine(DismissNewInThisVersion());
			}
			else if (ActiveUIITem != null)
			{
				PressButton();
			}
			else if (paused || gamepaused)
			{
				PressY(-1f);
			}
			}
		}

		/// <summary>
		/// The focused item is released as if tapped. On the languages screen, picking a language
		/// moves focus to BtnReturn.
		/// </summary>
		private void PressButton()
		{
			if (ActiveUIITem != null)
			{
				if (ActiveMenu == LanguagesScreen && ActiveUIITem != null && ActiveUIITem.Selectable == tk2dUIItem.SelectableUI.Image)
				{
					ActiveUIITem.Release();
					ActiveUIITem = LanguagesScreen.Find("BtnReturn").GetComponent<tk2dUIItem>();
					ActiveUIITem.Select();
				}
				else
				{
					ActiveUIITem.Release();
					// ActiveUIITem is checked for null again after Release, and text input items
					// are left without a re-selection.
					if (ActiveUIITem != null && ActiveUIITem.Selectable != tk2dUIItem.SelectableUI.TextInput)
					{
						ActiveUIITem.Select();
					}
				}
			}
		}

		/// <summary>
		/// The menu stones animate only while the game is paused in the menus, and never during
		/// play.
		/// </summary>
		private void Update()
		{
			if (paused == true)
				moveMenuStones();
		}

		/// <summary>
		/// The fade starts from hudBottom's current alpha and loses Time.deltaTime each frame, so a
		/// fade from 1 lasts about one second and a fade from 0.5 about half that. The PU1 icon
		/// keeps its tint and scales its own starting alpha, so a greyed icon with alpha 100/255
		/// fades in proportion.
		/// </summary>
		private IEnumerator HUDHide()
		{
			float alpha = hudBottom.color.a;
			float prevPU1alpha = hudIconPU1.color.a;
			Color color;
			while (alpha > 0f)
			{
				yield return null;
				alpha -= Time.deltaTime;
				color = new Color(1f, 1f, 1f, alpha);
				hudBottom.color = color;
				hudCenter.color = color;
				hudExplosions.color = color;
				hudLeft.color = color;
				hudLevel.color = color;
				hudRight.color = color;
				hudScore.color = color;
				hudExplosionsIcon.color = color;
				hudIconPU2.color = color;
				hudIconPU3.color = color;
				hudIconPU4.color = color;
				hudIconPU1.color = new Color(hudIconPU1.color.r, hudIconPU1.color.g, hudIconPU1.color.b, alpha * prevPU1alpha);
			}
			// The last loop step can leave alpha below zero, so every element is pinned to exactly
			// 0. The PU1 icon is reset to white here as well.
			color = new Color(1f, 1f, 1f, 0f);
			hudBottom.color = color;
			hudCenter.color = color;
			hudExplosions.color = color;
			hudLeft.color = color;
			hudLevel.color = color;
			hudRight.color = color;
			hudScore.color = color;
			hudExplosionsIcon.color = color;
			hudIconPU1.color = color;
			hudIconPU2.color = color;
			hudIconPU3.color = color;
			hudIconPU4.color = color;
		}

		/// <summary>
		/// Snaps the whole HUD to opaque white, which also clears the used tint on the PU1 icon.
		/// </summary>
		private void HUDShow()
		{
			Color color = Color.white;
			hudBottom.color = color;
			hudCenter.color = color;
			hudExplosions.color = color;
			hudLeft.color = color;
			hudLevel.color = color;
			hudRight.color = color;
			hudScore.color = color;
			hudExplosionsIcon.color = color;
			hudIconPU1.color = color;
			hudIconPU2.color = color;
			hudIconPU3.color = color;
			hudIconPU4.color = color;
		}

		/// <summary>
		/// The banner slides right at 1250 units per second until x reaches 0, holds for 3 seconds,
		/// then slides on to 250. Afterwards it is parked at -250 for the next level, so the slide
		/// in from -250 takes about 0.2 seconds.
		/// </summary>
		public IEnumerator ShowNewLevelScreen()
		{
			while (NewLevelScreen.localPosition.x < 0f)
			{
				NewLevelScreen.Translate(new Vector3(1250f * Time.deltaTime, 0f, 0f));
				yield return null;
			}
			NewLevelScreen.localPosition = new Vector3(0f, NewLevelScreen.localPosition.y, NewLevelScreen.localPosition.z);
			yield return new WaitForSeconds(3f);
			while (NewLevelScreen.localPosition.x < 250f)
			{
				NewLevelScreen.Translate(new Vector3(1250f * Time.deltaTime, 0f, 0f));
				yield return null;
			}
			NewLevelScreen.localPosition = new Vector3(-250f, NewLevelScreen.localPosition.y, NewLevelScreen.localPosition.z);
		}

		/// <summary>
		/// Each unlock is tested on its own, so one call can unlock several, and it shows a single
		/// success message. The thresholds are accountRecord strictly above 100000, GamesPlayed at
		/// least 200, MaxLevelReached at least 30, and explosionSize and explosionTime both at
		/// least 5. Power-ups that are already unlocked are skipped, so the message never repeats
		/// for them.
		/// </summary>
		private void UpdatePowerUpsAvailable()
		{
			bool showNow = false;
			if (!powerUpDoubleExplosionAvailable && accountRecord > 100000)
			{
				// The saved flag is what ResetEnabledPowerUps reads back later. The inventory
				// entry is only sent when CBManager has a logged user.
				ObscuredPrefs.SetBool("PowerUpDoubleExplosion", true);
				powerUpDoubleExplosionAvailable = true;
				showNow = true;
				if (CBManager.instance.loggedUser != null)
				{
					CBInventory item = new CBInventory();
					item.name = "EPChainReactionPUDoubleExplosion";
					item.quantity = 1;
					CBManager.instance.UpdateInventory(item);
				}
			}
			if (!powerUpQuickerGemsAvailable && ObscuredPrefs.GetInt("GamesPlayed") >= 200)
			{
				ObscuredPrefs.SetBool("PowerUpQuickerGems", true);
				powerUpQuickerGemsAvailable = true;
				showNow = true;
				if (CBManager.instance.loggedUser != null)
				{
					CBInventory item = new CBInventory();
					item.name = "EPChainReactionPUQuickerGems";
					item.quantity = 1;
					CBManager.instance.UpdateInventory(item);
				}
			}
			if (!powerUpExplosionTimeAvailable && ObscuredPrefs.GetInt("MaxLevelReached") >= 30)
			{
				ObscuredPrefs.SetBool("PowerUpExplosionTime", true);
				powerUpExplosionTimeAvailable = true;
				showNow = true;
				if (CBManager.instance.loggedUser != null)
				{
					CBInventory item = new CBInventory();
					item.name = "EPChainReactionPUExplosionTime";
					item.quantity = 1;
					CBManager.instance.UpdateInventory(item);
				}
			}
			if (!powerUpLessGemsAvailable && explosionSize >= 5 && explosionTime >= 5)
			{
				ObscuredPrefs.SetBool("PowerUpLessGems", true);
				powerUpLessGemsAvailable = true;
				showNow = true;
				if (CBManager.instance.loggedUser != null)
				{
					CBInventory item = new CBInventory();
					item.name = "EPChainReactionPULessGems";
					item.quantity = 1;
					CBManager.instance.UpdateInventory(item);
				}
			}
			if (showNow)
			{
				ShowSuccess("TXTPOWERUPUNLOCKED");
			}
		}

		/// <summary>
		/// Clears the per-game choices and parks the explanation panel at x -2, the same position
		/// where ShowPowerUpExpl's slide-out stops. Availability is then reloaded from prefs.
		/// </summary>
		private void ResetEnabledPowerUps()
		{
			powerUpSecondExpl = false;
			powerUpQuickerGems = false;
			powerUpExplosionTime = false;
			powerUpLessGems = false;
			showingPowerUpExpl = 0;
			powerUpExplanationTrans.localPosition = new Vector3(-2f, powerUpExplanationTrans.localPosition.y, powerUpExplanationTrans.localPosition.z);
			powerUpDoubleExplosionAvailable = ObscuredPrefs.GetBool("PowerUpDoubleExplosion", false);
			powerUpQuickerGemsAvailable = ObscuredPrefs.GetBool("PowerUpQuickerGems", false);
			powerUpExplosionTimeAvailable = ObscuredPrefs.GetBool("PowerUpExplosionTime", false);
			powerUpLessGemsAvailable = ObscuredPrefs.GetBool("PowerUpLessGems", false);
		}

		/// <summary>
		/// The price depends only on how many flags are set, not on which ones: 1→100, 2→300,
		/// 3→700, 4→1500, and none costs 0, which always succeeds. With two selected and 250 points
		/// it returns false and deducts nothing. The table must stay in step with the cost text in
		/// UpdateEnabledPowerUps.
		/// </summary>
		private bool ChargePowerUps()
		{
			int selected = 0;
			if (powerUpSecondExpl)
			{
				selected++;
			}
			if (powerUpQuickerGems)
			{
				selected++;
			}
			if (powerUpExplosionTime)
			{
				selected++;
			}
			if (powerUpLessGems)
			{
				selected++;
			}
			int cost;
			switch (selected)
			{
			case 1:
				cost = 100;
				break;
			case 2:
				cost = 300;
				break;
			case 3:
				cost = 700;
				break;
			case 4:
				cost = 1500;
				break;
			default:
				cost = 0;
				break;
			}
			if (cost > ChainPoints)
			{
				return false;
			}
			SendAnalyticsWithPlatform("StartGamePowerUps_" + cost, UniRate.Instance.usedDays.ToString());
			// The new balance is saved straight away, before the game starts.
			ChainPoints -= cost;
			ObscuredPrefs.SetInt("ChainPoints", ChainPoints);
			ObscuredPrefs.Save();
			UpdateChainPointsTXT();
			return true;
		}

		/// <summary>
		/// A locked power-up has its UI item disabled and its art dimmed to alpha 0.2 (51/255 on
		/// the button). An unlocked one shows the filled "Button" sprite in a dark tint when chosen
		/// and "button clear" when not. The quick-gems entry has no text label to tint.
		/// </summary>
		private void UpdateEnabledPowerUps()
		{
			int selected = 0;
			Color lockedColor = new Color(1f, 1f, 1f, 0.2f);
			Color32 offButtonColor = new Color32(222, 255, 252, byte.MaxValue);
			Color32 selectedButtonColor = new Color32(74, 113, 109, byte.MaxValue);
			Color32 lockedButtonColor = new Color32(222, 255, 252, 51);
			if (powerUpDoubleExplosionAvailable)
			{
				powerUpDoubleExplosionUIItem.enabled = true;
				powerUpDoubleExplosionSprite.color = Color.white;
				powerUpDoubleExplosionText.color = Color.white;
				if (powerUpSecondExpl)
				{
					powerUpDoubleExplosionButton.SetSprite("Button");
					powerUpDoubleExplosionButton.color = selectedButtonColor;
					selected++;
				}
				else
				{
					powerUpDoubleExplosionButton.SetSprite("button clear");
					powerUpDoubleExplosionButton.color = offButtonColor;
				}
			}
			else
			{
				powerUpDoubleExplosionButton.SetSprite("button clear");
				powerUpDoubleExplosionUIItem.enabled = false;
				powerUpDoubleExplosionSprite.color = lockedColor;
				powerUpDoubleExplosionText.color = lockedColor;
				powerUpDoubleExplosionButton.color = lockedButtonColor;
			}
			if (powerUpQuickerGemsAvailable)
			{
				powerUpQuickGemsUIItem.enabled = true;
				powerUpQuickGemsSprite.color = Color.white;
				if (powerUpQuickerGems)
				{
					powerUpQuickGemsButton.SetSprite("Button");
					powerUpQuickGemsButton.color = selectedButtonColor;
					selected++;
				}
				else
				{
					powerUpQuickGemsButton.SetSprite("button clear");
					powerUpQuickGemsButton.color = offButtonColor;
				}
			}
			else
			{
				powerUpQuickGemsButton.SetSprite("button clear");
				powerUpQuickGemsUIItem.enabled = false;
				powerUpQuickGemsSprite.color = lockedColor;
				powerUpQuickGemsButton.color = lockedButtonColor;
			}
			if (powerUpExplosionTimeAvailable)
			{
				powerUpExplosionTimeUIItem.enabled = true;
				powerUpInitialExplosionTimeSprite.color = Color.white;
				powerUpInitialExplosionTimeText.color = Color.white;
				if (powerUpExplosionTime)
				{
					powerUpExplosionTimeButton.SetSprite("Button");
					powerUpExplosionTimeButton.color = selectedButtonColor;
					selected++;
				}
				else
				{
					powerUpExplosionTimeButton.SetSprite("button clear");
					powerUpExplosionTimeButton.color = offButtonColor;
				}
			}
			else
			{
				powerUpExplosionTimeButton.SetSprite("button clear");
				powerUpExplosionTimeUIItem.enabled = false;
				powerUpInitialExplosionTimeSprite.color = lockedColor;
				powerUpInitialExplosionTimeText.color = lockedColor;
				powerUpExplosionTimeButton.color = lockedButtonColor;
			}
			if (powerUpLessGemsAvailable)
			{
				powerUpLessGemsUIItem.enabled = true;
				powerUpLessGemsSprite.color = Color.white;
				powerUpLessGemsText.color = Color.white;
				if (powerUpLessGems)
				{
					powerUpLessGemsButton.SetSprite("Button");
					powerUpLessGemsButton.color = selectedButtonColor;
					selected++;
				}
				else
				{
					powerUpLessGemsButton.SetSprite("button clear");
					powerUpLessGemsButton.color = offButtonColor;
				}
			}
			else
			{
				powerUpLessGemsButton.SetSprite("button clear");
				powerUpLessGemsUIItem.enabled = false;
				powerUpLessGemsSprite.color = lockedColor;
				powerUpLessGemsText.color = lockedColor;
				powerUpLessGemsButton.color = lockedButtonColor;
			}
			// The count includes only power-ups that are both unlocked and switched on. The price
			// strings repeat ChargePowerUps' table.
			switch (selected)
			{
			case 1:
				powerUpCostTXT.text = "100";
				break;
			case 2:
				powerUpCostTXT.text = "300";
				break;
			case 3:
				powerUpCostTXT.text = "700";
				break;
			case 4:
				powerUpCostTXT.text = "1500";
				break;
			default:
				powerUpCostTXT.text = "0";
				break;
			}
		}

		/// <summary>
		/// The coroutine is started by name so that StopCoroutine by name can cut off a slide
		/// already running. Asking for the hint that is already showing does nothing.
		/// </summary>
		public void ShowHintPU1()
		{
			if (showingPowerUpExpl != 1)
			{
				StopCoroutine("ShowPowerUpExpl");
				StartCoroutine("ShowPowerUpExpl", 1);
			}
		}

		public void ShowHintPU2()
		{
			if (showingPowerUpExpl != 2)
			{
				StopCoroutine("ShowPowerUpExpl");
				StartCoroutine("ShowPowerUpExpl", 2);
			}
		}

		public void ShowHintPU3()
		{
			if (showingPowerUpExpl != 3)
			{
				StopCoroutine("ShowPowerUpExpl");
				StartCoroutine("ShowPowerUpExpl", 3);
			}
		}

		public void ShowHintPU4()
		{
			if (showingPowerUpExpl != 4)
			{
				StopCoroutine("ShowPowerUpExpl");
				StartCoroutine("ShowPowerUpExpl", 4);
			}
		}

		/// <summary>
		/// Flips the choice and redraws the menu so the button and cost text follow.
		/// </summary>
		public void ToggleEnablePU1()
		{
			MasterAudio.PlaySoundAndForget("Click");
			powerUpSecondExpl = !powerUpSecondExpl;
			UpdateEnabledPowerUps();
		}

		public void ToggleEnablePU2()
		{
			MasterAudio.PlaySoundAndForget("Click");
			powerUpQuickerGems = !powerUpQuickerGems;
			UpdateEnabledPowerUps();
		}

		public void ToggleEnablePU3()
		{
			MasterAudio.PlaySoundAndForget("Click");
			powerUpExplosionTime = !powerUpExplosionTime;
			UpdateEnabledPowerUps();
		}

		public void ToggleEnablePU4()
		{
			MasterAudio.PlaySoundAndForget("Click");
			powerUpLessGems = !powerUpLessGems;
			UpdateEnabledPowerUps();
		}

		/// <summary>
		/// showingPowerUpExpl is set first, so repeated presses for the same hint are ignored while
		/// it animates. The panel moves left at 10 units per second until x ≤ -2, has its text and
		/// arrow swapped, then moves back to 0.757 and snaps there. Each leg from 0.757 takes about
		/// 0.28 seconds.
		/// </summary>
		private IEnumerator ShowPowerUpExpl(int powerUpPos)
		{
			showingPowerUpExpl = powerUpPos;
			while (powerUpExplanationTrans.localPosition.x > -2f)
			{
				yield return null;
				powerUpExplanationTrans.Translate(new Vector3(-10f * Time.deltaTime, 0f, 0f));
			}
			string key = string.Empty;
			float arrowPosX = 0f;
			switch (powerUpPos)
			{
			case 1:
				key = "TXTPOWERUP_TXT1";
				arrowPosX = -0.5680047f;
				break;
			case 2:
				key = "TXTPOWERUP_TXT2";
				arrowPosX = -0.1886712f;
				break;
			case 3:
				key = "TXTPOWERUP_TXT3";
				arrowPosX = 0.1906623f;
				break;
			case 4:
				key = "TXTPOWERUP_TXT4";
				arrowPosX = 0.5569953f;
				break;
			}
			powerUpExplanationText.text = Language.Get(key);
			powerUpArrowTrans.localPosition = new Vector3(arrowPosX, powerUpArrowTrans.localPosition.y, powerUpArrowTrans.localPosition.z);
			while (powerUpExplanationTrans.localPosition.x < 0.757f)
			{
				yield return null;
				powerUpExplanationTrans.Translate(new Vector3(10f * Time.deltaTime, 0f, 0f));
			}
			powerUpExplanationTrans.localPosition = new Vector3(0.757f, powerUpExplanationTrans.localPosition.y, powerUpExplanationTrans.localPosition.z);
		}

		public void NewGameButton()
		{
			if (paused == true && menuTransition == false)
			{
				// The rating prompt can start the slide to RateApp (menuTransition is set at once). In
				// that case the game does not start, and the player must press New Game again.
				UniRate.Instance.PromptIfShouldDo();
				if (menuTransition)
				{
					return;
				}
				// With any power-up unlocked, the choices saved from earlier play are restored and
				// the power-up menu opens. Otherwise the game starts straight away at zero cost.
				if (powerUpDoubleExplosionAvailable || powerUpQuickerGemsAvailable || powerUpExplosionTimeAvailable || powerUpLessGemsAvailable)
				{
					MasterAudio.PlaySoundAndForget("Click");
					// A saved choice counts only while its power-up is still unlocked.
					powerUpSecondExpl = (powerUpDoubleExplosionAvailable && ObscuredPrefs.GetBool("powerUpSecondExplEnabled"));
					powerUpQuickerGems = (powerUpQuickerGemsAvailable && ObscuredPrefs.GetBool("powerUpQuickerGemsEnabled"));
					powerUpExplosionTime = (powerUpExplosionTimeAvailable && ObscuredPrefs.GetBool("powerUpExplosionTimeEnabled"));
					powerUpLessGems = (powerUpLessGemsAvailable && ObscuredPrefs.GetBool("powerUpLessGemsEnabled"));
					UpdateEnabledPowerUps();
					StartCoroutine("ChangeMenu", UIGroup.PowerUpsMenu);
				}
				else
				{
					powerUpSecondExpl = false;
					powerUpQuickerGems = false;
					powerUpExplosionTime = false;
					powerUpLessGems = false;
					SendAnalyticsWithPlatform("StartGameNoPU", UniRate.Instance.usedDays.ToString());
					StartGame();
				}
			}
		}

		/// <summary>
		/// Returns true only when the charge succeeds and the start coroutine is launched. When
		/// points run short, the store opens if IAPactive is set and the error is shown. When not
		/// paused, or during a transition, it returns false silently.
		/// </summary>
		public bool StartGame()
		{
			if (paused == true && menuTransition == false)
			{
				MasterAudio.PlaySoundAndForget("Click");
				if (ChargePowerUps())
				{
					StartCoroutine(DoStartNewGame());
					return true;
				}
				SendAnalyticsWithPlatform("StartGamePowerUpsNOCP", UniRate.Instance.usedDays.ToString());
				if (IAPactive)
				{
					StartCoroutine("ChangeMenu", UIGroup.StoreFromPowerUps);
				}
				StartCoroutine("ShowError", "DONTHAVECHAINPOINTSPU");
				return false;
			}
			return false;
		}

		/// <summary>
		/// Active icons are laid out in a fixed order from x 31.7, 10 apart, with gaps closed. For
		/// example, with only quick gems and less gems on, they sit at 31.7 and 41.7. explosionTXT
		/// moves left as more icons show: 0→-142, 1→-146, 2→-151, 3→-156, 4→-161.
		/// </summary>
		private void UpdateIngamePowerUpIcons()
		{
			float iconX = 31.7f;
			int shown = 0;
			if (powerUpSecondExpl)
			{
				shown++;
				powerUpIngameDoubleExplosion.SetActive(true);
				// Resets the PU1 icon to white, clearing the grey left by SetSecondExplosionUsed
				// in an earlier game.
				hudIconPU1.color = Color.white;
				powerUpIngameDoubleExplosionTrans.localPosition = new Vector3(iconX, powerUpIngameDoubleExplosionTrans.localPosition.y, powerUpIngameDoubleExplosionTrans.localPosition.z);
				iconX += 10f;
			}
			else
			{
				powerUpIngameDoubleExplosion.SetActive(false);
			}
			if (powerUpQuickerGems)
			{
				shown++;
				powerUpIngameQuickGems.SetActive(true);
				powerUpIngameQuickGemsTrans.localPosition = new Vector3(iconX, powerUpIngameQuickGemsTrans.localPosition.y, powerUpIngameQuickGemsTrans.localPosition.z);
				iconX += 10f;
			}
			else
			{
				powerUpIngameQuickGems.SetActive(false);
			}
			if (powerUpExplosionTime)
			{
				shown++;
				powerUpIngameExplosionTime.SetActive(true);
				powerUpIngameExplosionTimeTrans.localPosition = new Vector3(iconX, powerUpIngameExplosionTimeTrans.localPosition.y, powerUpIngameExplosionTimeTrans.localPosition.z);
				iconX += 10f;
			}
			else
			{
				powerUpIngameExplosionTime.SetActive(false);
			}
			if (powerUpLessGems)
			{
				shown++;
				powerUpIngameLessGems.SetActive(true);
				powerUpIngameLessGemsTrans.localPosition = new Vector3(iconX, powerUpIngameLessGemsTrans.localPosition.y, powerUpIngameLessGemsTrans.localPosition.z);
				iconX += 10f;
			}
			else
			{
				powerUpIngameLessGems.SetActive(false);
			}
			switch (shown)
			{
			case 1:
				explosionTXT.localPosition = new Vector3(-146f, explosionTXT.localPosition.y, explosionTXT.localPosition.z);
				break;
			case 2:
				explosionTXT.localPosition = new Vector3(-151f, explosionTXT.localPosition.y, explosionTXT.localPosition.z);
				break;
			case 3:
				explosionTXT.localPosition = new Vector3(-156f, explosionTXT.localPosition.y, explosionTXT.localPosition.z);
				break;
			case 4:
				explosionTXT.localPosition = new Vector3(-161f, explosionTXT.localPosition.y, explosionTXT.localPosition.z);
				break;
			default:
				explosionTXT.localPosition = new Vector3(-142f, explosionTXT.localPosition.y, explosionTXT.localPosition.z);
				break;
			}
		}

		/// <summary>
		/// Greys the PU1 HUD icon with partial alpha. HUDHide fades it in proportion, and HUDShow
		/// or UpdateIngamePowerUpIcons restore it to white.
		/// </summary>
		public void SetSecondExplosionUsed()
		{
			hudIconPU1.color = new Color32(180, 180, 180, 100);
		}

		/// <summary>
		/// paused is cleared first so Update stops the menu stones, and the screen is kept awake
		/// for play. The HUD is shown before the fade-out is awaited. Only after that are the menus
		/// reset behind the game camera: the main menu returns to x -1.74 as the active menu, and
		/// the power-up screen is parked at -5.74 and hidden. Then the cameras are swapped, the
		/// icons are placed and GameLogic starts.
		/// </summary>
		public IEnumerator DoStartNewGame()
		{
			if (paused == true && menuTransition == false)
			{
				paused = false;
				StopCoroutine("FadeIn");
				SetActiveMenu(null);
				StopCoroutine("HUDHide");
				Screen.sleepTimeout = SleepTimeout.NeverSleep;
				Analytics.gua.sendAppScreenHit("New Game");
				HUDShow();
				NewLevelScreen.gameObject.SetActive(true);
				menuTransition = false;
				yield return StartCoroutine(FadeOut());
				MainMenuScreen.localPosition = new Vector3(-1.74f, MainMenuScreen.localPosition.y, MainMenuScreen.localPosition.z);
				SetActiveMenu(MainMenuScreen);
				MainMenuScreen.gameObject.SetActive(true);
				currentMenu = UIGroup.MainMenu;
				powerUpsScreen.localPosition = new Vector3(-5.74f, powerUpsScreen.localPosition.y, powerUpsScreen.localPosition.z);
				powerUpsScreen.gameObject.SetActive(false);
				MenuCamera.SetActive(false);
				GameCamera.SetActive(true);
				UpdateIngamePowerUpIcons();
				GameLogic.instance.StartNewGame();
			}
		}

		/// <summary>
		/// The children are looked up by name on every call. The "00" format pads to at least two
		/// digits, so 7 shows as "07" and 123 as "123".
		/// </summary>
		public void UpdateNextLevelScreen(int levelNumber, int stonesNumber, int stonesToExplodeNumber)
		{
			NewLevelScreen.Find("LevelTXT").GetComponent<TextMeshPro>().text = levelNumber.ToString("00");
			NewLevelScreen.Find("StonesTXT").GetComponent<TextMeshPro>().text = stonesNumber.ToString("00");
			NewLevelScreen.Find("ExplosionTXT").GetComponent<TextMeshPro>().text = stonesToExplodeNumber.ToString("00");
		}
	}
}
