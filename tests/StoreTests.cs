using System;
using System.IO;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using VoxelBusters.NativePlugins;
using Xunit;

namespace SolbeLix.Tests
{
	/// <summary>The store, Facebook and the notifications, through the platforms' stand-ins.</summary>
	public class StoreTests
	{
		/// <summary>
		/// The inner json is an escaped string, and the receipt carries a signature field, so it
		/// passes the check that drops unsigned receipts.
		/// </summary>
		const string Receipt = "{\"json\":\"{\\\"orderId\\\":\\\"GPA.1\\\",\\\"productId\\\":\\\"ChainPoints.2500\\\"}\",\"signature\":\"c2lnbmVk\"}";

		static Session InStore()
		{
			Session s = new Session();
			s.ToMainMenu();
			s.Do("press RequestBuyChainPoints\nwait 1");
			return s;
		}

		[Fact]
		public void TheStoreShowsThePricesAndEveryPurchaseEndsUnpaid()
		{
			using (Session s = new Session())
			{
				// A power-up unlocked: New game opens the power-ups menu, which has a store button.
				ObscuredPrefs.SetBool("PowerUpDoubleExplosion", true);
				s.ToMainMenu();
				// Three ways into the store: from the main menu, from upgrades and from the
				// power-ups menu. Each one returns to the main menu afterwards.
				foreach (string from in new[] { "", "press RequestUpgradeMenu\nwait 1\n", "press NewGameButton\nwait 1\n" })
				{
					string screen = s.Do(from + "press RequestBuyChainPoints\nwait 1\nshow");
					Assert.Contains("MenuStore/25CPPrice: $0.99", screen);
					Assert.Contains("MenuStore/250CPPrice: $4.99", screen);
					Assert.Contains("MenuStore/2500CPPrice: $19.99", screen);
					Assert.Contains("MenuStore/25000CPPrice: $99.99", screen);
					s.Do("press ReturnToMainMenu\nwait 1");
				}
				s.Do("press RequestBuyChainPoints\nwait 1");
				foreach (string pack in new[] { "25", "250", "2500", "25000" })
				{
					// Every pack ends, after 1.5 s, with the error and the balance still at zero.
					string screen = s.Do("press RequestPurchase" + pack + "CP\nwait 1.5\nshow");
					Assert.Contains("MenuError/Text: The purchase could not be completed.", screen);
					Assert.Contains("ChainPoints: 000000", screen);
					s.Do("press DismissError\nwait 1");
				}
				// No scene button sends the credit itself.
				string refused = s.Do("press ApplyPurchasedItem\nwait 1\nshow");
				Assert.Contains("no button sends ApplyPurchasedItem", refused);
				Assert.Contains("ChainPoints: 000000", refused);
				// A restore with nothing bought reports an error.
				Assert.Contains("MenuError/Text: You didn't purchase anything yet.", s.Do("press RequestRestoreTransactions\nwait 1\nshow"));
			}
		}

		[Fact]
		public void WithoutBillingTheStoreGivesTheConnectionOrTheActionError()
		{
			string badCatalog = Path.GetTempFileName();
			// Truncated JSON, so the catalog cannot be parsed.
			File.WriteAllText(badCatalog, "{ \"items\": [");
			try
			{
				// No store reached: billing never initialised.
				Unibiller.CatalogPath = badCatalog + ".missing";
				using (Session s = new Session())
				{
					s.ToMainMenu();
					Assert.Contains("MenuError/Text: Could not connect to the server.", s.Do("press RequestBuyChainPoints\nwait 1\nshow"));
				}
				// The store answered with an error: initialised, not active.
				Unibiller.CatalogPath = badCatalog;
				using (Session s = new Session())
				{
					s.ToMainMenu();
					string screen = s.Do("press RequestBuyChainPoints\nwait 1\nshow");
					Assert.Contains("MenuError/Text: Something went wrong.", screen);
					Assert.DoesNotContain("MenuStore", screen);
				}
			}
			finally
			{
				// Cleared so later sessions use the default catalog again.
				Unibiller.CatalogPath = null;
				File.Delete(badCatalog);
			}
		}

		[Fact]
		public void ASecondPurchaseRequestIsRefusedWhileOneRuns()
		{
			using (Session s = InStore())
			{
				// Counted before the presses, so the later comparison measures only this test's
				// requests.
				int requests = Analytics.gua.Hits.Count(h => h.Contains("RequestPurchase"));
				// Three requests in one step: only the first may go out.
				s.Do("press RequestPurchase25CP\npress RequestPurchase2500CP\npress RequestRestoreTransactions\nwait 0.5");
				Assert.Equal(requests + 1, Analytics.gua.Hits.Count(h => h.Contains("RequestPurchase")));
				Assert.Equal("ChainPoints.25", Unibiller.PendingPurchase.Id);
				string screen = s.Do("wait 1\nshow");
				Assert.Contains("MenuError/Text: The purchase could not be completed.", screen);
				// Once the purchase has failed, nothing is left pending.
				Assert.Null(Unibiller.PendingPurchase);
			}
		}

