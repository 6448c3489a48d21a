using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using DarkTonic.MasterAudio;
using PathologicalGames;
using UnityEngine;

namespace SolbeLix
{
	public partial class MenuLogic : MonoBehaviour
	{
		/// <summary>
		/// Called by GameLogic when a level ends below its target. gamepaused stops GameLogic from
		/// judging the level again while the game-over panel is up.
		/// </summary>
		public void GameOver()
		{
			gamepaused = true;
			gamepausescreen = GamePauseGroup.GameOver;
			StartCoroutine("HUDHide");
			GameOverScreen.gameObject.SetActive(true);
			GameOverSCP.enabled = true;
			GameOverSCP.setScore(GameLogic.instance.score, GameLogic.instance.retriesLeft, GameLogic.instance.retryCost);
			// After the panel is on, so the new-record blink can start on it.
			SetRecord(GameLogic.instance.score, GameLogic.instance.levelNumber);
			SetMaxLevelReached(GameLogic.instance.levelNumber);
			SetActiveMenu(GameOverScreen);
		}

		private void SetMaxLevelReached(int level)
		{
			if (level > ObscuredPrefs.GetInt("MaxLevelReached", 0))
			{
				ObscuredPrefs.SetInt("MaxLevelReached", level);
				prefssave = true;
			}
		}

		/// <summary>
		/// Retry button of the game-over panel: costs retryCost chain points. Without enough points
		/// the player is sent to the store and shown why; RetryBuyReturn brings the panel back.
		/// </summary>
		public void RetryGame()
		{
			if (gamepausescreen != GamePauseGroup.GameOver || menuTransition || GameLogic.instance.retriesLeft <= 0)
				return;
			MasterAudio.PlaySoundAndForget("Click");
			if (ChainPoints >= GameLogic.instance.retryCost)
			{
				ChainPoints -= GameLogic.instance.retryCost;
				ObscuredPrefs.SetInt("ChainPoints", ChainPoints);
				ObscuredPrefs.Save();
				UpdateChainPointsTXT();
				StartCoroutine(DoRetry());
			}
			else
			{
				StartCoroutine(RetryBuy());
			}
		}

		private IEnumerator DoRetry()
		{
			menuTransition = true;
			SetActiveMenu(null);
			GameLogic.instance.Retry();
			yield return StartCoroutine(FadeOut());
			GameOverScreen.gameObject.SetActive(false);
			gamepaused = false;
			gamepausescreen = GamePauseGroup.None;
			StopCoroutine("HUDHide");
			HUDShow();
			menuTransition = false;
			// Same seed as the failed attempt, so the same gems come back.
			GameLogic.instance.RetryFadeIn();
		}

		/// <summary>
		/// The error and the store are menu screens, so the menu camera takes over until
		/// RetryBuyReturn.
		/// </summary>
		private IEnumerator RetryBuy()
		{
			menuTransition = true;
			currentMenu = UIGroup.RetryBuyReturn;
			SetActiveMenu(null);
			yield return StartCoroutine(FadeOut());
			GameCamera.SetActive(false);
			MenuCamera.SetActive(true);
			MainMenuScreen.gameObject.SetActive(false);
			if (IAPactive)
			{
				StoreScreen.gameObject.SetActive(true);
				StoreScreen.localPosition = new Vector3(-1.74f, StoreScreen.localPosition.y, StoreScreen.localPosition.z);
			}
			yield return StartCoroutine(FadeIn());
			menuTransition = false;
			if (IAPactive)
			{
				SetActiveMenu(StoreScreen);
			}
			StartCoroutine("ShowError", "TXTDONTHAVEENOUGHCP");
		}

		/// <summary>
		/// Started when the retry error is dismissed or the store is left: back to the game-over
		/// panel, whose retry button now finds the points bought meanwhile.
		/// </summary>
		public IEnumerator RetryBuyReturn()
		{
			menuTransition = true;
			SetActiveMenu(null);
			yield return StartCoroutine(FadeOut());
			// Left through the store while the error was still up: it stays with the menu.
			MenuError.localPosition = new Vector3(-5.74f, MenuError.localPosition.y, MenuError.localPosition.z);
			showingError = false;
			StoreScreen.localPosition = new Vector3(-5.74f, StoreScreen.localPosition.y, StoreScreen.localPosition.z);
			StoreScreen.gameObject.SetActive(false);
			MainMenuScreen.gameObject.SetActive(true);
			currentMenu = UIGroup.MainMenu;
			MenuCamera.SetActive(false);
			GameCamera.SetActive(true);
			yield return StartCoroutine(FadeIn());
			menuTransition = false;
			SetActiveMenu(GameOverScreen);
		}

		/// <summary>
		/// Return button of the game-over panel.
		/// </summary>
		public void GameOverReturn()
		{
			if (gamepausescreen != GamePauseGroup.GameOver || menuTransition)
				return;
			MasterAudio.PlaySoundAndForget("Click");
			StartCoroutine(LeaveGame());
		}

