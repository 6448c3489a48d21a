// STAND-IN for the game's web service: the actions of the CB backend, derived from what CBManager
// posts (field "action", the caller's UID/UGUID) and what it parses from each answer. State in
// memory; runs under Server's lock. See Server.cs.
//
// Answers: {"success":true|false,"message":...}; a user or leaderboard in "message" is a JSON
// string; lists {"success":true,"results":[objects]}; paged lists add "total", "pages", "page".
// Objects (their keys are what the game's CB data classes read):
//   user        Id, Username, CountryCode, CustomData (object); own user also Email, and GUID (the
//               session token) on login/loginFB/update and load of oneself
//   leaderboard Id, Title, Description
//   score row   Rank, User (a user JSON string), Score, Level, IsFriend (1/0)
//   contact     the user's keys plus State
//   inventory   Id, Name, Quantity, CustomData (object)
//   achievement Id, Name, Description, Goal, Progress, Completed (1/0)
//   user file   Id, IdUser, Size, Date
//   news        Id, Title, Message, Date
//   mail        Id, IdSender, Sender, IdReceiver, Receiver, Subject, Message, IsPublic, IsRead, Date
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace SolbeLix.WebService
{
	public partial class Server
	{
		// CBManager.eContactType
		const int Friend = 0, Request = 1, Ignore = 2;
		const string NotLoggedIn = "You must be logged in";
		const string NoSuchUser = "This user does not exist";

		class User
		{
			public long Id;
			public string Username, Password, Email = string.Empty, FacebookId, CountryCode = string.Empty;
			public JsonElement CustomData;
			public DateTime? PrizeDay;
			public int PrizeDays;
		}

		class Score
		{
			public long Id, Board, User, Value;
			public string Level;
		}

		class Item
		{
			public long Id, User;
			public string Name;
			public int Quantity;
			public JsonElement CustomData;
		}

		class UserFile
		{
			public long Id, User;
			public byte[] Data;
			public DateTime Date;
		}

		class Mail
		{
			public long Id, From, To;
			public string Subject, Message;
			public bool IsPublic, IsRead, GoneFrom, GoneTo;
			public DateTime Date;
		}

		readonly Dictionary<long, User> users = new Dictionary<long, User>();
		readonly Dictionary<string, long> sessions = new Dictionary<string, long>();
		readonly List<Score> scores = new List<Score>();
		readonly Dictionary<(long, long), int> contacts = new Dictionary<(long, long), int>();
		readonly List<Item> items = new List<Item>();
		readonly List<UserFile> files = new List<UserFile>();
		readonly List<Mail> mails = new List<Mail>();
		readonly Dictionary<(long, long), int> progress = new Dictionary<(long, long), int>();
		long lastUser, lastScore, lastItem, lastFile, lastMail;

		List<Dictionary<string, JsonElement>> leaderboards, achievements, news;

		void LoadContent(string path)
		{
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path)))
			{
				leaderboards = Section(doc, "leaderboards");
				achievements = Section(doc, "achievements");
				news = Section(doc, "news");
			}
		}

		static List<Dictionary<string, JsonElement>> Section(JsonDocument doc, string name)
		{
			List<Dictionary<string, JsonElement>> list = new List<Dictionary<string, JsonElement>>();
			JsonElement section;
			if (doc.RootElement.TryGetProperty(name, out section))
			{
				foreach (JsonElement entry in section.EnumerateArray())
				{
					Dictionary<string, JsonElement> fields = new Dictionary<string, JsonElement>();
					foreach (JsonProperty p in entry.EnumerateObject())
						fields[p.Name] = p.Value.Clone();
					list.Add(fields);
				}
			}
			return list;
		}

		static long Number(Dictionary<string, JsonElement> entry, string key)
		{
			JsonElement value;
			long n;
			return entry.TryGetValue(key, out value) && value.ValueKind == JsonValueKind.Number && value.TryGetInt64(out n) ? n : 0;
		}

		Reply Dispatch(string file, Form f)
		{
			string action = f["action"];
			switch (file)
			{
				case "users.php": return Json(Users(action, f));
				case "leaderboards.php": return Json(Leaderboards(action, f));
				case "contacts.php": return Json(Contacts(action, f));
				case "inventory.php": return Json(Inventory(action, f));
				case "user_files.php": return Json(UserFiles(action, f));
				case "mail.php": return Json(Mails(action, f));
				case "achievements.php": return Json(Achievements(action, f));
				case "news.php": return Json(News(action, f));
			}
			return null;
		}

		#region Helpers

		static Dictionary<string, object> Ok(object message)
		{
			return new Dictionary<string, object> { { "success", true }, { "message", message } };
		}

		static Dictionary<string, object> Fail(string message)
		{
			return new Dictionary<string, object> { { "success", false }, { "message", message } };
		}

		static Dictionary<string, object> Unknown(string action)
		{
			return Fail("Unknown action: " + action);
		}

		static Dictionary<string, object> Results(IEnumerable<object> results)
		{
			return new Dictionary<string, object> { { "success", true }, { "results", results.ToList() } };
		}

		static int Limit(Form f)
		{
			int n;
			return int.TryParse(f["Limit"], out n) && n > 0 ? Math.Min(n, 100) : 10;
		}

		static int PageOf(Form f)
		{
			int n;
			return int.TryParse(f["Page"], out n) && n > 0 ? n : 1;
		}

		/// <summary>A page (1-based) of the list: total, pages, page and the page's results.</summary>
		static Dictionary<string, object> Paged(IList<object> list, int page, int limit)
		{
			return new Dictionary<string, object> {
				{ "success", true },
				{ "total", list.Count },
				{ "pages", (list.Count + limit - 1) / limit },
				{ "page", page },
				{ "results", list.Skip((page - 1) * limit).Take(limit).ToList() }
			};
		}

		/// <summary>The logged caller named by UID and UGUID (its session token), or null.</summary>
		User Caller(Form f)
		{
			long id;
			User user;
			if (sessions.TryGetValue(f["UGUID"], out id) && id == f.Long("UID") && users.TryGetValue(id, out user))
				return user;
			return null;
		}

		/// <summary>The user named by the form's Id, else its Username.</summary>
		User Named(Form f)
		{
			User user;
			if (f["Id"] != string.Empty)
				return users.TryGetValue(f.Long("Id"), out user) ? user : null;
			return ByName(f["Username"]);
		}

		User ByName(string name)
		{
			return name == string.Empty ? null : users.Values.FirstOrDefault(u => string.Equals(u.Username, name, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>A user as the game reads it; oneself also gets Email, and GUID when a token is given.</summary>
		static Dictionary<string, object> View(User u, bool self = false, string token = null)
		{
			Dictionary<string, object> view = new Dictionary<string, object> {
				{ "Id", u.Id }, { "Username", u.Username }, { "CountryCode", u.CountryCode }, { "CustomData", u.CustomData }
			};
			if (self)
				view["Email"] = u.Email;
			if (token != null)
				view["GUID"] = token;
			return view;
		}

		/// <summary>CustomData as sent (a JSON object, "" being an empty one).</summary>
		static bool ReadCustomData(string text, out JsonElement data)
		{
			data = default(JsonElement);
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(text == string.Empty ? "{}" : text))
				{
					if (doc.RootElement.ValueKind != JsonValueKind.Object)
						return false;
					data = doc.RootElement.Clone();
					return true;
				}
			}
			catch (JsonException)
			{
				return false;
			}
		}

		static string MD5Hex(string text)
		{
			// As CBManager.EncryptMD5: ASCII bytes, lower-case hex.
			StringBuilder hex = new StringBuilder();
			foreach (byte b in MD5.HashData(Encoding.ASCII.GetBytes(text)))
				hex.Append(b.ToString("x2"));
			return hex.ToString();
		}

		/// <summary>The Facebook identity an access token stands for ("fb-token-&lt;identity&gt;").</summary>
		static string FacebookIdentity(string token)
		{
			const string prefix = "fb-token-";
			return token.StartsWith(prefix, StringComparison.Ordinal) && token.Length > prefix.Length ? token.Substring(prefix.Length) : null;
		}

		#endregion

		#region users.php

		string CheckUsername(string name)
		{
			if (name == string.Empty)
				return "Username is required";
			if (!Regex.IsMatch(name, @"^[\u0020-\u007e]+$"))
				return "This username contains characters that are not allowed";
			if (Regex.IsMatch(name, @"^[0-9]+$"))
				return "This username cannot be only numbers";
			if (ByName(name) != null)
				return "This username has already been taken";
			return null;
		}

		User AddUser(string username, JsonElement customData)
		{
			User user = new User { Id = ++lastUser, Username = username, CustomData = customData };
			users[user.Id] = user;
			return user;
		}

		Dictionary<string, object> LogIn(User user)
		{
			string token = Guid.NewGuid().ToString("N");
			sessions[token] = user.Id;
			return Ok(ToJson(View(user, true, token)));
		}

		object Users(string action, Form f)
		{
			User me = Caller(f);
			JsonElement data;
			switch (action)
			{
				case "create":
				{
					string error = CheckUsername(f["Username"]);
					string email = f["Email"];
					if (error == null && f["Password"] == string.Empty)
						error = "Password is required";
					if (error == null && email != string.Empty && !Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
						error = "This email is not valid";
					if (error == null && email != string.Empty && users.Values.Any(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase)))
						error = "Email already registered";
					if (error == null && !ReadCustomData(f["CustomData"], out data))
						error = "CustomData is not a JSON object";
					if (error != null)
						return Fail(error);
					ReadCustomData(f["CustomData"], out data);
					User user = AddUser(f["Username"], data);
					user.Password = MD5Hex(f["Password"]);
					user.Email = email;
					return Ok(ToJson(View(user, true)));
				}
				case "login":
				{
					User user = ByName(f["Username"]);
					if (user == null || user.Password == null || !string.Equals(user.Password, f["Password"], StringComparison.OrdinalIgnoreCase))
						return Fail("Wrong username or password");
					return LogIn(user);
				}
				case "loginFB":
				{
					string identity = FacebookIdentity(f["access_token"]);
					if (identity == null)
						return Fail("Invalid Facebook access token");
					User user = users.Values.FirstOrDefault(u => u.FacebookId == identity);
					if (user == null)
						return Fail("NicknameRequired");
					return LogIn(user);
				}
				case "createFB":
				{
					string identity = FacebookIdentity(f["access_token"]);
					if (identity == null)
						return Fail("Invalid Facebook access token");
					if (users.Values.Any(u => u.FacebookId == identity))
						return Fail("This Facebook account already has a user");
					string error = CheckUsername(f["Username"]);
					if (error != null)
						return Fail(error);
					if (!ReadCustomData(f["CustomData"], out data))
						return Fail("CustomData is not a JSON object");
					User user = AddUser(f["Username"], data);
					user.FacebookId = identity;
					return Ok(ToJson(View(user, true)));
				}
				case "logout":
					if (me != null)
						sessions.Remove(f["UGUID"]);
					return Ok("Logged out");
				case "update":
					if (me == null)
						return Fail(NotLoggedIn);
					if (!ReadCustomData(f["CustomData"], out data))
						return Fail("CustomData is not a JSON object");
					me.CustomData = data;
					return Ok(ToJson(View(me, true, f["UGUID"])));
				case "delete":
					if (me == null)
						return Fail(NotLoggedIn);
					if (!string.Equals(me.Username, f["Username"], StringComparison.OrdinalIgnoreCase) || me.Password == null || !string.Equals(me.Password, f["Password"], StringComparison.OrdinalIgnoreCase))
						return Fail("Wrong username or password");
					RemoveUser(me);
					return Ok("User deleted");
				case "load":
				{
					User user;
					if (!users.TryGetValue(f.Long("Id"), out user))
						return Fail(NoSuchUser);
					bool self = me != null && me.Id == user.Id;
					return Ok(ToJson(View(user, self, self ? f["UGUID"] : null)));
				}
				case "exists":
				{
					string name = f["Username"], email = f["Email"];
					if (name == string.Empty && email == string.Empty)
						return Fail("Username or email is required");
					bool exists = (name != string.Empty && ByName(name) != null)
						|| (email != string.Empty && users.Values.Any(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase)));
					return Ok(exists ? "true" : "false");
				}
			}
			return Unknown(action);
		}

		void RemoveUser(User user)
		{
			long id = user.Id;
			users.Remove(id);
			foreach (string token in sessions.Where(s => s.Value == id).Select(s => s.Key).ToList())
				sessions.Remove(token);
			scores.RemoveAll(s => s.User == id);
			foreach ((long, long) key in contacts.Keys.Where(k => k.Item1 == id || k.Item2 == id).ToList())
				contacts.Remove(key);
			items.RemoveAll(i => i.User == id);
			files.RemoveAll(x => x.User == id);
			mails.RemoveAll(m => m.From == id || m.To == id);
			foreach ((long, long) key in progress.Keys.Where(k => k.Item1 == id).ToList())
				progress.Remove(key);
		}

		#endregion

		#region leaderboards.php

		bool IsFriend(User me, long other)
		{
			int state;
			return me != null && contacts.TryGetValue((me.Id, other), out state) && state == Friend;
		}

		/// <summary>The board's scores of the chosen players, highest first (earlier first on a tie);
		/// GroupPlayer keeps each player's best, SumPlayer sums each player's scores.</summary>
		List<Score> Ranking(long board, Func<long, bool> player, bool group, bool sum)
		{
			List<Score> rows = scores.Where(s => s.Board == board && player(s.User)).OrderByDescending(s => s.Value).ThenBy(s => s.Id).ToList();
			if (sum)
				return rows.GroupBy(s => s.User)
					.Select(g => new Score { Id = g.Min(s => s.Id), Board = board, User = g.Key, Value = g.Sum(s => s.Value), Level = g.First().Level })
					.OrderByDescending(s => s.Value).ThenBy(s => s.Id).ToList();
			if (group)
				return rows.GroupBy(s => s.User).Select(g => g.First()).ToList(); // groups keep the order of their best
			return rows;
		}

		List<object> Rows(List<Score> ranking, User me)
		{
			return ranking.Select((s, i) => (object)new Dictionary<string, object> {
				{ "Rank", i + 1 },
				{ "User", ToJson(View(users[s.User])) },
				{ "Score", s.Value },
				{ "Level", s.Level },
				{ "IsFriend", IsFriend(me, s.User) ? 1 : 0 }
			}).ToList();
		}

		/// <summary>The rank a score takes among the players' best scores (others than the caller;
		/// an equal score ranks after).</summary>
		int PositionOf(long board, long value, User me)
		{
			return Ranking(board, u => me == null || u != me.Id, true, false).Count(s => s.Value >= value) + 1;
		}

		object Leaderboards(string action, Form f)
		{
			User me = Caller(f);
			long board = f.Long("IdLeaderboard");
			Dictionary<string, JsonElement> entry = leaderboards.FirstOrDefault(l => Number(l, "Id") == board);
			if (entry == null)
				return Fail("This leaderboard does not exist");
			bool group = f["GroupPlayer"] == "1", sum = f["SumPlayer"] == "1";
			long value;
			switch (action)
			{
				case "load":
					return Ok(ToJson(entry));
				case "highscorecountry":
					return Paged(Rows(Ranking(board, u => true, group, sum), me), PageOf(f), Limit(f));
				case "highscorecountryfirst":
				{
					List<Score> ranking = Ranking(board, u => true, group, sum);
					int at = me == null ? -1 : ranking.FindIndex(s => s.User == me.Id);
					return Paged(Rows(ranking, me), at < 0 ? 1 : at / Limit(f) + 1, Limit(f));
				}
				case "highscorefriends":
					if (me == null)
						return Fail(NotLoggedIn);
					return Paged(Rows(Ranking(board, u => u == me.Id || IsFriend(me, u), group, sum), me), PageOf(f), Limit(f));
				case "highscoreown":
					if (me == null)
						return Fail(NotLoggedIn);
					return Paged(Rows(Ranking(board, u => u == me.Id, group, sum), me), PageOf(f), Limit(f));
				case "highscore_account":
				{
					// The account's best and its rank among the players' bests, as the global
					// rankings show them.
					long id = f["Id"] != string.Empty ? f.Long("Id") : (me != null ? me.Id : 0);
					if (!users.ContainsKey(id))
						return Fail(NoSuchUser);
					List<Score> ranking = Ranking(board, u => true, true, sum);
					int at = ranking.FindIndex(s => s.User == id);
					Dictionary<string, object> answer = new Dictionary<string, object> { { "success", true }, { "position", at + 1 } };
					if (at >= 0)
					{
						answer["Rank"] = at + 1;
						answer["Score"] = ranking[at].Value;
						answer["Level"] = ranking[at].Level;
					}
					return answer;
				}
				case "score":
					if (me == null)
						return Fail(NotLoggedIn);
					if (!long.TryParse(f["Score"], out value) || value < 0)
						return Fail("The score is not valid");
					scores.Add(new Score { Id = ++lastScore, Board = board, User = me.Id, Value = value, Level = f["Level"] });
					return new Dictionary<string, object> { { "success", true }, { "message", "Score saved" }, { "position", PositionOf(board, value, me) } };
				case "checkscorepos":
					if (!long.TryParse(f["Score"], out value) || value < 0)
						return Fail("The score is not valid");
					return new Dictionary<string, object> { { "success", true }, { "position", PositionOf(board, value, me) } };
				case "checkdailyprize":
				{
					if (me == null)
						return Fail(NotLoggedIn);
					if (f["Id"] != string.Empty && f.Long("Id") != me.Id)
						return Fail("Not allowed");
					DateTime today = (Today ?? DateTime.Today).Date;
					int days = 0;
					if (me.PrizeDay != today)
					{
						days = me.PrizeDay == today.AddDays(-1) ? me.PrizeDays + 1 : 1;
						me.PrizeDay = today;
						me.PrizeDays = days;
					}
					return new Dictionary<string, object> { { "success", true }, { "DailyPrize", days } };
				}
			}
			return Unknown(action);
		}

		#endregion

		#region contacts.php

		object Contacts(string action, Form f)
		{
			User me = Caller(f);
			if (me == null)
				return Fail(NotLoggedIn);
			switch (action)
			{
				case "save":
				{
					User other = Named(f);
					if (other == null)
						return Fail(NoSuchUser);
					if (other.Id == me.Id)
						return Fail("You cannot add yourself as contact");
					int state;
					if (!int.TryParse(f["State"], out state) || state < Friend || state > Ignore)
						return Fail("The contact state is not valid");
					// A friend added, or a request sent, leaves the other a request (unless the other
					// already has the caller as a contact); a request answered is the caller's own
					// contact changed to Friend or Ignore.
					if (state != Request)
						contacts[(me.Id, other.Id)] = state;
					if (state != Ignore && !contacts.ContainsKey((other.Id, me.Id)))
						contacts[(other.Id, me.Id)] = Request;
					return Ok("Contact saved");
				}
				case "list":
				{
					int state;
					if (f["Id"] != string.Empty && f.Long("Id") != me.Id)
						return Fail("Not allowed");
					if (!int.TryParse(f["State"], out state))
						state = Friend;
					return Results(contacts.Where(c => c.Key.Item1 == me.Id && c.Value == state && users.ContainsKey(c.Key.Item2))
						.Select(c => users[c.Key.Item2]).OrderBy(u => u.Username, StringComparer.OrdinalIgnoreCase)
						.Select(u => { Dictionary<string, object> view = View(u); view["State"] = state; return (object)view; }));
				}
				case "delete":
				{
					User other = Named(f);
					if (other == null)
						return Fail(NoSuchUser);
					if (!contacts.Remove((me.Id, other.Id)))
						return Fail("This user is not in your contacts");
					int theirs;
					if (contacts.TryGetValue((other.Id, me.Id), out theirs) && theirs == Request)
						contacts.Remove((other.Id, me.Id)); // the request not yet answered is withdrawn
					return Ok("Contact deleted");
				}
				case "FBfriends":
					return Results(users.Values.Where(u => u.FacebookId != null && u.Id != me.Id && !contacts.ContainsKey((me.Id, u.Id)))
						.OrderBy(u => u.Username, StringComparer.OrdinalIgnoreCase).Select(u => (object)View(u)));
			}
			return Unknown(action);
		}

		#endregion

		#region inventory.php

		static Dictionary<string, object> View(Item item)
		{
			return new Dictionary<string, object> { { "Id", item.Id }, { "Name", item.Name }, { "Quantity", item.Quantity }, { "CustomData", item.CustomData } };
		}

		object Inventory(string action, Form f)
		{
			User me = Caller(f);
			if (me == null)
				return Fail(NotLoggedIn);
			switch (action)
			{
				case "list":
					// Game: the game's item-name prefix (the game's items are named after it).
					if (f["Id"] != string.Empty && f.Long("Id") != me.Id)
						return Fail("Not allowed");
					return Results(items.Where(i => i.User == me.Id && i.Name.StartsWith(f["Game"], StringComparison.Ordinal)).Select(i => (object)View(i)));
				case "save":
				{
					string name = f["Name"];
					int quantity = 0;
					JsonElement data;
					if (name == string.Empty)
						return Fail("The item name is required");
					if (f["Quantity"] != string.Empty && !int.TryParse(f["Quantity"], out quantity))
						return Fail("The quantity is not valid");
					if (!ReadCustomData(f["CustomData"], out data))
						return Fail("CustomData is not a JSON object");
					Item item;
					if (f.Long("Id") > 0)
					{
						item = items.FirstOrDefault(i => i.Id == f.Long("Id") && i.User == me.Id);
						if (item == null)
							return Fail("This item does not exist");
					}
					else
					{
						item = items.FirstOrDefault(i => i.User == me.Id && i.Name == name);
						if (item == null)
						{
							item = new Item { Id = ++lastItem, User = me.Id };
							items.Add(item);
						}
					}
					item.Name = name;
					item.Quantity = quantity;
					item.CustomData = data;
					return Ok(ToJson(View(item)));
				}
				case "delete":
					if (items.RemoveAll(i => i.Id == f.Long("Id") && i.User == me.Id) == 0)
						return Fail("This item does not exist");
					return Ok("Item deleted");
			}
			return Unknown(action);
		}

		#endregion

		#region user_files.php

		static Dictionary<string, object> View(UserFile file)
		{
			return new Dictionary<string, object> {
				{ "Id", file.Id }, { "IdUser", file.User }, { "Size", file.Data.Length }, { "Date", file.Date.ToString("yyyy-MM-dd HH:mm:ss") }
			};
		}

		object UserFiles(string action, Form f)
		{
			User me = Caller(f);
			switch (action)
			{
				case "list":
				{
					long id = f["Id"] != string.Empty ? f.Long("Id") : (me != null ? me.Id : 0);
					if (!users.ContainsKey(id))
						return Fail(NoSuchUser);
					return Results(files.Where(x => x.User == id).Select(x => (object)View(x)));
				}
				case "save":
				{
					if (me == null)
						return Fail(NotLoggedIn);
					byte[] data = f.Bytes("File");
					if (data == null)
						return Fail("No file was sent");
					UserFile file;
					if (f.Long("Id") > 0)
					{
						file = files.FirstOrDefault(x => x.Id == f.Long("Id") && x.User == me.Id);
						if (file == null)
							return Fail("This file does not exist");
					}
					else
					{
						file = new UserFile { Id = ++lastFile, User = me.Id };
						files.Add(file);
					}
					file.Data = data;
					file.Date = DateTime.Now;
					return Ok(ToJson(View(file)));
				}
				case "delete":
					if (me == null)
						return Fail(NotLoggedIn);
					if (files.RemoveAll(x => x.Id == f.Long("Id") && x.User == me.Id) == 0)
						return Fail("This file does not exist");
					return Ok("File deleted");
			}
			return Unknown(action);
		}

		#endregion

		#region mail.php

		Dictionary<string, object> View(Mail mail)
		{
			return new Dictionary<string, object> {
				{ "Id", mail.Id }, { "IdSender", mail.From }, { "Sender", users[mail.From].Username },
				{ "IdReceiver", mail.To }, { "Receiver", users[mail.To].Username },
				{ "Subject", mail.Subject }, { "Message", mail.Message },
				{ "IsPublic", mail.IsPublic ? 1 : 0 }, { "IsRead", mail.IsRead ? 1 : 0 },
				{ "Date", mail.Date.ToString("yyyy-MM-dd HH:mm:ss") }
			};
		}

		object Mails(string action, Form f)
		{
			User me = Caller(f);
			if (me == null)
				return Fail(NotLoggedIn);
			Mail mail;
			switch (action)
			{
				case "send":
				{
					User other = Named(f);
					if (other == null)
						return Fail(NoSuchUser);
					if (f["Message"] == string.Empty)
						return Fail("The message is empty");
					mails.Add(new Mail { Id = ++lastMail, From = me.Id, To = other.Id, Subject = f["Subject"], Message = f["Message"], IsPublic = f["IsPublic"] == "1", Date = DateTime.Now });
					return Ok("Mail sent");
				}
				case "list":
				{
					bool sent = f["Sent"] == "1";
					List<object> list = mails.Where(m => sent ? m.From == me.Id && !m.GoneFrom : m.To == me.Id && !m.GoneTo)
						.OrderByDescending(m => m.Id).Select(m => (object)View(m)).ToList();
					return Paged(list, PageOf(f), Limit(f));
				}
				case "read":
					mail = mails.FirstOrDefault(m => m.Id == f.Long("Id") && m.To == me.Id && !m.GoneTo);
					if (mail == null)
						return Fail("This mail does not exist");
					mail.IsRead = true;
					return Ok("Mail read");
				case "delete":
					mail = mails.FirstOrDefault(m => m.Id == f.Long("Id") && ((m.From == me.Id && !m.GoneFrom) || (m.To == me.Id && !m.GoneTo)));
					if (mail == null)
						return Fail("This mail does not exist");
					if (mail.From == me.Id)
						mail.GoneFrom = true;
					if (mail.To == me.Id)
						mail.GoneTo = true;
					if (mail.GoneFrom && mail.GoneTo)
						mails.Remove(mail);
					return Ok("Mail deleted");
			}
			return Unknown(action);
		}

		#endregion

		#region achievements.php, news.php

		object Achievements(string action, Form f)
		{
			User me = Caller(f);
			switch (action)
			{
				case "load":
					return Results(achievements.Select(a => {
						Dictionary<string, object> view = a.ToDictionary(p => p.Key, p => (object)p.Value);
						int done = 0;
						if (me != null)
							progress.TryGetValue((me.Id, Number(a, "Id")), out done);
						view["Progress"] = done;
						view["Completed"] = done >= Number(a, "Goal") ? 1 : 0;
						return (object)view;
					}));
				case "progress":
				{
					if (me == null)
						return Fail(NotLoggedIn);
					long id = f.Long("IdAchievement");
					Dictionary<string, JsonElement> achievement = achievements.FirstOrDefault(a => Number(a, "Id") == id);
					if (achievement == null)
						return Fail("This achievement does not exist");
					int value, done;
					if (!int.TryParse(f["Progress"], out value) || value < 0)
						return Fail("The progress is not valid");
					progress.TryGetValue((me.Id, id), out done);
					progress[(me.Id, id)] = (int)Math.Max(done, Math.Min(value, Number(achievement, "Goal")));
					return Ok("Progress saved");
				}
			}
			return Unknown(action);
		}

		object News(string action, Form f)
		{
			if (action != "list")
				return Unknown(action);
			return Paged(news.Select(n => (object)n).ToList(), PageOf(f), Limit(f));
		}

		#endregion
	}
}