		[Fact]
		public void ARestoreForcedByAPendingPurchaseBuysAgainInsteadOfAnswering()
		{
			using (Session s = InStore())
			{
				s.Do("press RequestPurchase250CP\nwait 0.2");
				Unibiller.TestFailPending();
				s.Do("wait 0.2");
				// The restore found nothing and the purchase is asked for again, silently.
				Assert.Equal("ChainPoints.250", Unibiller.PendingPurchase.Id);
				Assert.DoesNotContain("MenuError", s.Screen());
				// The repeated request still ends in the usual error.
				string screen = s.Do("wait 1.5\nshow");
				Assert.Contains("MenuError/Text: The purchase could not be completed.", screen);
			}
		}

		[Fact]
		public void ACompletedPurchaseIsCheckedAndTheRefusedReceiptCreditsNothing()
		{
			using (Session s = InStore())
			{
				StringWriter log = new StringWriter();
				// The server log records the paths it is asked for, which shows whether the
				// receipt check ran.
				s.Server.Log = log;
				// A receipt without a signature is dropped before the check.
				s.Do("press RequestPurchase25CP");
				// This receipt has no signature.
				Unibiller.TestCompletePurchase("ChainPoints.25", "{\"json\":\"{}\"}");
				s.Do("wait 0.5");
				Assert.DoesNotContain("checkAndroid.php", log.ToString());
				Assert.Equal(0, Unibiller.TransactionCount);
				// A well-formed one is checked, and refused: "KO".
				s.Do("press RequestPurchase2500CP");
				Unibiller.TestCompletePurchase("ChainPoints.2500", Receipt);
				string screen = s.Do("wait 2\nshow");
				Assert.Contains("checkAndroid.php", log.ToString());
				Assert.Contains("ChainPoints: 000000", screen);
				Assert.DoesNotContain("MenuSuccess", screen);
				Assert.Equal(0, Unibiller.TransactionCount);
				// The menus answer again.
				s.Do("press RequestPurchase250CP");
				// A new request is accepted, so the refused receipt left nothing blocking the
				// store.
				Assert.Equal("ChainPoints.250", Unibiller.PendingPurchase.Id);
			}
		}

		[Fact]
		public void ARefundLowersTheBalanceNeverUnderZero()
		{
			using (Session s = new Session())
			{
				s.ToMainMenu();
				// A balance of 260.
				ObscuredPrefs.SetInt("ChainPoints", 260);
				// 260 - 250 leaves 10.
				Unibiller.TestRefund("ChainPoints.250");
				Assert.Contains("ChainPoints: 000010", s.Screen());
				// 10 - 25 would be -15, which is held at 0.
				Unibiller.TestRefund("ChainPoints.25");
				Assert.Contains("ChainPoints: 000000", s.Screen());
			}
		}

		/// <summary>A web service stand-in shared by several runs, with its own content.</summary>
		static WebService.Server Service()
		{
			WebService.Server server = new WebService.Server(otherGamesInfoPath: Path.Combine(AppContext.BaseDirectory, "Data", "OtherGamesInfo.txt"));
			// Session only starts and stops servers it creates itself, so this one lasts across
			// sessions until the test stops it.
			server.Start(0);
			return server;
		}

		static Session ToLogin(string prefsFile, WebService.Server server)
		{
			Session s = new Session(prefsFile, server);
			s.ToMainMenu();
			s.Do("press RequestSocial\nwait 2");
			return s;
		}

		/// <summary>
		/// A template for string.Format, where {0} is the nickname typed in.
		/// </summary>
		const string ConnectAs = "press SolbeLixConnectWithFB\nwait 1\ntype SolbeLixFBNickname {0}\npress SolbeLixFBSetNickname\nwait 2";