		/// <summary>
		/// Ends the game: its score turns into chain points (score / 1000, as the game-over panel
		/// shows) and the menu comes back.
		/// </summary>
		private IEnumerator LeaveGame()
		{
			menuTransition = true;
			SetActiveMenu(null);
			ChainPoints += GameLogic.instance.score / 1000;
			ObscuredPrefs.SetInt("ChainPoints", ChainPoints);
			ObscuredPrefs.SetInt("GamesPlayed", ObscuredPrefs.GetInt("GamesPlayed", 0) + 1);
			// NewGameButton offers this game's power-ups again.
			ObscuredPrefs.SetBool("powerUpSecondExplEnabled", powerUpSecondExpl);
			ObscuredPrefs.SetBool("powerUpQuickerGemsEnabled", powerUpQuickerGems);
			ObscuredPrefs.SetBool("powerUpExplosionTimeEnabled", powerUpExplosionTime);
			ObscuredPrefs.SetBool("powerUpLessGemsEnabled", powerUpLessGems);
			ObscuredPrefs.Save();
			prefssave = false;
			UpdateChainPointsTXT();
			GameLogic.instance.StopGameFadeIn();
			yield return StartCoroutine(FadeOut());
			PoolManager.Pools["Prefabs"].DespawnAll();
			GameOverScreen.gameObject.SetActive(false);
			PauseScreen.gameObject.SetActive(false);
			PauseExitScreen.gameObject.SetActive(false);
			GameCamera.SetActive(false);
			MenuCamera.SetActive(true);
			Screen.sleepTimeout = -2;
			paused = true;
			gamepaused = false;
			gamepausescreen = GamePauseGroup.None;
			yield return StartCoroutine(FadeIn());
			menuTransition = false;
			SetActiveMenu(MainMenuScreen);
			// The new games-played count and best level may unlock a power-up.
			UpdatePowerUpsAvailable();
		}

		/// <summary>
		/// Pause button in play; Back and Start pause too. Not while the screen fades.
		/// </summary>
		public void RequestPauseGame()
		{
			if (paused || gamepaused || menuTransition || BlackScreen)
				return;
			MasterAudio.PlaySoundAndForget("Click");
			gamepaused = true;
			gamepausescreen = GamePauseGroup.Pause;
			GameLogic.instance.PauseGame();
			PauseScreen.gameObject.SetActive(true);
			SetActiveMenu(PauseScreen);
		}

		public void ResumeGame()
		{
			if (gamepausescreen != GamePauseGroup.Pause || menuTransition)
				return;
			MasterAudio.PlaySoundAndForget("Click");
			SetActiveMenu(null);
			PauseScreen.gameObject.SetActive(false);
			gamepaused = false;
			gamepausescreen = GamePauseGroup.None;
			GameLogic.instance.UnPauseGame();
		}

		public void RequestLeaveGame()
		{
			if (gamepausescreen != GamePauseGroup.Pause || menuTransition)
				return;
			MasterAudio.PlaySoundAndForget("Click");
			PauseScreen.gameObject.SetActive(false);
			PauseExitScreen.gameObject.SetActive(true);
			gamepausescreen = GamePauseGroup.LeaveGame;
			SetActiveMenu(PauseExitScreen);
		}

		public void CancelLeaveGame()
		{
			if (gamepausescreen != GamePauseGroup.LeaveGame || menuTransition)
				return;
			MasterAudio.PlaySoundAndForget("Click");
			PauseExitScreen.gameObject.SetActive(false);
			PauseScreen.gameObject.SetActive(true);
			gamepausescreen = GamePauseGroup.Pause;
			SetActiveMenu(PauseScreen);
		}

		/// <summary>
		/// Leaving from the pause panel keeps the record of the game left (the panel that blinks a
		/// new record is not shown then).
		/// </summary>
		public void ConfirmLeaveGame()
		{
			if (gamepausescreen != GamePauseGroup.LeaveGame || menuTransition)
				return;
			MasterAudio.PlaySoundAndForget("Click");
			SetRecord(GameLogic.instance.score, GameLogic.instance.levelNumber);
			SetMaxLevelReached(GameLogic.instance.levelNumber);
			StartCoroutine(LeaveGame());
		}

		/// <summary>
		/// Back: open panels are dismissed first; in play it pauses and steps back through the
		/// pause panels; in the menus it returns, and from the main menu asks to exit.
		/// </summary>
		public void BackButtonPressed()
		{
			if (menuTransition)
				return;
			if (showingError)
			{
				StartCoroutine(DismissError());
			}
			else if (showingNewInThisVersion)
			{
				StartCoroutine(DismissNewInThisVersion());
			}
			else if (showingPrize)
			{
				StartCoroutine(DismissPrize());
			}
			else if (currentMenu == UIGroup.RetryBuyReturn)
			{
				StartCoroutine(ReturnToMainMenu());
			}
			else if (!paused)
			{
				switch (gamepausescreen)
				{
				case GamePauseGroup.Pause:
					if (gamepaused)
						ResumeGame();
					else
						RequestPauseGame();
					break;
				case GamePauseGroup.LeaveGame:
					CancelLeaveGame();
					break;
				case GamePauseGroup.GameOver:
					GameOverReturn();
					break;
				default:
					RequestPauseGame();
					break;
				}
			}
			else if (currentMenu == UIGroup.MainMenu)
			{
				RequestExit();
			}
			else
			{
				StartCoroutine(ReturnToMainMenu());
			}
		}

		/// <summary>
		/// Start: pauses and resumes in play; anywhere else it is the A button.
		/// </summary>
		public void StartButtonPressed()
		{
			if (!paused && currentMenu != UIGroup.RetryBuyReturn && !gamepaused)
			{
				RequestPauseGame();
			}
			else if (!paused && gamepausescreen == GamePauseGroup.Pause)
			{
				ResumeGame();
			}
			else
			{
				AButtonPressed();
			}
		}

		/// <summary>
		/// Stored values were changed outside the game: the chain-point balance is dropped.
		/// </summary>
		private void OnAlterationDetected()
		{
			ChainPoints = 0;
			ObscuredPrefs.SetInt("ChainPoints", ChainPoints);
			ObscuredPrefs.Save();
			UpdateChainPointsTXT();
		}
	}
}
