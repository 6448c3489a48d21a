/*
 * Runs the upgrade, chain-point store and leaderboard screens of the menu, and keeps
 * explosion-size and explosion-time levels (1 to 5) in step between device prefs and the server
 * inventory held by CBManager. Button handlers either switch screens by starting the ChangeMenu
 * coroutine by name, or spend ChainPoints and then redraw through UpdateUpgrades and
 * UpdatePowerUpsAvailable. Two flags guard against overlapping actions: menuTransition blocks new
 * screen or purchase requests, and loadingMenu blocks page loads while a server reply is pending.
 * Each server request first subscribes a callback to a CBManager event, and the callback removes
 * itself when it runs.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using PathologicalGames;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;
using TMPro;


namespace SolbeLix
{
	public partial class MenuLogic : MonoBehaviour
	{
		#region Analytics
		/// <summary>
		/// Tags each event with a platform label chosen from Application.platform, so the same
		/// category and label can be split by store in the reports; value defaults to -1 when the
		/// caller has no number to attach.
		/// </summary>
		public	void SendAnalyticsWithPlatform (string category, string label, int value = -1)
		{
			switch (Application.platform) {
				//Currently we do NOT send analytics events in the editor
				case RuntimePlatform.WindowsEditor:
				// Both editor platforms fall through to an empty break, so play sessions inside
				// the editor send no hit at all.
				case RuntimePlatform.OSXEditor:
					break;
				case RuntimePlatform.OSXPlayer:
					Analytics.gua.sendEventHit(category, "Mac", label, value);
					break;
				case RuntimePlatform.IPhonePlayer:
					//sending iOS analytics event
					Analytics.gua.sendEventHit(category, "iOS", label, value);
					break;
				case RuntimePlatform.Android:
					//sending Android analytics event
					Analytics.gua.sendEventHit(category, "GooglePlay", label, value);
					break;
				case RuntimePlatform.MetroPlayerARM:
				case RuntimePlatform.MetroPlayerX64:
				case RuntimePlatform.MetroPlayerX86:
					//sending WSA analytics event
					Analytics.gua.sendEventHit(category, "WSA", label, value);
					break;
				case RuntimePlatform.WP8Player:
					//sending WP8 analytics event
					Analytics.gua.sendEventHit(category, "WP8", label, value);
					break;
				default:
					//sending analytics event in case some other platform was recognized
					Analytics.gua.sendEventHit(category, "Other", label, value);
					break;
			}
		}
		#endregion
	
		#region Menu Handling
		// Open the upgrades menu
		public void RequestUpgradeMenu()
		{
			StartCoroutine("ChangeMenu",UIGroup.Upgrades);
		}
		
		public void RequestBuyChainPoints()
		{
			// Does nothing if a store screen of any kind is already open or a transition is
			// running, so repeated taps cannot stack ChangeMenu coroutines.
			if(currentMenu == UIGroup.Store ||currentMenu == UIGroup.StoreFromMainMenu || currentMenu == UIGroup.StoreFromPowerUps || menuTransition )
				return;
				
			if(IAPactive == true)
			{
				SendAnalyticsWithPlatform("OpenStore", UniRate.Instance.usedDays.ToString());
				// The store group chosen depends on where the player came from: Upgrades opens
				// Store, PowerUpsMenu opens StoreFromPowerUps, and any other menu opens
				// StoreFromMainMenu.
				if(currentMenu == UIGroup.Upgrades)
				{
					StartCoroutine("ChangeMenu",UIGroup.Store);
				}
				else if(currentMenu == UIGroup.PowerUpsMenu)
				{
					StartCoroutine("ChangeMenu",UIGroup.StoreFromPowerUps);
				}
				else
				{
					StartCoroutine("ChangeMenu",UIGroup.StoreFromMainMenu);
				}
			}
			else
			{
				MasterAudio.PlaySoundAndForget("Click");
				// With purchasing unavailable, the error text tells the two cases apart: if IAP
				// initialised but is not active, it is an action error; if it never initialised,
				// it is shown as a connection error.
				if(IAPinitialised)
				{
					StartCoroutine("ShowError","TXTERRORINACTION");
				}
				else
				{
					StartCoroutine("ShowError","TXTERRORINCONNECTION");
				}
			}
		}
		#endregion
		
		#region Upgrades
		/// <summary>
		/// Redraws the upgrade screen from explosionSize and explosionTime, whose bonus is 5% per
		/// level above 1. Example: size 3 shows "3 (+ 10%)" as the current level, "4 (+ 15%)" as
		/// the next level, and a price of 1000 formatted with N0. The prices here must match the
		/// cost tables in UpgradeExplosionSize and UpgradeExplosionTime.
		/// </summary>
		private void UpdateUpgrades()
		{
			Transform go;
			int price;
			int bonus = (explosionSize-1) * 5;
			// Game-side values are refreshed first, before any of the labels change.
			GameLogic.instance.UpdateUpgrades();
			// When both levels are at 5, every price, upgrade and purchase element is moved to
			// local z -100 and its buttons are made unselectable, and all four labels are set to
			// fixed maximum text.
			if(explosionSize == 5 && explosionTime == 5)
			{
				go = UpgradesScreen.Find("txtPrice");
				go.localPosition = new Vector3(go.localPosition.x,go.localPosition.y,-100f);
				go = UpgradesScreen.Find("txtUpgrade");
				go.localPosition = new Vector3(go.localPosition.x,go.localPosition.y,-100f);
				go = UpgradesScreen.Find("priceUpgradeSize");
				go.localPosition = new Vector3(go.localPosition.x,go.localPosition.y,-100f);
				go = UpgradesScreen.Find("priceUpgradeTime");
				go.localPosition = new Vector3(go.localPosition.x,go.localPosition.y,-100f);
				go = UpgradesScreen.Find("BtnUpgradeSize");
				go.localPosition = new Vector3(go.localPosition.x,go.localPosition.y,-100f);
				go.GetComponent<tk2dUIItem>().Selectable = tk2dUIItem.SelectableUI.None;
				go = UpgradesScreen.Find("BtnUpgradeTime");
				go.localPosition = new Vector3(go.localPosition.x,go.localPosition.y,-100f);
				go.GetComponent<tk2dUIItem>().Selectable = tk2dUIItem.SelectableUI.None;
				go = UpgradesScreen.Find("BtnPurchase");
				go.localPosition = new Vector3(go.localPosition.x,go.localPosition.y,-100f);
				go.GetComponent<tk2dUIItem>().Selectable = tk2dUIItem.SelectableUI.None;
				
				go = UpgradesScreen.Find("upgradeUpgradeSize");
				go.GetComponent<TextMeshPro>().text = "MAX";
				go = UpgradesScreen.Find("upgradeUpgradeTime");
				go.GetComponent<TextMeshPro>().text = "MAX";
				go = UpgradesScreen.Find("levelUpgradeSize");
				go.GetComponent<TextMeshPro>().text = "5 (+ 20%)";
				go = UpgradesScreen.Find("levelUpgradeTime");
				go.GetComponent<TextMeshPro>().text = "5 (+ 20%)";
			}
			else
			{
				// Current-level bonus: level n shows (n-1)*5 percent, so level 1 shows 0%.
				bonus = (explosionSize * 5) - 5;
				go = UpgradesScreen.Find("levelUpgradeSize");
				go.GetComponent<TextMeshPro>().text = explosionSize + " (+ " +bonus +"%)";
				go = UpgradesScreen.Find("upgradeUpgradeSize");
				if(explosionSize == 5)
				{
					go.GetComponent<TextMeshPro>().text = "MAX";
					go = UpgradesScreen.Find("priceUpgradeSize");
					go.localPosition = new Vector3(go.localPosition.x,go.localPosition.y,-100f);
					go = UpgradesScreen.Find("BtnUpgradeSize");
					go.localPosition = new Vector3(go.localPosition.x,go.localPosition.y,-100f);
					go.GetComponent<tk2dUIItem>().Selectable = tk2dUIItem.SelectableUI.None;
				}
				else
				{
					bonus = explosionSize * 5;
					// Here price first holds the next level number (current + 1), and that number
					// selects the displayed cost. The next level's bonus is explosionSize*5, for
					// example 4*5 = 20% when going to level 5.
					price = explosionSize + 1;
					go.GetComponent<TextMeshPro>().text = price + " (+ " +bonus +"%)";
					go = UpgradesScreen.Find("priceUpgradeSize");
					switch(price)
					{
						case 2 :
							go.GetComponent<TextMeshPro>().text = "10";
							break;
						case 3 :
							go.GetComponent<TextMeshPro>().text = "100";
							break;
						case 4 :
							// Levels 4 and 5 reuse price as the real cost so that N0 adds the
							// culture's thousands separator, for example 10000 becomes "10,000"
							// under an English culture.
							price = 1000;
							go.GetComponent<TextMeshPro>().text = price.ToString("N0");
							break;
						case 5 :
							price = 10000;
							go.GetComponent<TextMeshPro>().text = price.ToString("N0");
							break;
					}
				}
				// Same scheme for explosion time, but each cost is 1.2 times the size cost: 12,
				// 120, 1200 and 12000.
				bonus = (explosionTime * 5) - 5;
				go = UpgradesScreen.Find("levelUpgradeTime");
				go.GetComponent<TextMeshPro>().text = ""+explosionTime + " (+ "+bonus +"%)";
				go = UpgradesScreen.Find("upgradeUpgradeTime");
				if(explosionTime == 5)
				{
					go.GetComponent<TextMeshPro>().text = "MAX";
					go = UpgradesScreen.Find("priceUpgradeTime");
					go.localPosition = new Vector3(go.localPosition.x,go.localPosition.y,-100f);
					go = UpgradesScreen.Find("BtnUpgradeTime");
					go.localPosition = new Vector3(go.localPosition.x,go.localPosition.y,-100f);
					go.GetComponent<tk2dUIItem>().Selectable = tk2dUIItem.SelectableUI.None;
				}
				else
				{
					bonus = explosionTime * 5;
					price = explosionTime + 1;
					go.GetComponent<TextMeshPro>().text = price + " (+ "+bonus +"%)";
					go = UpgradesScreen.Find("priceUpgradeTime");
					switch(price)
					{
						case 2 :
							go.GetComponent<TextMeshPro>().text = "12";
							break;
						case 3 :
							go.GetComponent<TextMeshPro>().text = "120";
							break;
						case 4 :
							price = 1200;
							go.GetComponent<TextMeshPro>().text = price.ToString("N0");
							break;
						case 5 :
							price = 12000;
							go.GetComponent<TextMeshPro>().text = price.ToString("N0");
							break;
					}
				}
			}
		}

	#endregion
		
		#region Buy Stuff
		/// <summary>
		/// Buys one explosion-size level. The cost is chosen by the current level; at level 5 or
		/// any value outside 1 to 4, the method returns at once with no click sound.
		/// </summary>
		public void UpgradeExplosionSize()
		{
			int cost;
			switch(explosionSize)
			{
				case 1:
					cost = 10;
					break;
				case 2:
					cost = 100;
					break;
				case 3:
					cost = 1000;
					break;
				case 4:
					cost = 10000;
					break;
				default:
					return;
			}
			MasterAudio.PlaySoundAndForget("Click");
			// ChainPoints are deducted and saved before the level goes up, so the balance on disk
			// never lags a granted level.
			if(ChainPoints >= cost)
			{
				ChainPoints -= cost;
				ObscuredPrefs.SetInt("ChainPoints",ChainPoints);
				UpdateChainPointsTXT();
				explosionSize++;
				
				// Device prefs store the new level only when nobody is logged in or the logged-in
				// user is the account linked to this device. A level bought under another account
				// is sent only to the server inventory below.
				if(CBManager.instance.loggedUser == null || ObscuredPrefs.GetString("LinkedAccount") == CBManager.instance.loggedUser.username)
				{
					ObscuredPrefs.SetInt("explosionSize",explosionSize);
					ObscuredPrefs.Save();
				}
				ShowSuccess("TXTUPGRADESUCCESS");
				// Redraws in order: the upgrade labels first, then power-up availability, since
				// both read the new explosionSize.
				UpdateUpgrades();
				UpdatePowerUpsAvailable();
				// The server inventory stores the absolute level as the quantity, not an
				// increment, so sending the same value twice leaves the same result.
				if(CBManager.instance.loggedUser != null)
				{
					CBInventory cbInventory = new CBInventory();
					cbInventory.name = "EPChainReactionExplosionSize";
					cbInventory.quantity = explosionSize;
					CBManager.instance.UpdateInventory(cbInventory);
				}
			}
			else
			{
				// With too few points, the store opens only if IAP is active, but the shortage
				// error is shown in either case.
				if(IAPactive)
				{
					StartCoroutine("ChangeMenu",UIGroup.Store);
				}
				StartCoroutine("ShowError","TXTDONTHAVEENOUGHCP");
			}
		}
		
		/// <summary>
		/// Mirror of UpgradeExplosionSize for explosionTime, with the 12/120/1200/12000 cost table
		/// and its own prefs key and inventory name.
		/// </summary>
		public void UpgradeExplosionTime()
		{
			int cost;
			switch(explosionTime)
			{
				case 1:
					cost = 12;
					break;
				case 2:
					cost = 120;
					break;
				case 3:
					cost = 1200;
					break;
				case 4:
					cost = 12000;
					break;
				default:
					
					return;
			}
			
			MasterAudio.PlaySoundAndForget("Click");
			if(ChainPoints >= cost)
			{
				ChainPoints -= cost;
				ObscuredPrefs.SetInt("ChainPoints",ChainPoints);
				UpdateChainPointsTXT();
				explosionTime++;
				
				if(CBManager.instance.loggedUser == null || ObscuredPrefs.GetString("LinkedAccount") == CBManager.instance.loggedUser.username)
				{
					ObscuredPrefs.SetInt("explosionTime",explosionTime);
					ObscuredPrefs.Save();
				}
				ShowSuccess("TXTUPGRADESUCCESS");
				UpdateUpgrades();
				UpdatePowerUpsAvailable();
				if(CBManager.instance.loggedUser != null)
				{
					CBInventory cbInventory = new CBInventory();
					cbInventory.name = "EPChainReactionExplosionTime";
					cbInventory.quantity = explosionTime;
					CBManager.instance.UpdateInventory(cbInventory);
				}
			}
			else
			{
				if(IAPactive)
				{
					StartCoroutine("ChangeMenu",UIGroup.Store);
				}
				StartCoroutine("ShowError","TXTDONTHAVEENOUGHCP");
			}
		}
		
		private void OnInventoryUpdated(bool success, string error)
		{
		}
		/// <summary>
		/// Handles the server inventory reply. It maps each item name to a level or a power-up
		/// flag, range-checks the levels into 1 to 5, and then, for the account linked to this
		/// device, merges in progress that exists only locally and pushes it back to the server.
		/// </summary>
		public void OnInventoryLoaded(CBInventory[] inventoryItems, string error)
		{
			// The loading guard is released first, even though the rest of the method may still
			// send inventory updates.
			loadingMenu = false;
			if(CBManager.instance.loggedUser != null)
			{
				// The first account that loads inventory on this device becomes the linked
				// account; later logins with other names do not replace it.
				if(ObscuredPrefs.HasKey("LinkedAccount") == false)
				{
					ObscuredPrefs.SetString("LinkedAccount",CBManager.instance.loggedUser.username);
				}
			}
			
			bool gotPowerUpDoubleExplosion = false;
			bool gotPowerUpQuickerGems = false;
			bool gotPowerUpExplosionTime = false;
			bool gotPowerUpLessGems = false;
			// Levels the server lacks start from 0 and so become 1, not this device's levels.
			explosionSize = 0;
			explosionTime = 0;
		
			// Unknown item names are ignored. If a level name appears twice, the last quantity
			// wins.
			foreach(CBInventory item in inventoryItems)
			{
				switch(item.name)
				{
					case "EPChainReactionExplosionSize" :
						explosionSize = item.quantity;
						break;
					case "EPChainReactionExplosionTime" :
						explosionTime = item.quantity;
						break;
					case "EPChainReactionPUDoubleExplosion" :
						gotPowerUpDoubleExplosion = true;
						break;
					case "EPChainReactionPUQuickerGems" :
						gotPowerUpQuickerGems = true;
						break;
					case "EPChainReactionPUExplosionTime" :
						gotPowerUpExplosionTime = true;
						break;
					case "EPChainReactionPULessGems" :
						gotPowerUpLessGems = true;
						break;
				}
			}
			// A missing level (0) or a value outside 1 to 5 falls back to 1. Example: a server
			// quantity of 7 becomes 1.
			if(explosionSize <= 0 || explosionSize >= 6)
			{
				explosionSize = 1;
			}
			if(explosionTime <= 0 || explosionTime >= 6)
			{
				explosionTime = 1;
			}

			powerUpDoubleExplosionAvailable = gotPowerUpDoubleExplosion;
			powerUpQuickerGemsAvailable = gotPowerUpQuickerGems;
			powerUpExplosionTimeAvailable = gotPowerUpExplosionTime;
			powerUpLessGemsAvailable = gotPowerUpLessGems;
			
			// Merging happens only when the logged-in user is the linked account, so another
			// user's server data never absorbs this device's prefs.
			if(CBManager.instance.loggedUser != null && ObscuredPrefs.GetString("LinkedAccount") == CBManager.instance.loggedUser.username)
			{
				// The local level is adopted only if it is higher than the server's. Example:
				// server 2 and prefs 4 gives explosionSize 4, which is range-checked again and
				// sent as the new server quantity.
				if(explosionSize < ObscuredPrefs.GetInt("explosionSize"))
				{
					explosionSize = ObscuredPrefs.GetInt("explosionSize",1);
					if(explosionSize <= 0 || explosionSize >= 6)
					{
						explosionSize = 1;
					}
					CBInventory cbInventory = new CBInventory();
					cbInventory.name = "EPChainReactionExplosionSize";
					cbInventory.quantity = explosionSize;
					CBManager.instance.UpdateInventory(cbInventory);
				}
				if(explosionTime < ObscuredPrefs.GetInt("explosionTime"))
				{
					explosionTime = ObscuredPrefs.GetInt("explosionTime",1);
					if(explosionTime <= 0 || explosionTime >= 6)
					{
						explosionTime = 1;
					}
					CBInventory cbInventory = new CBInventory();
					cbInventory.name = "EPChainReactionExplosionTime";
					cbInventory.quantity = explosionTime;
					CBManager.instance.UpdateInventory(cbInventory);
				}
				// Prefs are then overwritten with the merged levels, so a server level higher than
				// the local one also reaches the device.
				ObscuredPrefs.SetInt("explosionSize",explosionSize);
				ObscuredPrefs.SetInt("explosionTime",explosionTime);
				// A power-up owned locally but missing on the server is uploaded with quantity 1
				// and marked available. Server ownership is never removed on the basis of local
				// prefs.
				if(gotPowerUpDoubleExplosion == false)
				{
					if(ObscuredPrefs.GetBool("PowerUpDoubleExplosion",false))
					{
						CBInventory cbInventory = new CBInventory();
						cbInventory.name = "EPChainReactionPUDoubleExplosion";
						cbInventory.quantity = 1;
						CBManager.instance.UpdateInventory(cbInventory);
						powerUpDoubleExplosionAvailable = true;
					}
				}
				if(gotPowerUpQuickerGems == false)
				{
					if(ObscuredPrefs.GetBool("PowerUpQuickerGems",false))
					{
						CBInventory cbInventory = new CBInventory();
						cbInventory.name = "EPChainReactionPUQuickerGems";
						cbInventory.quantity = 1;
						CBManager.instance.UpdateInventory(cbInventory);
						powerUpQuickerGemsAvailable = true;
					}
				}
				if(gotPowerUpExplosionTime == false)
				{
					if(ObscuredPrefs.GetBool("PowerUpExplosionTime",false))
					{
						CBInventory cbInventory = new CBInventory();
						cbInventory.name = "EPChainReactionPUExplosionTime";
						cbInventory.quantity = 1;
						CBManager.instance.UpdateInventory(cbInventory);
						powerUpExplosionTimeAvailable = true;
					}
				}
				if(gotPowerUpLessGems == false)
				{
					if(ObscuredPrefs.GetBool("PowerUpLessGems",false))
					{
						CBInventory cbInventory = new CBInventory();
						cbInventory.name = "EPChainReactionPULessGems";
						cbInventory.quantity = 1;
						CBManager.instance.UpdateInventory(cbInventory);
						powerUpLessGemsAvailable = true;
					}
				}
				prefssave = true;
			}
			UpdateUpgrades();
			UpdatePowerUpsAvailable();
			// Unsubscribes itself, so each inventory load needs a fresh subscription. Without
			// this, the handler would run once more for every earlier subscription.
			CBManager.instance.OnInventoryLoaded -= OnInventoryLoaded;
		}
		
		/// <summary>
		/// The four purchase methods differ only in the analytics label and the product passed to
		/// initiateIAP. menuTransition is set before the purchase starts, so further taps are
		/// ignored until something clears it.
		/// </summary>
		public void RequestPurchase25CP()
		{
			if(menuTransition == false)
			{
				MasterAudio.PlaySoundAndForget("Click");
				if(IAPactive)
				{
					// The analytics value is the whole number of days UniRate reports as used,
					// rounded down.
					SendAnalyticsWithPlatform("RequestPurchase", "25CP", Mathf.FloorToInt(UniRate.Instance.usedDays));
					menuTransition = true;
					initiateIAP(ChainPoints25);
				}
				else
				{
					StartCoroutine("ShowError","TXTERRORINACTION");
				}
			}
		}
		
		public void RequestPurchase250CP()
		{
			if(menuTransition == false)
			{
				MasterAudio.PlaySoundAndForget("Click");
				if(IAPactive)
				{
					SendAnalyticsWithPlatform("RequestPurchase", "250CP", Mathf.FloorToInt(UniRate.Instance.usedDays));
					menuTransition = true;
					initiateIAP(ChainPoints250);
				}
				else
				{
					StartCoroutine("ShowError","TXTERRORINACTION");
				}
			}
		}
		
		public void RequestPurchase2500CP()
		{
			if(menuTransition == false)
			{
				MasterAudio.PlaySoundAndForget("Click");
				if(IAPactive)
				{
					SendAnalyticsWithPlatform("RequestPurchase", "2500CP", Mathf.FloorToInt(UniRate.Instance.usedDays));
					menuTransition = true;
					initiateIAP(ChainPoints2500);
				}
				else
				{
					StartCoroutine("ShowError","TXTERRORINACTION");
				}
			}
		}
		
		public void RequestPurchase25000CP()
		{
			if(menuTransition == false)
			{
				MasterAudio.PlaySoundAndForget("Click");
				if(IAPactive)
				{
					SendAnalyticsWithPlatform("RequestPurchase", "25000CP", Mathf.FloorToInt(UniRate.Instance.usedDays));
					menuTransition = true;
					initiateIAP(ChainPoints25000);
				}
				else
				{
					StartCoroutine("ShowError","TXTERRORINACTION");
				}
			}
		}
		#endregion
		
		#region Social & Rankings
		/// <summary>
		/// Coroutine: it polls once per frame while CBManager.OnLogin still has a handler, with
		/// menuTransition held true so guarded requests are refused. It then opens the social
		/// screen if authenticated, or the account screen with its return label set.
		/// </summary>
		public IEnumerator RequestSocial()
		{
			// The wait overlay appears only during automatic login; a manual request waits without
			// it.
			if(autologging)
			{
				loadingMenu = true;
				PleaseWait(1.5f);	
			}
			menuTransition = true;
			while(CBManager.instance.OnLogin != null)
			{
				yield return null;
			}
			menuTransition = false;
			if(CBManager.instance.isAuthenticated)
			{
				StartCoroutine("ChangeMenu",UIGroup.Social);
			}
			else
			{
				txtSolbeLixLoginReturn.keyValue = "RETURN";
				txtSolbeLixLoginReturn.LocalizeTextMesh("RETURN");
				StartCoroutine("ChangeMenu",UIGroup.SolbeLixAccountSocial);
			}
		}
		
		
		public void RequestRankings()
		{
			StartCoroutine("ChangeMenu",UIGroup.ChooseRankingsScope);
		}
		
		
		public void RequestGlobalRankings()
		{
			if(menuTransition)
				return;
			loadingMenu = true;
			PleaseWait(1.5f);	
			
			// -1 is a placeholder, because LeaderboardHighscoreFirst picks the starting page
			// itself and the callback overwrites rankingsPage with the page the server returns.
			rankingsPage = -1;
			CBManager.instance.OnLeaderboardHighscore += OnGlobalRankingsLoaded;
			CBManager.instance.LeaderboardHighscoreFirst(Rankings,CBLeaderboardInterval.Total);
			// The screen switch starts at once while the request is still pending. The callback
			// fills the rows, or stops this ChangeMenu if the request fails.
			StartCoroutine("ChangeMenu",UIGroup.GlobalRankings);
		}
		
		public void RequestFriendRankings()
		{
			if(menuTransition)
				return;
			loadingMenu = true;
			PleaseWait(1.5f);
			
			// Friend and own rankings start explicitly at page 1, unlike global rankings.
			rankingsPage = 1;
			CBManager.instance.OnLeaderboardFriendHighscore += OnFriendRankingsLoaded;
			CBManager.instance.LeaderboardFriendHighscore(Rankings, CBLeaderboardInterval.Total, 1);
			StartCoroutine("ChangeMenu",UIGroup.FriendsRankings);
		}
		
		public void RequestOwnRankings()
		{
			if(menuTransition)
				return;
			loadingMenu = true;
			PleaseWait(1.5f);

			rankingsPage = 1;
			CBManager.instance.OnLeaderboardOwnHighscore += OnOwnRankingsLoaded;
			CBManager.instance.LeaderboardOwnHighscore(Rankings, CBLeaderboardInterval.Total, 1);
			StartCoroutine("ChangeMenu",UIGroup.OwnRankings);
		}
		
		
		/// <summary>
		/// No bounds check is made here; the page limits come from OnGlobalRankingsLoaded hiding
		/// BtnPrevious on page 1 and BtnNext on the last page.
		/// </summary>
		public void NextGlobalRankingsPage()
		{
			LoadGlobalRankingsPage(rankingsPage+1);
		}
		public void PreviousGlobalRankingsPage()
		{
			LoadGlobalRankingsPage(rankingsPage-1);
		}
		
		/// <summary>
		/// Guarded by loadingMenu rather than menuTransition, so only one page request can be
		/// pending at a time. The callback is subscribed again for every request because it
		/// unsubscribes after each reply.
		/// </summary>
		public void LoadGlobalRankingsPage(int page)
		{
			if(loadingMenu)
				return;
			MasterAudio.PlaySoundAndForget("Click");
			
			loadingMenu = true;
			PleaseWait(1.5f);
			
			rankingsPage = page;
			
			CBManager.instance.OnLeaderboardHighscore += OnGlobalRankingsLoaded;
			CBManager.instance.LeaderboardHighscore(Rankings, CBLeaderboardInterval.Total, page);
		}
		
		void OnGlobalRankingsLoaded(CBLeaderboardScore[] scores, int count, int pagesCount, int page, string error)
		{
			// The page number in the reply is taken as the true page, which replaces the -1
			// placeholder set for the first global request.
			rankingsPage = page;
			if(error != null)
			{
				// An error that looks like a failed host lookup, matched by exact message or by
				// UnknownHostException, is shown as a connection problem; any other error is shown
				// as an action error.
				if(error == "Could not resolve host: games.solbelix.eu; No data record of requested type" || error.Contains("UnknownHostException"))
				{
					StartCoroutine("ShowError","TXTERRORINCONNECTION");
				}
				else
				{
					StartCoroutine("ShowError","TXTERRORINACTION");
				}
				// ChangeMenu was started by name, which is what lets StopCoroutine("ChangeMenu")
				// halt the pending switch to the rankings screen before the return to the main
				// menu.
				StopCoroutine("ChangeMenu");
				menuTransition = false;
				StartCoroutine(ReturnToMainMenu());
				loadingMenu = false;
				CBManager.instance.OnLeaderboardHighscore -= OnGlobalRankingsLoaded;
				return;
			}
			GlobalRankingsScreen.gameObject.SetActive(true);
			if(rankingsPage == 1)
			{
				GlobalRankingsScreen.Find("BtnPrevious").gameObject.SetActive(false);
			}
			else
			{
				GlobalRankingsScreen.Find("BtnPrevious").gameObject.SetActive(true);
			}
			// Example: page 3 of pagesCount 3 shows Previous and hides Next. A reply with
			// pagesCount 0 also hides Next.
			if(rankingsPage >= pagesCount)
			{
				GlobalRankingsScreen.Find("BtnNext").gameObject.SetActive(false);
			}
			else
			{
				GlobalRankingsScreen.Find("BtnNext").gameObject.SetActive(true);
			}
			// Rows left from the previous page are returned to the "Menus" pool before the new
			// ones are spawned, so rows never pile up between pages.
			PoolManager.Pools["Menus"].DespawnAll();
			if(count == 0)
			{
				GlobalRankingsScreen.Find("NoRankings").gameObject.SetActive(true);
				
			}
			else
			{
				GlobalRankingsScreen.Find("NoRankings").gameObject.SetActive(false);
				int i;
				int scoreValue;
				CBLeaderboardScore score;
				Transform rankFlag;
				TextMeshPro txtNumbMesh;
				TextMeshPro txtUserMesh;
				TextMeshPro txtScoreMesh;
				tk2dSprite sprite;
				bool spriteDone;
				int spriteId;
				// At most ten rows are drawn, each 0.15 lower than the last: row 4 sits at y -0.6,
				// slightly in front at z -0.1.
				for(i= 0; i < Mathf.Min(10, scores.Length);i++)
				{
					score = scores[i];
					rankFlag = PoolManager.Pools["Menus"].Spawn("RankFlag");
					rankFlag.parent = GlobalRankingsScreen;
					rankFlag.gameObject.name = i.ToString();
					rankFlag.localPosition = new Vector3(0f,-i*0.15f,-0.1f);
					
					txtNumbMesh = rankFlag.Find("1Number").GetComponent<TextMeshPro>();
					txtNumbMesh.text = "#"+score.rank.ToString();
					txtUserMesh = rankFlag.Find("2User").GetComponent<TextMeshPro>();
					txtScoreMesh = rankFlag.Find("3Score").GetComponent<TextMeshPro>();
					
					sprite = rankFlag.Find("Flag").GetComponent<tk2dSprite>();
					spriteDone = false;
					// An empty username falls back to the localized unknown-user text.
					if(score.user.username == String.Empty)
					{
						txtUserMesh.text = Language.Get("TXTUNKNOWN");
					}
					else
					{
						txtUserMesh.text = score.user.username;
					}
					
					// The flag sprite is looked up by country code. An empty code, or a code with
					// no sprite (id -1), shows the Earth sprite.
					if(score.user.countryCode != string.Empty)
					{
						
						spriteId = sprite.GetSpriteIdByName(score.user.countryCode);
						if(spriteId != -1)
						{
							spriteDone = true;
							sprite.SetSprite(spriteId);
						}
					}
					if(spriteDone == false)
					{
						sprite.SetSprite("Earth");
					}
					// Numeric scores are printed with N0 separators, followed by the level in
					// brackets, for example "12,345 (7)". Scores that do not parse as int are
					// shown as raw text.
					if(int.TryParse(score.score, out scoreValue))
					{
						txtScoreMesh.text = scoreValue.ToString("N0") + " ("+score.level+")";
					}
					else
					{
						txtScoreMesh.text = score.score + " ("+score.level+")";
						
					}
					// Text colour comes from fontGradients: index 6 for the logged-in user's own
					// row, 1 for other players and 2 for friends. Materials 1 and 2 are reassigned
					// only when the number label does not already use them.
					if(score.user.id == CBManager.instance.loggedUser.id)
					{
						txtNumbMesh.fontSharedMaterial = fontGradients[6];
						txtUserMesh.fontSharedMaterial = fontGradients[6];
						txtScoreMesh.fontSharedMaterial = fontGradients[6];
					}
					else if(score.isFriend == false)
					{
						if(txtNumbMesh.fontSharedMaterial != fontGradients[1])
						{
							txtNumbMesh.fontSharedMaterial = fontGradients[1];
							txtUserMesh.fontSharedMaterial = fontGradients[1];
							txtScoreMesh.fontSharedMaterial = fontGradients[1];
						}
					}
					else
					{
						if(txtNumbMesh.fontSharedMaterial != fontGradients[2])
						{
							txtNumbMesh.fontSharedMaterial = fontGradients[2];
							txtUserMesh.fontSharedMaterial = fontGradients[2];
							txtScoreMesh.fontSharedMaterial = fontGradients[2];
						}
					}
				}
			}
			// The loading guard is cleared and the callback removed only after every row is built,
			// so a page tap during the build is ignored.
			loadingMenu = false;
			
			
			CBManager.instance.OnLeaderboardHighscore -= OnGlobalRankingsLoaded;
		}
		




		/// <summary>
		/// Friend ranking paging follows the same scheme as global paging, but goes through the
		/// friend-highscore event and request.
		/// </summary>
		public void NextFriendRankingsPage()
		{
			LoadFriendRankingsPage(rankingsPage+1);
		}
		public void PreviousFriendRankingsPage()
		{
			LoadFriendRankingsPage(rankingsPage-1);
		}
		
		/// <summary>
		/// Like LoadGlobalRankingsPage, this relies on OnFriendRankingsLoaded to clear loadingMenu.
		/// Until it does, later page requests are ignored.
		/// </summary>
		public void LoadFriendRankingsPage(int page)
		{
			if(loadingMenu)
				return;
			MasterAudio.PlaySoundAndForget("Click");
			
			loadingMenu = true;
			PleaseWait(1.5f);

			rankingsPage = page;
			
			CBManager.instance.OnLeaderboardFriendHighscore += OnFriendRankingsLoaded;
			CBManager.instance.LeaderboardFriendHighscore(Rankings, CBLeaderboardInterval.Total, page);
		}
		
		#endregion
	}
}