		[Fact]
		public void FacebookConnectsWithANicknameAndListsFacebookPlayers()
		{
			string prefs = Path.GetTempFileName();
			WebService.Server server = Service();
			try
			{
				// Bob registers first on the shared server, so he shows up later in Alice's list
				// of Facebook players.
				using (Session bob = ToLogin(null, server))
					bob.Do("fb bob\n" + string.Format(ConnectAs, "Bob"));
				using (Session s = ToLogin(prefs, server))
				{
					// No identity: the dialog is cancelled and the wait clears.
					Assert.Contains("MenuLogin/BtnLoginFB", s.Do("fb\npress SolbeLixConnectWithFB\nwait 1\nshow"));
					Assert.False(MenuLogic.instance.loadingMenu);
					Assert.Contains("NicknameQuestion", s.Do("fb alice\npress SolbeLixConnectWithFB\nwait 1\nshow"));
					// Each pair is a nickname and part of the error it must produce: empty,
					// letters outside plain ASCII, and digits only.
					foreach (string[] refused in new[] { new[] { "", "Please enter" }, new[] { "Ñandú", "plain letters" }, new[] { "12345", "only numbers" } })
					{
						Assert.Contains(refused[1], s.Do("type SolbeLixFBNickname " + refused[0] + "\npress SolbeLixFBSetNickname\nwait 1\nshow"));
						s.Do("press DismissError\nwait 1");
					}
					Assert.Contains("MenuSuccess/Text: You are logged in!", s.Do("type SolbeLixFBNickname Alice\npress SolbeLixFBSetNickname\nwait 2\nshow"));
				}
				// A new session on the same prefs file finds the log-in still in place.
				using (Session s = new Session(prefs, server))
				{
					s.ToMainMenu();
					Assert.Contains("MenuSuccess/Text: You are logged in!", s.Screen());
					Assert.Contains("MenuAddFriends/BtnFriendsFromFB", s.Do("press SuccessTouched\npress RequestSocial\nwait 2\npress RequestAddFriends\nwait 2\nshow"));
					Assert.Contains("MenuNewFBFriends/0/1User: Bob", s.Do("press RequestNewFBFriendsList\nwait 2\nshow"));
					string screen = s.Do("click StartMenu/MenuNewFBFriends/0/BtnAdd\nwait 2\nshow");
					Assert.Contains("MenuSuccess/Text: You have a new friend!", screen);
					// Once added, Bob drops out of the list.
					Assert.DoesNotContain("Bob", screen);
					s.Do("press SolbeLixLogOut\nwait 2");
					Assert.False(FB.IsLoggedIn);
				}
			}
			finally
			{
				FB.HostIdentity = null;
				server.Stop();
				File.Delete(prefs);
			}
		}

		[Fact]
		public void FacebookErrorsAreShown()
		{
			try
			{
				using (Session s = ToLogin(null, null))
				{
					// Alice is created directly on the server, so the nickname is taken when
					// Facebook log-in asks for it.
					s.Do("call CBManager.CreateUser Alice secret\nwait 0.5");
					FB.HostError = "The log-in dialog failed";
					Assert.Contains("MenuError/Text: Something went wrong.", s.Do("fb dave\npress SolbeLixConnectWithFB\nwait 1\nshow"));
					FB.HostError = null;
					s.Do("press DismissError\nwait 1");
					Assert.Contains("MenuError/Text: This user name is already taken.", s.Do(string.Format(ConnectAs, "Alice") + "\nshow"));
				}
			}
			finally
			{
				FB.HostIdentity = null;
				FB.HostError = null;
			}
		}

		static void AssertNotified(Session s, string commands)
		{
			// Cleared first, so the notification checked is one these commands scheduled.
			NPBinding.NotificationService.CancelAllLocalNotification();
			s.Do(commands);
			CrossPlatformNotification n = NPBinding.NotificationService.ScheduledNotification;
			Assert.NotNull(n);
			Assert.StartsWith("You are number 1 in the world rankings with 90,000 points!", n.AlertBody);
			// The notification must fire 48 hours ahead, within a window of 0.1 h.
			Assert.InRange(n.FireDate, DateTime.Now.AddHours(47.9), DateTime.Now.AddHours(48));
		}

		[Fact]
		public void ALeaderboardPositionSchedulesANotification()
		{
			string prefs = Path.GetTempFileName();
			WebService.Server server = Service();
			try
			{
				// A new record while logged out: the position check.
				using (Session s = new Session(prefs, server))
				{
					s.ToMainMenu();
					// A record of 90000 set while logged out.
					AssertNotified(s, "call MenuLogic.SetRecord 90000 8\nwait 1");
				}
				using (Session s = new Session(prefs, server))
				{
					// At start while logged out, then at log-in (the record is sent).
					AssertNotified(s, "wait 7");
					AssertNotified(s, "press RequestSocial\nwait 2\nfb erin\n" + string.Format(ConnectAs, "Erin"));
				}
				// At the next run's log-in: the account's best.
				using (Session s = new Session(prefs, server))
					AssertNotified(s, "wait 7");
			}
			finally
			{
				// Reset, since the identity set by fb outlives the sessions.
				FB.HostIdentity = null;
				server.Stop();
				File.Delete(prefs);
			}
		}
	}
}
