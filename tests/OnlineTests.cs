/*
 * Runs the game's online screens against a local web service and checks the screen dumps. Player
 * and Post set up the other accounts, scores and friend links directly with form posts, while
 * LogIn and Create type into the game's own forms through a Session. NextRun shuts the engine down
 * and starts the next run on the same server, either on the same prefs file or as a fresh device,
 * so state carries between runs through the server and the prefs file. PlayToGameOver plays a real
 * game so its record gets sent. ObscuredPrefs values are set before the steps that read them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using UnityEngine;
using VoxelBusters.NativePlugins;
using Xunit;

namespace SolbeLix.Tests
{
	/// <summary>The online jobs: the game's screens against the web service stand-in.</summary>
	public class OnlineTests
	{
		/// <summary>
		/// One client is shared by every test, so posts reuse its connections rather than opening a
		/// client each time.
		/// </summary>
		static readonly HttpClient http = new HttpClient();

		/// <summary>Another player, made on the server as their own device would: created, logged
		/// in, with a score (0: none) and the friends they added.</summary>
		static void Player(Session s, string name, int score = 0, params string[] friends)
		{
			// The account is created with the plain password, but the log-in below sends the
			// lowercase hex MD5 of it, which is what the login action is given here.
			Post(s, "users.php", "action", "create", "Username", name, "Password", "pw");
			string md5 = Convert.ToHexString(MD5.HashData(Encoding.ASCII.GetBytes("pw"))).ToLowerInvariant();
			// The reply's message field is itself a JSON string, so it is parsed twice to reach
			// the user's Id and GUID, the two credentials the score and contact posts need.
			JsonElement user = JsonDocument.Parse(JsonDocument.Parse(Post(s, "users.php", "action", "login", "Username", name, "Password", md5))
				.RootElement.GetProperty("message").GetString()).RootElement;
			string id = user.GetProperty("Id").ToString(), token = user.GetProperty("GUID").GetString();
			// The score goes to leaderboard 5 at level 4; a score of 0 skips the post, leaving the
			// player without a row.
			if (score > 0)
				Post(s, "leaderboards.php", "action", "score", "UID", id, "UGUID", token, "IdLeaderboard", "5", "Score", score.ToString(), "Level", "4");
			// Each name is saved as a contact in state 0, which is how the later tests make a
			// friend request to that player.
			foreach (string friend in friends)
				Post(s, "contacts.php", "action", "save", "UID", id, "UGUID", token, "Username", friend, "State", "0");
		}

		static string Post(Session s, string file, params string[] pairs)
		{
			// pairs alternate field name and value; with an odd count the last name is dropped by
			// the integer division. Result blocks until the reply body has been read.
			var fields = Enumerable.Range(0, pairs.Length / 2).Select(i => new KeyValuePair<string, string>(pairs[2 * i], pairs[2 * i + 1]));
			return http.PostAsync(s.Server.Url + file, new FormUrlEncodedContent(fields)).Result.Content.ReadAsStringAsync().Result;
		}

		static string LogIn(Session s, string name, string password)
		{
			// Starts from the main menu: opens the social screen while logged out, fills the
			// log-in form and waits three seconds for the reply before dumping.
			return s.Do("press RequestSocial\nwait 2\ntype SolbeLixUsernameLogin " + name + "\ntype SolbeLixPasswordLogin " + password
				+ "\npress SolbeLixLogin\nwait 3\nshow");
		}

		static string Create(Session s, string name, string password, string email = "")
		{
			// Expects the new-account form to be open. The dump is taken before DismissError, so
			// an error's text is in the returned string and the form is free again for the next
			// attempt.
			return s.Do("type SolbeLixUsernameNewAcc " + name + "\ntype SolbeLixPasswordNewAcc " + password + "\ntype SolbeLixEmailNewAcc " + email
				+ "\npress SolbeLixConfirmNewAccount\nwait 1\nshow\npress DismissError\nwait 1");
		}

		/// <summary>The next run on this device (or, with otherDevice, a first run on another),
		/// against the same server.</summary>
		static Session NextRun(Session s, bool otherDevice = false)
		{
			// The running engine is shut down first so the new Session starts from a clean scene;
			// the prefs file is kept unless otherDevice, the server object is shared so accounts
			// carry over, and the run is online exactly when a server exists.
			EngineHost.Shutdown();
			return new Session(otherDevice ? null : s.PrefsFile, s.Server, s.Server != null);
		}

		static string Material(string path)
		{
			// Name of the shared font material on the text at path; the rankings mark their rows
			// by which material each one carries.
			return GameObject.Find(path).GetComponent<TextMeshPro>().fontSharedMaterial.name;
		}

		/// <summary>A game: the first gem passes level 1, then taps far from every gem until the
		/// level fails; back to the menu.</summary>
		static void PlayToGameOver(Session s)
		{
			s.Do("press NewGameButton\nwait 5");
			// Tapping the first gem is enough to pass level 1.
			Vector2 gem = s.Gems()[0];
			s.Do("tap " + gem.x + " " + gem.y);
			// At most 18 further levels are tried; the loop leaves as soon as game over shows.
			for (int level = 2; level < 20; level++)
			{
				string screen = s.Screen();
				// Waits up to 60 half-second steps, 30 s in all, for the next level's two-digit
				// label, such as 02, or the game-over text.
				for (int i = 0; i < 60 && !screen.Contains("LevelTXT: " + level.ToString("00")) && !screen.Contains("GameOverTXT"); i++)
					screen = s.Do("wait 0.5\nshow");
				if (screen.Contains("GameOverTXT"))
					break;
				s.Do("wait 4");
				Vector2[] gems = s.Gems();
				// Candidate taps form a grid of 40-pixel steps, x from 200 to 1760 and y from 240
				// to 880; the point whose nearest gem is farthest away is chosen, so the tap hits
				// nothing and the level fails.
				var far = (from x in Enumerable.Range(5, 40) from y in Enumerable.Range(6, 17) select new Vector2(x * 40, y * 40))
					.OrderByDescending(p => gems.Min(g => (g - p).magnitude)).First();
				s.Do("tap " + far.x + " " + far.y);
			}
			s.Do("wait 3\npress GameOverReturn\nwait 4");
		}

		[Fact]
		public void AnAccountIsCreatedLoggedIntoAgainOnTheNextRunAndLoggedOut()
		{
			using (Session s = new Session())
			{
				s.ToMainMenu();
				s.Do("press RequestSocial\nwait 2\npress SolbeLixNewAccount\nwait 2");
				// Each Create dismisses its error, so the checks run one after another on the same
				// form: empty name, empty password, a name with characters outside the allowed
				// set, an all-digit name, a malformed e-mail, then a valid account.
				Assert.Contains("MenuError/Text: Please enter a user name.", Create(s, "", ""));
				Assert.Contains("MenuError/Text: Please enter a password.", Create(s, "ana", ""));
				Assert.Contains("MenuError/Text: The user name may only use plain letters, digits and signs.", Create(s, "añа", "pw1"));
				Assert.Contains("MenuError/Text: The user name cannot be only numbers.", Create(s, "12345", "pw1"));
				Assert.Contains("MenuError/Text: Please enter a valid e-mail address.", Create(s, "ana", "pw1", "ana-at-mail"));
				Assert.Contains("MenuSuccess/Text: Your account has been created!", Create(s, "ana", "pw1", "ana@mail.example"));
				// The five-second wait lets the success message go before logging out.
				string screen = s.Do("wait 5\npress SolbeLixLogOut\nwait 3\nshow");
				Assert.Contains("MenuSuccess/Text: You are logged out.", screen);
				// A wrong password gives the same error as an unknown name.
				Assert.Contains("MenuError/Text: Wrong user name or password.", LogIn(s, "ana", "pw2"));
				s.Do("press DismissError\nwait 1");
				StringWriter printed = new StringWriter();
				TextWriter console = Console.Out;
				Console.SetOut(printed);
				// ForgotPassword opens a web page, which shows up as an [OpenURL] line on the
				// console.
				s.Do("press ForgotPassword");
				Console.SetOut(console);
				Assert.StartsWith("[OpenURL] https://", printed.ToString());
				// Only the password is typed again; the name from the failed attempt is still in
				// its field.
				screen = s.Do("type SolbeLixPasswordLogin pw1\npress SolbeLixLogin\nwait 3\nshow");
				Assert.Contains("MenuSuccess/Text: You are logged in!", screen);
				using (Session next = NextRun(s))
				{
					// The next run on the same prefs logs in by itself from the saved credentials,
					// and the social screen then opens its own menu rather than the log-in form.
					Assert.Contains("MenuSuccess/Text: You are logged in!", next.Do("wait 8\nshow"));
					Assert.Contains("MenuSocial/BtnRankings", next.Do("press RequestSocial\nwait 2\nshow"));
				}
			}
		}

		[Fact]
		public void EachServerErrorTheGameMapsShowsItsText()
		{
			using (Session s = new Session())
			{
				// One player is made directly and a second with an e-mail address, so the game's
				// own attempts can collide with both.
				Player(s, "bob");
				Post(s, "users.php", "action", "create", "Username", "cat", "Password", "pw", "Email", "cat@mail.example");
				s.ToMainMenu();
				s.Do("press RequestSocial\nwait 2\npress SolbeLixNewAccount\nwait 2");
				// The taken-name check ignores case: the existing name in capitals still collides.
				Assert.Contains("MenuError/Text: This user name is already taken.", Create(s, "BOB", "pw1"));
				Assert.Contains("MenuError/Text: This e-mail address is already registered.", Create(s, "ana", "pw1", "cat@mail.example"));
				// A free name creates the account and logs in, so the friend screen can be
				// reached.
				Create(s, "ana", "pw1");
				s.Do("wait 5\npress RequestSocial\nwait 2\npress RequestAddFriends\nwait 2");
				// Adding one's own name and adding a name with no account each map to their own
				// error text.
				Assert.Contains("MenuError/Text: You cannot add yourself as a friend.", s.Do("type InputAddFriend ana\npress AddFriend\nwait 1\nshow"));
				Assert.Contains("MenuError/Text: This user does not exist.", s.Do("press DismissError\nwait 1\ntype InputAddFriend nobody\npress AddFriend\nwait 1\nshow"));
			}
		}

		[Fact]
		public void RankingsShowTheRecordsSentWithOwnAndFriendsRowsMarked()
		{
			using (Session s = new Session())
			{
				// Two players score 900 and 2000; the third, logged in below, has no score yet and
				// has added the 900 player as a friend.
				Player(s, "bob", 900);
				Player(s, "carl", 2000);
				Player(s, "ana", 0, "bob");
				s.ToMainMenu();
				// A record made offline is sent at the log-in; its position schedules the notification.
				ObscuredPrefs.SetInt("bestRecordNotSent11", 500);
				ObscuredPrefs.SetInt("bestRecordLevelNotSent11", 3);
				LogIn(s, "ana", "pw");
				Assert.StartsWith("You are number 3 in the world rankings with 500 points", NPBinding.NotificationService.ScheduledNotification.AlertBody);
				string screen = s.Do("press RequestSocial\nwait 2\npress RequestRankings\nwait 2\npress RequestGlobalRankings\nwait 3\nshow");
				// Row paths are row index then column: row 0 is the leader, row 1 the 900 score,
				// and each score shows its level in brackets.
				Assert.Contains("MenuGlobalRankings/0/2User: carl", screen);
				Assert.Contains("MenuGlobalRankings/1/3Score: 900 (4)", screen);
				Assert.Contains("MenuGlobalRankings/2/3Score: 500 (3)", screen);
				// The top row, the friend's row and the player's own row each carry a different
				// material.
				Assert.Equal("Gradient1", Material("StartMenu/MenuGlobalRankings/0/2User"));
				Assert.Equal("Gradient2", Material("StartMenu/MenuGlobalRankings/1/2User"));
				Assert.Equal("Gradient6", Material("StartMenu/MenuGlobalRankings/2/2User"));
				screen = s.Do("press ReturnToMainMenu\nwait 2\npress RequestRankings\nwait 2\npress RequestFriendRankings\nwait 3\nshow");
				// Friend rankings list only the player and the friend, so the leader is absent and
				// the prompt to add friends still shows.
				Assert.Contains("MenuFriendsRankings/1/2User: ana", screen);
				Assert.DoesNotContain("carl", screen);
				Assert.Contains("MenuFriendsRankings/RankingAlone: Add friends to compete with them!", screen);
				// A game's record is sent when the game ends: the own best scores now hold two.
				s.Do("press ReturnToMainMenu\nwait 2\npress ReturnToMainMenu\nwait 2");
				// The game's score is sent at game over, so the player's own list now has a second
				// row, numbered #2.
				PlayToGameOver(s);
				screen = s.Do("press RequestSocial\nwait 2\npress RequestRankings\nwait 2\npress RequestOwnRankings\nwait 3\nshow");
				Assert.Contains("/3Score: 500 (3)", screen);
				Assert.Contains("MenuOwnRankings/1/1Number: #2", screen);
			}
		}

		[Fact]
		public void AFriendRequestIsSeenAcceptedListedAndRemoved()
		{
			using (Session bob = new Session())
			{
				Player(bob, "ana");
				bob.ToMainMenu();
				bob.Do("press RequestSocial\nwait 2\npress SolbeLixNewAccount\nwait 2");
				Create(bob, "bob", "pw2");
				// Adding the existing player from the game sends a request and shows the success
				// text.
				string screen = bob.Do("wait 5\npress RequestSocial\nwait 2\npress RequestAddFriends\nwait 2\ntype InputAddFriend ana\npress AddFriend\nwait 1\nshow");
				Assert.Contains("MenuSuccess/Text: You have a new friend!", screen);
				// The second session is another device with no prefs file, so it starts logged
				// out.
				using (Session ana = NextRun(bob, true))
				{
					ana.ToMainMenu();
					// The notice may come with the log-in reply or a few seconds later, so both
					// dumps are searched.
					Assert.Contains("MenuSuccess/Text: You have new friend requests!", LogIn(ana, "ana", "pw") + ana.Do("wait 5\nshow"));
					Assert.Contains("MenuCheckNewFriends/0/1User: bob", ana.Do("press RequestSocial\nwait 2\npress RequestCheckNewFriends\nwait 3\nshow"));
					// Accepting the only request empties the list.
					screen = ana.Do("click StartMenu/MenuCheckNewFriends/0/BtnAdd\nwait 2\nshow");
					Assert.Contains("MenuCheckNewFriends/NoRequests: No friend requests.", screen);
					// Waiting four seconds lets the success message clear before leaving the
					// screen.
					Assert.Contains("MenuFriendsList/0/1User: bob", ana.Do("wait 4\npress ReturnToMainMenu\nwait 2\npress RequestFriendsList\nwait 3\nshow"));
					// Removing the only friend shows the removal message together with the
					// empty-list text.
					screen = ana.Do("click StartMenu/MenuFriendsList/0/BtnRemove\nwait 2\nshow");
					Assert.Contains("MenuSuccess/Text: Friend removed.", screen);
					Assert.Contains("MenuFriendsList/NoFriends: No friends yet.", screen);
				}
			}
		}

		[Fact]
		public void PagesStopAtTheirEndsAndTheRequestListShrinks()
		{
			using (Session s = new Session())
			{
				Player(s, "ana");
				// Players u01 to u23 score 100 to 2300; the first seven also send a request to the
				// player who logs in below.
				for (int i = 1; i <= 23; i++)
					Player(s, "u" + i.ToString("00"), 100 * i, i <= 7 ? new[] { "ana" } : new string[0]);
				s.ToMainMenu();
				// The offline record of 150 beats only u01's 100, so the player is #23 of 24.
				ObscuredPrefs.SetInt("bestRecordNotSent11", 150);
				LogIn(s, "ana", "pw");
				// 24 rows: ana's 23rd is on the third and last page, shown first.
				string screen = s.Do("press RequestSocial\nwait 2\npress RequestRankings\nwait 2\npress RequestGlobalRankings\nwait 3\nshow");
				// Pages hold ten rows, so #21 to #24 are on the third page and #23 is its row 2;
				// the last page has no Next button.
				Assert.Contains("MenuGlobalRankings/2/2User: ana", screen);
				Assert.Contains("MenuGlobalRankings/2/1Number: #23", screen);
				Assert.Contains("BtnPrevious", screen);
				Assert.DoesNotContain("BtnNext", screen);
				screen = s.Do("click StartMenu/MenuGlobalRankings/BtnPrevious\nwait 2\nshow");
				// The page before ends with #20 in row 9.
				Assert.Contains("MenuGlobalRankings/9/1Number: #20", screen);
				Assert.Contains("BtnNext", screen);
				screen = s.Do("click StartMenu/MenuGlobalRankings/BtnPrevious\nwait 2\nshow");
				// The first page starts with the top scorer and has no Previous button.
				Assert.Contains("MenuGlobalRankings/0/2User: u23", screen);
				Assert.DoesNotContain("BtnPrevious", screen);
				// Seven requests: six on the first page, one on the second.
				screen = s.Do("press ReturnToMainMenu\nwait 2\npress RequestCheckNewFriends\nwait 3\nshow");
				// Row indexes run on across pages: u01 to u06 are rows 0 to 5 on the first page,
				// u07 is row 6 on the next.
				Assert.Contains("MenuCheckNewFriends/5/1User: u06", screen);
				Assert.Contains("MenuCheckNewFriends/BtnNext", screen);
				screen = s.Do("click StartMenu/MenuCheckNewFriends/BtnNext\nwait 1\nshow");
				Assert.Contains("MenuCheckNewFriends/6/1User: u07", screen);
				Assert.DoesNotContain("BtnNext", screen);
				// Accepting the last one leaves six: back to one page.
				screen = s.Do("click StartMenu/MenuCheckNewFriends/6/BtnAdd\nwait 2\nshow");
				Assert.Contains("MenuCheckNewFriends/5/1User: u06", screen);
				Assert.DoesNotContain("BtnPrevious", screen);
				Assert.DoesNotContain("BtnNext", screen);
				// Ignoring row 0 drops the first request and the rest move up, so u02 becomes row
				// 0 and only five rows remain.
				screen = s.Do("click StartMenu/MenuCheckNewFriends/0/BtnIgnore\nwait 2\nshow");
				Assert.Contains("MenuCheckNewFriends/0/1User: u02", screen);
				Assert.DoesNotContain("MenuCheckNewFriends/5/", screen);
			}
		}

		/// <summary>A run on the given day: started with the saved log-in, the screen after it.</summary>
		static string RunOnDay(Session first, int day)
		{
			// The server's date decides the prize day; each run is a fresh Session on the same
			// prefs, so the saved log-in happens by itself within the nine-second wait.
			first.Server.Today = new DateTime(2026, 3, day);
			using (Session s = NextRun(first))
				return s.Do("wait 9\nshow");
		}

		[Fact]
		public void TheDailyPrizeComesOnceADayAndGrowsWithTheDaysInARow()
		{
			using (Session s = new Session())
			{
				Player(s, "ana");
				s.Server.Today = new DateTime(2026, 3, 1);
				s.ToMainMenu();
				string screen = LogIn(s, "ana", "pw");
				// The first log-in of a day gives 5 points.
				Assert.Contains("MenuPrize/Points: 5", screen);
				Assert.Contains("ChainPoints: 000005", screen);
				// A second run on the same day gives no prize, and the total stays at 5.
				screen = RunOnDay(s, 1);
				Assert.DoesNotContain("MenuPrize", screen);
				Assert.Contains("ChainPoints: 000005", screen);
				// Consecutive days give 5, 15, 40 and 100, so after the fourth day the total is 5
				// + 15 + 40 + 100 = 160; the fifth day starts again at 5.
				Assert.Contains("MenuPrize/Points: 15", RunOnDay(s, 2));
				Assert.Contains("MenuPrize/Points: 40", RunOnDay(s, 3));
				screen = RunOnDay(s, 4);
				Assert.Contains("MenuPrize/Points: 100", screen);
				Assert.Contains("ChainPoints: 000160", screen);
				Assert.Contains("MenuPrize/Points: 5", RunOnDay(s, 5));
				// A day missed: the count starts again.
				Assert.Contains("MenuPrize/Points: 5", RunOnDay(s, 7));
				Assert.Contains("MenuPrize/Points: 15", RunOnDay(s, 8));
			}
		}

		[Fact]
		public void EachLogInOfARunGetsItsAccountsPrize()
		{
			using (Session s = new Session())
			{
				Player(s, "ana");
				Player(s, "bea");
				s.ToMainMenu();
				// Each account gets its own prize in the same run: after a log-out, the second
				// account's log-in gives 5 again and the device total reaches 10.
				Assert.Contains("MenuPrize/Points: 5", LogIn(s, "ana", "pw"));
				// Dismisses the prize, walks through options and account to log out, then back to
				// the main menu.
				s.Do("press DismissPrize\nwait 1\npress ReturnToMainMenu\nwait 1\npress RequestOptions\nwait 1\npress RequestAccountOptions\nwait 1\npress SolbeLixLogOut\nwait 5\npress ReturnToMainMenu\nwait 1\npress ReturnToMainMenu\nwait 1");
				string screen = LogIn(s, "bea", "pw");
				Assert.Contains("MenuPrize/Points: 5", screen);
				Assert.Contains("ChainPoints: 000010", screen);
			}
		}

		[Fact]
		public void UpgradesAndPowerUpsFollowTheAccountToAnotherDevice()
		{
			using (Session s = new Session())
			{
				Player(s, "ana");
				Player(s, "cy");
				// The device's own: points to buy with, a power-up unlocked before any log-in.
				ObscuredPrefs.SetInt("ChainPoints", 200);
				ObscuredPrefs.SetBool("PowerUpDoubleExplosion", true);
				s.ToMainMenu();
				LogIn(s, "ana", "pw");
				s.Do("wait 5\npress RequestUpgradeMenu\nwait 2\npress UpgradeExplosionSize\nwait 1");
				// The logged-in account's server inventory holds explosion size at quantity 2 and
				// the power-up at 1, so both the purchase and the device's earlier unlock were
				// stored on the account.
				string inventory = s.Do("call CBManager.LoadInventory me EPChainReaction\nwait 1");
				Assert.Contains("name=\"EPChainReactionExplosionSize\", quantity=2", inventory);
				Assert.Contains("name=\"EPChainReactionPUDoubleExplosion\", quantity=1", inventory);
				// Another account on this device has none of the linked account's upgrades.
				s.Do("press ReturnToMainMenu\nwait 2\npress SolbeLixLogOut\nwait 4");
				LogIn(s, "cy", "pw");
				// A second account logged in on the same device sees the base level with no bonus.
				Assert.Contains("MenuUpgrades/levelUpgradeSize: 1 (+ 0%)", s.Do("wait 5\npress RequestUpgradeMenu\nwait 2\nshow"));
				// Another device, whose upgrades stay its own linked account's.
				using (Session other = NextRun(s, true))
				{
					other.ToMainMenu();
					// This device already has a linked account, set before the log-in.
					ObscuredPrefs.SetString("LinkedAccount", "bob");
					LogIn(other, "ana", "pw");
					// Logged in as the first account, this device shows level 2 at +5%; after
					// logging out it falls back to level 1.
					Assert.Contains("MenuUpgrades/levelUpgradeSize: 2 (+ 5%)", other.Do("wait 5\npress RequestUpgradeMenu\nwait 2\nshow"));
					other.Do("press ReturnToMainMenu\nwait 2\npress SolbeLixLogOut\nwait 4");
					Assert.Contains("MenuUpgrades/levelUpgradeSize: 1 (+ 0%)", other.Do("press RequestUpgradeMenu\nwait 2\nshow"));
				}
			}
		}

		[Fact]
		public void TheClientsOtherCallsAnswerOnceAndLeaveNothingSubscribed()
		{
			using (Session s = new Session())
			{
				Player(s, "bob");
				s.ToMainMenu();
				// The calls run one second apart, and each one's callback or return value is
				// printed into the returned text in order.
				string calls = s.Do(string.Join("\nwait 1\n", "call CBManager.CreateUser ana pw1", "call CBManager.Login ana pw1",
					"call CBManager.UpdateUser {\"CustomData\":{\"color\":\"red\"}}", "call CBManager.LoadUser 2", "call CBManager.UserExists bob",
					"call CBManager.LoadLeaderboard 5", "call CBManager.AchievementProgress 2 50", "call CBManager.LoadAchievements",
					"call CBManager.UpdateUserFile {\"Id\":0} hello", "call CBManager.LoadUserFiles me", "call CBManager.RemoveUserFile {\"Id\":1}",
					"call CBManager.LoadNews 2 2", "call CBManager.SendMail bob Hi Hello false", "call CBManager.LoadMails true 1 10",
					"call CBManager.ReadMail 1", "call CBManager.RemoveMail 1", "call CBManager.DeleteUser ana pw1", "call CBManager.UserExists ana",
					"call CBManager.CaptureScreenShot", "call CBManager.EncryptMD5 abc"));
				string[] expected = {
					"OnCreateUser(CBUser{id=2, username=\"ana\"", "OnLogin(CBUser{id=2, username=\"ana\"", "customData={\"color\":\"red\"}}, null)",
					"OnUserLoaded(CBUser{id=2", "OnUserExists(True, null, True)", "title=\"Chain Reaction Highscores\"", "OnAchievementProgress(True, null)",
					"OnAchievementsLoaded([CBAchievement{id=1}, CBAchievement{id=2}", "OnUserFileUpdated(True, null)", "OnUserFilesLoaded([CBUserFile{id=1}], null)",
					"OnUserFileRemoved(True, null)", "OnNewsLoaded([CBNews{id=1}], 3, 2, null)", "OnMailSend(True, null)", "OnMailLoaded([CBMail{id=1}], 1, 1, null)",
					"OnMailRead(False, \"This mail does not exist\")", "OnMailRemoved(True, null)", "OnDeleteUser(True, null)", "OnUserExists(True, null, False)",
					"returned byte[", "returned \"900150983cd24fb0d6963f7d28e17f72\"" };
				// Each expected piece is searched for from where the previous one was found, so
				// they must appear in this order.
				int at = 0;
				foreach (string e in expected)
				{
					at = calls.IndexOf(e, at, StringComparison.Ordinal);
					Assert.True(at >= 0, e + " missing in\n" + calls);
				}
				// Each call printed one callback, and none stays subscribed: the social button still
				// waits for no log-in.
				Assert.Equal(expected.Length, calls.Split('\n').Count(l => l.StartsWith("On") || l.StartsWith("returned")));
				Assert.Null(CBManager.instance.OnLogin);
				byte[] png = CBManager.instance.CaptureScreenShot();
				// The capture starts with the PNG signature and logs no ReadPixels error.
				Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4).ToArray());
				Assert.DoesNotContain(EngineHost.Errors, e => e.StartsWith("ReadPixels"));
				Assert.Contains("MenuSocial/BtnRankings", s.Do("press RequestSocial\nwait 3\nshow"));
				// An engine object's value is printed, not walked without end.
				Assert.Contains("returned Transform{localPosition=(0.9, 0.1, 0.0)", s.Do("call RotateStone.get_transform"));
			}
		}

		[Fact]
		public void WithoutTheServerOnlineActionsEndInTheConnectionErrorAndTheMenusStayUsable()
		{
			using (Session s = new Session(online: false))
			{
				s.ToMainMenu();
				// Offline, the log-in ends with the connection error.
				Assert.Contains("MenuError/Text: Could not connect to the server.", LogIn(s, "ana", "pw"));
				// The stick, with nothing focused, takes the panel's OK.
				Assert.Contains("* StartMenu/MenuError/BtnOK/Text: OK", s.Do("stick 1 0\nwait 0.2\nstick 0 0\nshow"));
				// After the dismissal the new-account form fails the same way, and the upgrade
				// menu still opens at its base level.
				s.Do("press DismissError\nwait 1\npress SolbeLixNewAccount\nwait 2");
				Assert.Contains("MenuError/Text: Could not connect to the server.", Create(s, "ana", "pw"));
				Assert.Contains("MenuUpgrades/levelUpgradeSize: 1 (+ 0%)", s.Do("press ReturnToMainMenu\nwait 2\npress ReturnToMainMenu\nwait 2\npress RequestUpgradeMenu\nwait 2\nshow"));
				// Saved credentials: the automatic log-in fails the same way and keeps them.
				ObscuredPrefs.SetString("EPUsername", "ana");
				ObscuredPrefs.SetString("EPPass", "pw");
				using (Session next = NextRun(s))
				{
					Assert.Contains("MenuError/Text: Could not connect to the server.", next.Do("wait 8\nshow"));
					// The failed automatic log-in leaves the saved password as it was.
					Assert.Equal("pw", ObscuredPrefs.GetString("EPPass"));
				}
			}
		}
	}
}
