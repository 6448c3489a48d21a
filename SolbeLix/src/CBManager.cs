/*
 * Connects a Unity game to an HTTP backend made of PHP endpoints for users, leaderboards,
 * achievements, contacts, inventory, user files, news and mail. Each public operation builds a
 * WWWForm, usually through CreateForm, which adds the logged-in user's id and session token. It
 * picks an endpoint with GetUrl and hands the form to CallWebservice, which runs the DownloadUrl
 * coroutine; DownloadUrl signs the form with SecureRequest, waits for the reply and calls back
 * with the text or an error. Each callback parses the JSON reply, turns a server failure message
 * into the error string, builds typed model objects and invokes the matching public handler field.
 * All requests share one static instance, the cached logged-in user (set by Login, LoginFB and
 * LoadUser, cleared by Logout) and the downloading/cancelling flags.
 */
using System;
using System.IO;
using UnityEngine;
using System.Xml.Serialization;
using System.Text;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using System.Security;

/// <summary>
/// Meant to live on one GameObject: Awake keeps the first instance in a static field, and later
/// copies remove themselves. Nearly every operation is virtual and has a generic form constrained
/// to new(), so a subclass can have replies parsed into types derived from CBUser, CBLeaderboard,
/// CBLeaderboardScore and the other models.
/// </summary>
public class CBManager : MonoBehaviour
{
    #region Inspector Variables

    /// <summary>
    /// Shared with the server for request signing. When it is null or empty, SecureRequest returns
    /// at once and no sig_time or sig_crc fields are sent at all.
    /// </summary>
    public string secretKey;

    /// <summary>
    /// Base URL used when useStage is false; GetUrl joins endpoint names such as users.php onto it.
    /// </summary>
    public string urlRootProduction;
    public string urlRootStage;
    /// <summary>
    /// Picks urlRootStage instead of urlRootProduction, both in GetUrl and in isReady, so the two
    /// always agree on which root is active.
    /// </summary>
    public bool useStage = false;

    public bool logDebugInfo;
    /// <summary>
    /// When non-empty, every leaderboard and achievement request sends it as the Timezone field.
    /// When empty, the field is left out and the server receives nothing for it.
    /// </summary>
    public string timezone;

    #endregion

    #region Delegates

    /// <summary>
    /// Low-level completion callback. text holds the response body only when error is null or
    /// empty; whenever error is set, text is an empty string.
    /// </summary>
    public delegate void WebserviceResult(string text, string error);

    /// <summary>
    /// Sent to contacts.php as its integer value. With the default numbering Friend is 0, Request 1
    /// and Ignore 2, so reordering or inserting members changes what the server receives.
    /// </summary>
    public enum eContactType
    {
        Friend,
        Request,
        Ignore
    }

    /// <summary>
    /// Each endpoint reports through one of these handler types. A non-empty error means the call
    /// failed, either in transport or because the server replied with success false and a message.
    /// </summary>
    public delegate void UserLoggedHandler(CBUser user, string error);
    public delegate void UserLogoutHandler();
    public delegate void UserCreatedHandler(CBUser user, string error);
    public delegate void UserUpdatedHandler(CBUser user, string error);
    public delegate void UserDeletedHandler(bool success, string error);
    public delegate void UserLoadedHandler(CBUser user, string error);
    public delegate void UserExistsHandler(bool success, string error, bool userExists);
    public delegate void LeaderboardLoadedHandler(CBLeaderboard leaderboard, string error);
    /// <summary>
    /// page is the page number the caller asked for when LeaderboardHighscore reports, but the page
    /// read from the reply when LeaderboardHighscoreFirst reports through the same handler.
    /// </summary>
    public delegate void LeaderboardHighscoreHandler(CBLeaderboardScore[] scores, int scoresCount, int pagesCount, int page, string error);
    public delegate void LeaderboardFriendHighscoreHandler(CBLeaderboardScore[] scores, int scoresCount, int pagesCount, string error);
    public delegate void LeaderboardOwnHighscoreHandler(CBLeaderboardScore[] scores, int scoresCount, int pagesCount, string error);
    public delegate void LeaderboardScoreHandler(bool success, int position, string score, string error);
    public delegate void LeaderboardCheckScorePosHandler(bool success, int position, string score, string error);
    public delegate void LeaderboardHighscoreForAccountHandler(CBLeaderboardScore score, int position, string error);
    public delegate void LeaderboardDailyPrizeHandler(int DailyPrize, string error);
    public delegate void AchievementsLoadedHandler(CBAchievement[] achievements, string error);
    public delegate void AchievementsProgressHandler(bool success, string error);
    public delegate void FriendsLoadedHandler(CBUser[] user, string error);
    public delegate void FriendAddedHandler(bool success, string error);
    public delegate void FriendRemovedHandler(bool success, string error);
    public delegate void InventoryLoadedHandler(CBInventory[] inventoryItems, string error);
    public delegate void InventoryUpdatedHandler(bool success, string error);
    public delegate void InventoryRemovedHandler(bool success, string error);
    public delegate void UserFilesLoadedHandler(CBUserFile[] files, string error);
    public delegate void UserFileUpdatedHandler(bool success, string error);
    public delegate void UserFileRemovedHandler(bool success, string error);
    public delegate void NewsLoadedHandler(CBNews[] news, int recordsCount, int pagesCount, string error);
    public delegate void MailLoadedHandler(CBMail[] mail, int recordsCount, int pagesCount, string error);
    public delegate void MailSendHandler(bool success, string error);
    public delegate void MailReadHandler(bool success, string error);
    public delegate void MailRemovedHandler(bool success, string error);

    #endregion

	//
	// Event Handlers
	//
	public UserLoggedHandler OnLogin;
	/// <summary>
	/// These are public delegate fields rather than events. Assigning with = replaces any earlier
	/// subscriber, while += chains them; every call site checks for null before invoking, so
	/// leaving a handler unset is allowed.
	/// </summary>
	public UserLoggedHandler OnLoginFB;
	public UserLogoutHandler OnLogout;
	public UserCreatedHandler OnCreateUser;
	public UserCreatedHandler OnCreateUserFB;
	public UserUpdatedHandler OnUpdateUser;
	public UserDeletedHandler OnDeleteUser;
	public UserLoadedHandler OnUserLoaded;
	public UserExistsHandler OnUserExists;
	public LeaderboardLoadedHandler OnLeaderboardLoaded;
	/// <summary>
	/// Both LeaderboardHighscore and LeaderboardHighscoreFirst deliver their results through this
	/// one handler.
	/// </summary>
	public LeaderboardHighscoreHandler OnLeaderboardHighscore;
	public LeaderboardFriendHighscoreHandler OnLeaderboardFriendHighscore;
	public LeaderboardOwnHighscoreHandler OnLeaderboardOwnHighscore;
	public LeaderboardScoreHandler OnLeaderboardScore;
	public LeaderboardCheckScorePosHandler OnLeaderboardCheckScorePos;
	public LeaderboardHighscoreForAccountHandler OnLeaderboardHighscoreForAccount;
	public LeaderboardDailyPrizeHandler OnLeaderboardDailyPrize;
	public AchievementsLoadedHandler OnAchievementsLoaded;
	public AchievementsProgressHandler OnAchievementProgress;
	public FriendsLoadedHandler OnContactsLoaded;
	public FriendsLoadedHandler OnNewFBFriendsLoaded;
	public FriendAddedHandler OnContactAdded;
	public FriendRemovedHandler OnContactRemoved;
	public InventoryLoadedHandler OnInventoryLoaded;
	public InventoryUpdatedHandler OnInventoryUpdated;
	public InventoryRemovedHandler OnInventoryRemoved;
	public UserFilesLoadedHandler OnUserFilesLoaded;
	public UserFileUpdatedHandler OnUserFileUpdated;
	public UserFileRemovedHandler OnUserFileRemoved;
	public NewsLoadedHandler OnNewsLoaded;
	public MailLoadedHandler OnMailLoaded;
	public MailSendHandler OnMailSend;
	public MailReadHandler OnMailRead;
	public MailRemovedHandler OnMailRemoved;

	//
	// Public Properties
	//
	public bool isReady
	{
		// True when the root chosen by useStage is non-empty. Example: useStage false with an
		// empty urlRootProduction gives false, even if urlRootStage is filled in. None of the
		// request methods here checks it before sending.
		get {
			return (
				(!useStage && !string.IsNullOrEmpty(urlRootProduction)) ||
			    ( useStage && !string.IsNullOrEmpty(urlRootStage))
			);
		}
	}

    /// <summary>
    /// Returns a reference to the global Singleton instance.
    /// </summary>
    public static CBManager instance 
    {
        // Null until the first CBManager has run Awake, so callers that reach it earlier get null.
        get 
        {
            return _instance;
        }
    }

    /// <summary>
    /// Returns a user who is logged on our service currently.
    /// </summary>
    public CBUser loggedUser 
    {
        // Set by a successful Login or LoginFB, replaced by LoadUser when the ids match, and
        // cleared by Logout. CreateForm and SecureRequest read it to add credentials and build the
        // signature.
        get {
            return _loggedUser;
        }
    }
    
    public bool isDownloading
    {
        // One flag for all requests. DownloadUrl sets it on start and clears it when any request
        // finishes, so with overlapping calls it can read false while another request is still
        // running.
        get {
            return downloading;
        }
    }
    
    public bool isCancelling
    {
        // True from CancelRequest until the next DownloadUrl loop that polls it ends its request
        // and resets it.
        get {
            return cancelling;
        }
    }
    
    public bool isAuthenticated
    {
        // Only checks for a cached user object; it does not ask the server whether the session
        // token is still valid.
        get {
            return (_loggedUser != null);
        }
    }

    //
    // Private/Protected Variables
    //
	private static CBManager _instance;
	private bool downloading;
	private bool cancelling;
	private CBUser _loggedUser;

	/// <summary>
	/// The first component to wake becomes the instance; any later CBManager calls Destroy(this),
	/// which removes only that component and leaves its GameObject in place. An override in a
	/// subclass must call base.Awake, or instance stays null.
	/// </summary>
	protected virtual void Awake()
	{
		if (_instance != null)
		{
			Destroy(this);
		}
		else
		{
			_instance = this;
			
			// Set global variables
			downloading = false;
			cancelling = false;
		}
	}

	#region Helper Functions
	/// <summary>
	/// Starts the request coroutine on this component and returns at once; onComplete runs later on
	/// the main thread, when the download ends or is cancelled. Unity runs a started coroutine up
	/// to its first yield straight away, so SecureRequest signs the form during this call, using
	/// whatever loggedUser holds at that moment.
	/// </summary>
	public void CallWebservice(string url, WWWForm form, WebserviceResult onComplete)
	{
		StartCoroutine(DownloadUrl(url, form, onComplete));
	}

	public void CancelRequest()
	{
		// Only requests a cancel while something is downloading and no cancel is already pending.
		// The flag is not tied to one request, so the first running DownloadUrl to poll it stops,
		// and that request's callback gets the error "Request cancelled".
		if (downloading && !cancelling)
		{
			cancelling = true;
		}
	}

	public void CancelAllRequests()
	{
		// Stops every coroutine on this component, so pending requests never reach their callbacks
		// and no handler fires for them. The downloading and cancelling flags keep whatever values
		// they had.
		StopAllCoroutines();
	}

	/// <summary>
	/// Passing a form to WWW sends the request as a POST. The loop polls once per frame until the
	/// response is done or a cancel is seen.
	/// </summary>
	protected IEnumerator DownloadUrl(string url, WWWForm form, WebserviceResult onComplete)
	{
		downloading = true;
		// The signature fields are added here, before the form is handed to WWW, so they go out
		// with the request.
		SecureRequest(form);
		WWW www = new WWW(url, form);
		
		bool cancelled = false;
		
		// Cancellation is checked before each one-frame wait, so a cancel takes effect within a
		// frame of being requested.
		while(!www.isDone)
		{
			if (cancelling)
			{
				cancelled = true;
				break;
			}
			
			yield return null;
		}

		// Reset for completed and cancelled requests alike, which lets a new cancel or download
		// state start clean.
		downloading = false;
		cancelling = false;
		
		string error = (cancelled) ? "Request cancelled" : www.error;
		// On any error the body is dropped, so every callback can assume text is only meaningful
		// when error is empty.
		string text = (string.IsNullOrEmpty(error)) ? www.text : string.Empty;
		// The body has already been copied into text, so releasing the request here does not
		// affect what the callback receives.
		www.Dispose();
		
		// A null onComplete is allowed; the request still runs and its result is discarded.
		if (onComplete != null)
			onComplete(text, error);
	}

	// Creates user credentials and returns FORM object which then usually passed to other calls
	public WWWForm CreateForm()
	{
		// With no logged-in user the form starts empty. Example: user id 42 with session token T
		// adds UID=42 and UGUID=T, and every operation that starts from CreateForm sends these two
		// fields.
		WWWForm data = new WWWForm();

		// Add logged in user information
		if (loggedUser != null)
		{
			data.AddField("UID", loggedUser.id.ToString());
			data.AddField("UGUID", loggedUser.sessionToken);
		}

		return data;
	}

	/// <summary>
	/// Adds sig_time and sig_crc. sig_crc is the 40-character lowercase hex SHA-1 of three strings
	/// joined in order: the tick string, the session token (empty when logged out), then secretKey.
	/// The server must concatenate in the same order for the values to match.
	/// </summary>
	protected void SecureRequest(WWWForm form)
	{
		if (string.IsNullOrEmpty(secretKey))
		{
			return;
		}
		
		// DateTime ticks in local time, counted in 100-nanosecond units, give a value that differs
		// per request; it is sent in plain text next to the hash.
		string currentTime = DateTime.Now.Ticks.ToString();
		string hash = EncryptSHA1(currentTime + ((loggedUser == null) ? string.Empty : loggedUser.sessionToken) + secretKey);
		
		form.AddField("sig_time", currentTime);
		form.AddField("sig_crc", hash);
	}

	/// <summary>
	/// Path.Combine adds nothing between root and relativeUrl when root already ends in a separator
	/// such as '/'; otherwise it inserts the platform's directory separator. A rooted relativeUrl
	/// makes Path.Combine drop root entirely.
	/// </summary>
	public string GetUrl(string relativeUrl)
	{
		string root = (useStage) ? urlRootStage : urlRootProduction;
		return Path.Combine(root, relativeUrl);
	}

	/// <summary>
	/// Default thumbnail size of 118 by 85 pixels.
	/// </summary>
	public byte[] CaptureScreenShot()
	{
		return CaptureScreenShot(118, 85);
	}

	/// <summary>
	/// Renders Camera.main once into an off-screen texture of the requested size and returns that
	/// frame as PNG bytes. The camera's whole view is scaled to the thumbnail, not cropped from the
	/// screen. A camera tagged MainCamera must exist, since Camera.main is used without a check.
	/// </summary>
	public byte[] CaptureScreenShot(int thumbnailWidth, int thumbnailHeight)
	{
		byte[] imageContents;
		// 24 is the depth-buffer bit count, so the off-screen render keeps depth testing.
		RenderTexture renderTexture = new RenderTexture(thumbnailWidth, thumbnailHeight, 24);
		
		Texture2D screenShot = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.RGB24, false);
		// Pointing the camera at renderTexture and calling Render draws one frame there instead of
		// on screen.
		Camera.main.targetTexture = renderTexture;
		Camera.main.Render();
		
		// ReadPixels copies from the currently active render texture, so this must be set before
		// reading.
		RenderTexture.active = renderTexture;
		// Reads the full thumbnail area, starting at the bottom-left corner, into the texture at
		// offset 0,0.
		screenShot.ReadPixels(new Rect(0, 0, thumbnailWidth, thumbnailHeight), 0, 0);
		screenShot.Apply();
		
		// Both are reset to null so the camera draws to the screen again. A camera that had its
		// own target texture before this call ends up with none.
		Camera.main.targetTexture = null;
		RenderTexture.active = null;
		
		imageContents = screenShot.EncodeToPNG();
		
		// Both objects were created in this method, so they are destroyed at once rather than left
		// for a scene unload.
		DestroyImmediate(renderTexture);
		DestroyImmediate(screenShot);

		return imageContents;
	}

	// Hashing functions
	public string EncryptMD5(string inputString)
	{
		// Returns the hex digest of the ASCII bytes of inputString: 16 bytes become 32 lowercase
		// hex characters. Encoding.ASCII turns any character outside ASCII into '?' before
		// hashing.
		MD5 md5 = new MD5CryptoServiceProvider();
		// The return value is ignored; the digest is read back from the Hash property instead.
		md5.ComputeHash(Encoding.ASCII.GetBytes(inputString));
		byte[] result = md5.Hash;
		
		StringBuilder builder = new StringBuilder();
		
		for (int i = 0; i < result.Length; i++)
		{
			// "x2" writes each byte as two lowercase hex digits, e.g. 10 becomes "0a" and 255
			// becomes "ff".
			builder.Append(result[i].ToString("x2"));
		}

		return builder.ToString();
	}

	public string EncryptSHA1(string inputString)
	{
		// Same scheme as EncryptMD5 but with SHA-1, giving 20 bytes or 40 hex characters;
		// SecureRequest uses it for sig_crc.
		SHA1 sha1 = new SHA1CryptoServiceProvider();
		sha1.ComputeHash(Encoding.ASCII.GetBytes(inputString));
		byte[] result = sha1.Hash;
		
		StringBuilder builder = new StringBuilder();
		
		for (int i = 0; i < result.Length; i++)
		{
			builder.Append(result[i].ToString("x2"));
		}
		
		return builder.ToString();
	}
	#endregion

	#region Users
	
	/// <summary>
	/// The untyped overloads build plain CBUser objects, with email defaulting to empty and custom
	/// data to an empty table.
	/// </summary>
	public virtual void CreateUser(string username, string password)
	{
		CreateUser<CBUser>(username, password, string.Empty, null);
	}
	
	public virtual void CreateUser(string username, string password, string email, Hashtable customData)
	{
		CreateUser<CBUser>(username, password, email, customData);
	}
	
	/// <summary>
	/// Registers a new account through users.php. The password is sent as given, while Login and
	/// DeleteUser send its MD5 hex. The form is created directly rather than through CreateForm, so
	/// no UID or UGUID fields are added. On success the reply's message is parsed into a new T, and
	/// the new user is not stored as loggedUser.
	/// </summary>
	public virtual void CreateUser<T>(string username, string password, string email, Hashtable customData) where T : CBUser, new()
	{
		// A null table becomes an empty one, so the CustomData field is always sent, holding the
		// JSON of an empty table.
		if (customData == null)
		{
			customData = new Hashtable();
		}
		
		WWWForm form = new WWWForm();
		form.AddField("action", "create");
		form.AddField("Username", username);
		form.AddField("Password", password);
		form.AddField("Email", email);
		form.AddField("CustomData", customData.toJson());
		
		// Reply pattern shared by most endpoints: a JSON object whose "success" holds true or
		// false and whose "message" holds either the payload or the server's error text.
		// bool.TryParse leaves success false when the value is not a boolean string.
		CallWebservice(GetUrl("users.php"), form, delegate(string text, string error)
		{
			CBUser user = null;

			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					bool success = false;
					
					if (data.ContainsKey("success"))
					{
						bool.TryParse(data["success"].ToString(), out success);
					}
					
					// A successful reply with a missing or null message gives a null user together
					// with an empty error.
					if (success && data.ContainsKey("message") && data["message"]!= null)
					{
						user = new T();
						user.fromJson(data["message"].ToString());
					}
					else if (!success && data.ContainsKey("message") && data["message"] != null)
					{
						// The server's text replaces the empty transport error, so the handler
						// receives it as error.
						error = data["message"].ToString();
					}
				}
			}

			if (OnCreateUser!= null)
				OnCreateUser(user, error);
		});
	}

	public virtual void Login(string username, string password)
	{
		Login<CBUser>(username, password);
	}

	/// <summary>
	/// Hashes the password to MD5 hex before sending. On success the parsed user becomes loggedUser
	/// before OnLogin runs, so handlers already see isAuthenticated as true and CreateForm already
	/// adds the new credentials.
	/// </summary>
	public virtual void Login<T>(string username, string password) where T : CBUser, new()
	{
		password = EncryptMD5(password);
		
		WWWForm form = new WWWForm();
		form.AddField("action", "login");
		form.AddField("Username", username);
		form.AddField("Password", password);
		
		CallWebservice(GetUrl("users.php"), form, delegate(string text, string error)
		{
			CBUser user = null;
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					bool success = false;
					
					if (data.ContainsKey("success"))
					{
						bool.TryParse(data["success"].ToString(), out success);
					}
					
					if (success && data.ContainsKey("message") && data["message"]!= null)
					{
						user = new T();
						user.fromJson(data["message"].ToString());
					}
					else if (!success && data.ContainsKey("message"))
					{
						error = data["message"].ToString();
					}
				}
			}

			// A failed login leaves any user that was logged in before untouched.
			if (user!= null)
			{
				_loggedUser = user;
			}

			if (OnLogin!= null)
				OnLogin(user, error);
		});
	}

	public virtual void LoginFB(string access_token)
	{
		LoginFB<CBUser>(access_token);
	}

	/// <summary>
	/// Signs in with an access token instead of a username and password. Like Login, it stores the
	/// user as loggedUser on success before calling OnLoginFB.
	/// </summary>
	public virtual void LoginFB<T>(string access_token) where T : CBUser, new()
	{
		WWWForm form = new WWWForm();
		form.AddField("action", "loginFB");
		form.AddField("access_token", access_token);
		
		CallWebservice(GetUrl("users.php"), form, delegate(string text, string error)
		{
			CBUser user = null;
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					bool success = false;
					
					if (data.ContainsKey("success"))
					{
						bool.TryParse(data["success"].ToString(), out success);
					}
					
					if (success && data.ContainsKey("message") && data["message"]!= null)
					{
						user = new T();
						user.fromJson(data["message"].ToString());
					}
					else if (!success && data.ContainsKey("message"))
					{
						error = data["message"].ToString();
					}
				}
			}

			if (user!= null)
			{
				_loggedUser = user;
			}
			
			if (OnLoginFB!= null)
				OnLoginFB(user, error);
		});
	}

	public virtual void CreateUserFB(string access_token, string username, Hashtable customData = null)
	{
		CreateUserFB<CBUser>(access_token, username, customData);
	}
	
	/// <summary>
	/// Creates an account tied to an access token; no password is sent. Like CreateUser, it does
	/// not sign the new user in.
	/// </summary>
	public virtual void CreateUserFB<T>(string access_token, string username, Hashtable customData) where T : CBUser, new()
	{
		if (customData == null)
		{
			customData = new Hashtable();
		}
		
		WWWForm form = new WWWForm();
		form.AddField("action", "createFB");
		form.AddField("access_token", access_token);
		form.AddField("Username", username);
		form.AddField("CustomData", customData.toJson());
		
		CallWebservice(GetUrl("users.php"), form, delegate(string text, string error)
		{
			CBUser user = null;
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					bool success = false;
					
					if (data.ContainsKey("success"))
					{
						bool.TryParse(data["success"].ToString(), out success);
					}
					
					if (success && data.ContainsKey("message") && data["message"]!= null)
					{
						user = new T();
						user.fromJson(data["message"].ToString());
					}
					else if (!success && data.ContainsKey("message") && data["message"] != null)
					{
						error = data["message"].ToString();
					}
				}
			}

			if (OnCreateUserFB!= null)
				OnCreateUserFB(user, error);
		});
	}

	public virtual void Logout()
	{
		// The form is built before loggedUser is cleared, so it still carries UID and UGUID and
		// the server can tell which session is ending.
		WWWForm form = CreateForm();
		form.AddField("action", "logout");

		// Cleared right away rather than on reply, so the client counts as logged out even if the
		// request fails. Because SecureRequest runs inside CallWebservice after this line, sig_crc
		// is computed without a session token.
		_loggedUser = null;
		
		CallWebservice(GetUrl("users.php"), form, delegate(string text, string error)
		{
			// OnLogout takes no arguments and is called on every outcome, including transport
			// errors.
			if (OnLogout!= null)
				OnLogout();
		});
	}

	public virtual void UpdateUser(CBUser user)
	{
		UpdateUser<CBUser>(user);
	}

	/// <summary>
	/// Sends only the user's customData. The account is identified by UID and UGUID from
	/// CreateForm, since no id of the passed user is added. On success the passed object itself is
	/// refreshed from the reply and returned, so any code holding that reference sees the new
	/// values.
	/// </summary>
	public virtual void UpdateUser<T>(T user) where T : CBUser, new()
	{
		WWWForm form = CreateForm();
		form.AddField("action", "update");
		form.AddField("CustomData", user.customData.toJson());
		
		CallWebservice(GetUrl("users.php"), form, delegate(string text, string error)
		{
			T updatedUser = null;
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					bool success = false;
					
					if (data.ContainsKey("success"))
					{
						bool.TryParse(data["success"].ToString(), out success);
					}
					
					if (success && data.ContainsKey("message"))
					{
						string updatedUserString = data["message"].ToString();
						user.fromJson(updatedUserString);
						updatedUser = user;
					}
					else if (!success && data.ContainsKey("message"))
					{
						error = data["message"].ToString();
					}
				}
			}
			
			// updatedUser stays null on any failure, so handlers can test it instead of the error
			// string.
			if (OnUpdateUser!= null)
				OnUpdateUser(updatedUser, error);
		});
	}

	/// <summary>
	/// Sends the username and the MD5 hex of the password along with the session fields. loggedUser
	/// is not cleared here, even when the deletion succeeds.
	/// </summary>
	public virtual void DeleteUser(string username, string password)
	{
		password = EncryptMD5(password);
		
		WWWForm form = CreateForm();
		form.AddField("action", "delete");
		form.AddField("Username", username);
		form.AddField("Password", password);
		
		CallWebservice(GetUrl("users.php"), form, delegate(string text, string error)
		{
			bool success = false;
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					if (data.ContainsKey("success"))
					{
						bool.TryParse(data["success"].ToString(), out success);
					}
					
					if (!success && data.ContainsKey("message"))
					{
						error = data["message"].ToString();
					}
				}
			}
			
			if (OnDeleteUser!= null)
				OnDeleteUser(success, error);
		});
	}

	public virtual void LoadUser(long userId)
	{
		LoadUser<CBUser>(userId);
	}

	/// <summary>
	/// Fetches any user's record by id. When the id matches the logged-in user, the newly parsed
	/// object replaces loggedUser, so later reads of loggedUser see the server's latest data.
	/// </summary>
	public virtual void LoadUser<T>(long userId) where T : CBUser, new()
	{
		WWWForm form = CreateForm();
		form.AddField("action", "load");
		form.AddField("Id", userId.ToString());

		CallWebservice(GetUrl("users.php"), form, delegate(string text, string error)
		                {
			T user = null;
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					bool success = false;
					
					if (data.ContainsKey("success"))
					{
						bool.TryParse(data["success"].ToString(), out success);
					}
					
					if (success && data.ContainsKey("message"))
					{
						string userString = data["message"].ToString();
						user = new T();
						user.fromJson(userString);
						if (_loggedUser!= null)
						{
							if (_loggedUser.id.Equals(user.id))
							{
								_loggedUser = user;
							}
						}
					}
					else if (!success && data.ContainsKey("message"))
					{
						error = data["message"].ToString();
					}
				}
			}
			
			if (OnUserLoaded!= null)
				OnUserLoaded(user, error);
		});
	}

	public virtual void UserExists(string username)
	{
		UserExists(username, string.Empty);
	}
	
	/// <summary>
	/// Checks whether a username, an email, or both are taken; empty values are left out of the
	/// form. The form is created directly, so no login fields are sent.
	/// </summary>
	public virtual void UserExists(string username, string email)
	{
		WWWForm form = new WWWForm();
		form.AddField("action", "exists");
		
		if (!string.IsNullOrEmpty(username))
		{
			form.AddField("Username", username);
		}

		if (!string.IsNullOrEmpty(email))
		{
			form.AddField("Email", email);
		}
		
		CallWebservice(GetUrl("users.php"), form, delegate(string text, string error)
		{
			bool success = false;
			bool userExists = false;

			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					if (data.ContainsKey("success"))
					{
						bool.TryParse(data["success"].ToString(), out success);
					}

					// On failure the server's text becomes the error. On success, message itself
					// holds "true" or "false" for whether the account exists; e.g. {success:true,
					// message:false} reports success with userExists false.
					if (!success)
					{
						if (data.ContainsKey("message")  &&
						    data["message"]!= null)
						{
							error = data["message"].ToString();
						}
					}
					else
					{
						// A successful reply must include message. Any value other than "true" or
						// "false" leaves userExists false.
						bool.TryParse(data["message"].ToString(), out userExists);
					}
				}
			}

			if (OnUserExists!= null)
				OnUserExists(success, error, userExists);
		});
	}
	#endregion

	#region Leaderboards
	public virtual void LoadLeaderboard(long idLeaderboard)
	{
		LoadLeaderboard<CBLeaderboard>(idLeaderboard);
	}
	
	/// <summary>
	/// Loads one leaderboard definition by id from leaderboards.php into a new T.
	/// </summary>
	public virtual void LoadLeaderboard<T>(long idLeaderboard) where T : CBLeaderboard, new()
	{
		WWWForm form = CreateForm();
		form.AddField("action", "load");
		form.AddField("IdLeaderboard", idLeaderboard.ToString());
		
		CallWebservice(GetUrl("leaderboards.php"), form, delegate(string text, string error)
		               {
			T leaderboard = null;
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					bool success = false;
					
					if (data.ContainsKey("success"))
					{
						bool.TryParse(data["success"].ToString(), out success);
					}
					
					if (success && data.ContainsKey("message"))
					{
						leaderboard = new T();
						leaderboard.fromJson(data["message"].ToString());
					}
					else if (!success && data.ContainsKey("message"))
					{
						error = data["message"].ToString();
					}
				}
			}
			
			if (OnLeaderboardLoaded!= null)
				OnLeaderboardLoaded(leaderboard, error);
		});
	}

	/// <summary>
	/// These convenience overloads default highestScorePerPlayer to true and sumScoresPerPlayer to
	/// false.
	/// </summary>
	public virtual void LeaderboardHighscore(CBLeaderboard leaderboard, CBLeaderboardInterval timeInterval, int pageNumber)
	{
		LeaderboardHighscore<CBLeaderboardScore>(leaderboard.id, timeInterval, true, false, pageNumber);
	}

	public virtual void LeaderboardHighscore(long leaderboardId, CBLeaderboardInterval timeInterval, int pageNumber)
	{
		LeaderboardHighscore<CBLeaderboardScore>(leaderboardId, timeInterval, true, false, pageNumber);
	}
	
	public virtual void LeaderboardHighscore(long leaderboardId, CBLeaderboardInterval timeInterval, bool highestScorePerPlayer, bool sumScoresPerPlayer, int pageNumber)
	{
		LeaderboardHighscore<CBLeaderboardScore>(leaderboardId, timeInterval, highestScorePerPlayer, sumScoresPerPlayer, pageNumber);
	}
	
	/// <summary>
	/// Requests one page of the global table (action highscorecountry) with a fixed page size of
	/// 10. GroupPlayer and SumPlayer are sent only when true, so false means the field is absent,
	/// not "0".
	/// </summary>
	public virtual void LeaderboardHighscore<T>(long leaderboardId, CBLeaderboardInterval timeInterval, bool highestScorePerPlayer, bool sumScoresPerPlayer, int pageNumber) where T : CBLeaderboardScore, new()
	{
		WWWForm form = CreateForm();
		form.AddField("action", "highscorecountry");
		
		if (!string.IsNullOrEmpty(timezone))
		{
			form.AddField("Timezone", timezone);
		}
		
		form.AddField("IdLeaderboard", leaderboardId.ToString());
		// The interval goes out as the enum's integer value.
		form.AddField("Interval", ((int)timeInterval).ToString());
		form.AddField("Page", pageNumber.ToString());
		form.AddField("Limit", 10);
		
		if (highestScorePerPlayer)
		{
			form.AddField("GroupPlayer", "1");
		}
		
		if (sumScoresPerPlayer)
		{
			form.AddField("SumPlayer", "1");
		}
		
		CallWebservice(GetUrl("leaderboards.php"), form, delegate(string text, string error)
		               {
			List<T> highscores = new List<T>();
			int scoresCount = 0;
			int pagesCount = 0;
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					// A reply without "total" gives an empty array, counts of 0 and no error.
					// int.Parse throws when total or pages is not an integer; the exception then
					// leaves the callback and the handler is not called.
					if (data.ContainsKey("total"))
					{
						scoresCount = int.Parse(data["total"].ToString());
						pagesCount = int.Parse(data["pages"].ToString());
						ArrayList scores = (ArrayList)data["results"];
						
						if (scores!= null)
						{
							// Each result is a table with Rank, User, Score, Level and IsFriend.
							// User's text goes to the CBUser string constructor, and IsFriend must
							// parse as an int.
							foreach (Hashtable scoreItem in scores)
							{
								T score = new T();
								score.Initialize(scoreItem["Rank"].ToString(),
								                 new CBUser(scoreItem["User"].ToString()),
								                 scoreItem["Score"].ToString(),
								                 scoreItem["Level"].ToString(),
								                 int.Parse(scoreItem["IsFriend"].ToString()));
								
								highscores.Add(score);
							}
						}
					}
				}
			}
			
			if (OnLeaderboardHighscore!= null)
				OnLeaderboardHighscore(highscores.ToArray(), scoresCount, pagesCount, pageNumber, error);
		});
	}

	public virtual void LeaderboardHighscoreFirst(CBLeaderboard leaderboard, CBLeaderboardInterval timeInterval)
	{
		LeaderboardHighscoreFirst<CBLeaderboardScore>(leaderboard.id, timeInterval, true, false);
	}

	public virtual void LeaderboardHighscoreFirst(long leaderboardId, CBLeaderboardInterval timeInterval)
	{
		LeaderboardHighscoreFirst<CBLeaderboardScore>(leaderboardId, timeInterval, true, false);
	}

	public virtual void LeaderboardHighscoreFirst(long leaderboardId, CBLeaderboardInterval timeInterval, bool highestScorePerPlayer, bool sumScoresPerPlayer)
	{
		LeaderboardHighscoreFirst<CBLeaderboardScore>(leaderboardId, timeInterval, highestScorePerPlayer, sumScoresPerPlayer);
	}
	
	/// <summary>
	/// Lets the server choose the page (action highscorecountryfirst). No Page field is sent, and
	/// the page number comes back in the reply. Results go to OnLeaderboardHighscore, the same
	/// handler LeaderboardHighscore uses.
	/// </summary>
	public virtual void LeaderboardHighscoreFirst<T>(long leaderboardId, CBLeaderboardInterval timeInterval, bool highestScorePerPlayer, bool sumScoresPerPlayer) where T : CBLeaderboardScore, new()
	{
		WWWForm form = CreateForm();
		form.AddField("action", "highscorecountryfirst");
		
		if (!string.IsNullOrEmpty(timezone))
		{
			form.AddField("Timezone", timezone);
		}
		
		form.AddField("IdLeaderboard", leaderboardId.ToString());
		form.AddField("Interval", ((int)timeInterval).ToString());
		form.AddField("Limit", 10);
		
		if (highestScorePerPlayer)
		{
			form.AddField("GroupPlayer", "1");
		}
		
		if (sumScoresPerPlayer)
		{
			form.AddField("SumPlayer", "1");
		}
		
		CallWebservice(GetUrl("leaderboards.php"), form, delegate(string text, string error)
		               {
			List<T> highScores = new List<T>();
			int scoresCount = 0;
			int pagesCount = 0;
			int page = 0;
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable hash = text.hashtableFromJson();
				if (hash != null)
				{
					if (hash.ContainsKey("total"))
					{
						scoresCount = int.Parse(hash["total"].ToString());
						// Unlike the paged request, this reply must also contain "page", which is
						// passed on to the handler.
						page = int.Parse(hash["page"].ToString());
						pagesCount = int.Parse(hash["pages"].ToString());
						ArrayList results = (ArrayList)hash["results"];
						
						if (results!= null)
						{
							foreach (Hashtable scoreItem in results)
							{
								T score = new T();
								score.Initialize(scoreItem["Rank"].ToString(),
								                 new CBUser(scoreItem["User"].ToString()),
								                 scoreItem["Score"].ToString(),
								                 scoreItem["Level"].ToString(),
								                 int.Parse(scoreItem["IsFriend"].ToString()));
								
								highScores.Add(score);
							}
						}
					}
				}
			}
			
			if (OnLeaderboardHighscore!= null)
				OnLeaderboardHighscore(highScores.ToArray(), scoresCount, pagesCount, page, error);
		});
	}

	public virtual void LeaderboardFriendHighscore(CBLeaderboard leaderboard, CBLeaderboardInterval timeInterval, int pageNumber)
	{
		LeaderboardFriendHighscore<CBLeaderboardScore>(leaderboard.id, timeInterval, true, false, pageNumber);
	}
	
	public virtual void LeaderboardFriendHighscore(long leaderboardId, CBLeaderboardInterval timeInterval, int pageNumber)
	{
		LeaderboardFriendHighscore<CBLeaderboardScore>(leaderboardId, timeInterval, true, false, pageNumber);
	}
	
	public virtual void LeaderboardFriendHighscore(long leaderboardId, CBLeaderboardInterval timeInterval, bool highestScorePerPlayer, bool sumScoresPerPlayer, int pageNumber)
	{
		LeaderboardFriendHighscore<CBLeaderboardScore>(leaderboardId, timeInterval, highestScorePerPlayer, sumScoresPerPlayer, pageNumber);
	}
	
	/// <summary>
	/// Same request shape as LeaderboardHighscore, with action highscorefriends. Entries are built
	/// with the four-argument Initialize, so no IsFriend value is read from the reply.
	/// </summary>
	public virtual void LeaderboardFriendHighscore<T>(long leaderboardId, CBLeaderboardInterval timeInterval, bool highestScorePerPlayer, bool sumScoresPerPlayer, int pageNumber) where T : CBLeaderboardScore, new()
	{
		WWWForm form = CreateForm();
		form.AddField("action", "highscorefriends");
		
		if (!string.IsNullOrEmpty(timezone))
		{
			form.AddField("Timezone", timezone);
		}
		
		form.AddField("IdLeaderboard", leaderboardId.ToString());
		form.AddField("Interval", ((int)timeInterval).ToString());
		form.AddField("Page", pageNumber.ToString());
		form.AddField("Limit", 10);
		
		if (highestScorePerPlayer)
		{
			form.AddField("GroupPlayer", "1");
		}
		
		if (sumScoresPerPlayer)
		{
			form.AddField("SumPlayer", "1");
		}
		
		CallWebservice(GetUrl("leaderboards.php"), form, delegate(string text, string error)
		               {
			List<T> highscores = new List<T>();
			int scoresCount = 0;
			int pagesCount = 0;
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					if (data.ContainsKey("total"))
					{
						scoresCount = int.Parse(data["total"].ToString());
						pagesCount = int.Parse(data["pages"].ToString());
						ArrayList scores = (ArrayList)data["results"];
						
						if (scores!= null)
						{
							foreach (Hashtable scoreItem in scores)
							{
								T score = new T();
								score.Initialize(scoreItem["Rank"].ToString(),
								                 new CBUser(scoreItem["User"].ToString()),
								                 scoreItem["Score"].ToString(),
								                 scoreItem["Level"].ToString());
								
								highscores.Add(score);
							}
						}
					}
				}
			}
			
			if (OnLeaderboardFriendHighscore!= null)
				OnLeaderboardFriendHighscore(highscores.ToArray(), scoresCount, pagesCount, error);
		});
	}

	/// <summary>
	/// These overloads default both grouping flags to false, unlike the global and friend table
	/// overloads.
	/// </summary>
	public virtual void LeaderboardOwnHighscore(CBLeaderboard leaderboard, CBLeaderboardInterval timeInterval, int pageNumber)
	{
		LeaderboardOwnHighscore<CBLeaderboardScore>(leaderboard.id, timeInterval, false, false, pageNumber);
	}
	
	public virtual void LeaderboardOwnHighscore(long leaderboardId, CBLeaderboardInterval timeInterval, int pageNumber)
	{
		LeaderboardOwnHighscore<CBLeaderboardScore>(leaderboardId, timeInterval, false, false, pageNumber);
	}
	
	public virtual void LeaderboardOwnHighscore(long leaderboardId, CBLeaderboardInterval timeInterval, bool highestScorePerPlayer, bool sumScoresPerPlayer, int pageNumber)
	{
		LeaderboardOwnHighscore<CBLeaderboardScore>(leaderboardId, timeInterval, highestScorePerPlayer, sumScoresPerPlayer, pageNumber);
	}
	
	/// <summary>
	/// Lists the logged-in player's own scores (action highscoreown), paged with a fixed limit of
	/// 10.
	/// </summary>
	public virtual void LeaderboardOwnHighscore<T>(long leaderboardId, CBLeaderboardInterval timeInterval, bool highestScorePerPlayer, bool sumScoresPerPlayer, int pageNumber) where T : CBLeaderboardScore, new()
	{
		WWWForm form = CreateForm();
		form.AddField("action", "highscoreown");
		
		if (!string.IsNullOrEmpty(timezone))
		{
			form.AddField("Timezone", timezone);
		}
		
		form.AddField("IdLeaderboard", leaderboardId.ToString());
		form.AddField("Interval", ((int)timeInterval).ToString());
		form.AddField("Page", pageNumber.ToString());
		form.AddField("Limit", 10);
		
		if (highestScorePerPlayer)
		{
			form.AddField("GroupPlayer", "1");
		}
		
		if (sumScoresPerPlayer)
		{
			form.AddField("SumPlayer", "1");
		}
		
		CallWebservice(GetUrl("leaderboards.php"), form, delegate(string text, string error)
		               {
			List<T> highscores = new List<T>();
			int scoresCount = 0;
			int pagesCount = 0;
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					if (data.ContainsKey("total"))
					{
						scoresCount = int.Parse(data["total"].ToString());
						pagesCount = int.Parse(data["pages"].ToString());
						ArrayList scores = (ArrayList)data["results"];
						
						if (scores!= null)
						{
							foreach (Hashtable scoreItem in scores)
							{
								T score = new T();
								// Every entry gets the cached loggedUser rather than a user read
								// from the reply; when nobody is logged in, that is null.
								score.Initialize(scoreItem["Rank"].ToString(),
								                 _loggedUser,
								                 scoreItem["Score"].ToString(),
								                 scoreItem["Level"].ToString());
								
								highscores.Add(score);
							}
						}
					}
				}
			}
			
			if (OnLeaderboardOwnHighscore!= null)
				OnLeaderboardOwnHighscore(highscores.ToArray(), scoresCount, pagesCount, error);
		});
	}

	public virtual void LeaderboardHighscoreForAccount(CBLeaderboard leaderboard, CBLeaderboardInterval timeInterval, CBUser user)
	{
		LeaderboardHighscoreForAccount<CBLeaderboardScore>(leaderboard.id, timeInterval, false, false, user);
	}
	
	public virtual void LeaderboardHighscoreForAccount(long leaderboardId, CBLeaderboardInterval timeInterval, CBUser user)
	{
		LeaderboardHighscoreForAccount<CBLeaderboardScore>(leaderboardId, timeInterval, false, false, user);
	}
	
	public virtual void LeaderboardHighscoreForAccount(long leaderboardId, CBLeaderboardInterval timeInterval, bool highestScorePerPlayer, bool sumScoresPerPlayer, CBUser user)
	{
		LeaderboardHighscoreForAccount<CBLeaderboardScore>(leaderboardId, timeInterval, highestScorePerPlayer, sumScoresPerPlayer, user);
	}
	
	/// <summary>
	/// Fetches one account's score and position. The account goes out as Id, no page or limit is
	/// sent, and the reply is a flat object rather than a results list.
	/// </summary>
	public virtual void LeaderboardHighscoreForAccount<T>(long leaderboardId, CBLeaderboardInterval timeInterval, bool highestScorePerPlayer, bool sumScoresPerPlayer, CBUser user) where T : CBLeaderboardScore, new()
	{
		WWWForm form = CreateForm();
		form.AddField("action", "highscore_account");
		
		if (!string.IsNullOrEmpty(timezone))
		{
			form.AddField("Timezone", timezone);
		}
		
		form.AddField("Id", user.id.ToString());
		form.AddField("IdLeaderboard", leaderboardId.ToString());
		form.AddField("Interval", ((int)timeInterval).ToString());
		
		if (highestScorePerPlayer)
		{
			form.AddField("GroupPlayer", "1");
		}
		
		if (sumScoresPerPlayer)
		{
			form.AddField("SumPlayer", "1");
		}
		
		CallWebservice(GetUrl("leaderboards.php"), form, delegate(string text, string error)
		               {
			T score = null;
			
			int position = 0;
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					// score stays null when the reply has no "Score" key; when Score is present,
					// Rank and Level must be present too.
					if (data.ContainsKey("Score"))
					{
						score = new T();
						score.Initialize(data["Rank"].ToString(), 
						                   user, 
						                   data["Score"].ToString(), 
						                   data["Level"].ToString());
					}

					// position stays 0 when absent or not an integer.
					if (data.ContainsKey("position"))
					{
						int.TryParse(data["position"].ToString(), out position);
					}
				}
			}
			
			if (OnLeaderboardHighscoreForAccount!= null)
				OnLeaderboardHighscoreForAccount(score, position, error);
		});
	}

	public virtual void LeaderboardDailyPrize(CBLeaderboard leaderboard, CBUser user)
	{
		LeaderboardDailyPrize(leaderboard.id, user);
	}
	
	/// <summary>
	/// Asks whether the given user has a daily prize on this leaderboard. The reported value is 0
	/// when the reply lacks DailyPrize or it is not an integer.
	/// </summary>
	public virtual void LeaderboardDailyPrize(long leaderboardId, CBUser user)
	{
		WWWForm form = CreateForm();
		form.AddField("action", "checkdailyprize");
		
		if (!string.IsNullOrEmpty(timezone))
		{
			form.AddField("Timezone", timezone);
		}
		
		form.AddField("Id", user.id.ToString());
		form.AddField("IdLeaderboard", leaderboardId.ToString());
		
		CallWebservice(GetUrl("leaderboards.php"), form, delegate(string text, string error)
		               {
			int DailyPrize = 0;
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					if (data.ContainsKey("DailyPrize"))
					{
						if (!int.TryParse(data["DailyPrize"].ToString(), out DailyPrize))
						{
							DailyPrize = 0;
						}
					}
				}
			}
			
			if (OnLeaderboardDailyPrize!= null)
				OnLeaderboardDailyPrize(DailyPrize, error);
		});
	}

	public virtual void LeaderboardScore(CBLeaderboard leaderboard, string score, string level = "")
	{
		LeaderboardScore(leaderboard.id, score, level);
	}

	/// <summary>
	/// Submits a score string and an optional level, sent as an empty field by default, for the
	/// account in the session fields. The handler gets the success flag, the position from the
	/// reply and the original score string.
	/// </summary>
	public virtual void LeaderboardScore(long leaderboardId, string score, string level = "")
	{
		WWWForm form = CreateForm();
		form.AddField("action", "score");
		
		if (!string.IsNullOrEmpty(timezone))
		{
			form.AddField("Timezone", timezone);
		}
		
		form.AddField("IdLeaderboard", leaderboardId.ToString());
		form.AddField("Score", score);
		form.AddField("Level", level);
		
		// Declared outside the callback and captured by it, so the callback's TryParse writes into
		// this variable. It stays 0 unless the reply has a parsable position.
		int position = 0;
		
		CallWebservice(GetUrl("leaderboards.php"), form, delegate(string text, string error)
		               {
			bool success = false;
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					if (data.ContainsKey("success"))
					{
						bool.TryParse(data["success"].ToString(), out success);
					}
					if (data.ContainsKey("position"))
					{
						int.TryParse(data["position"].ToString(), out position);
					}

					if (!success && data.ContainsKey("message"))
					{
						error = data["message"].ToString();
					}
				}
			}
			
			if (OnLeaderboardScore!= null)
				OnLeaderboardScore(success, position, score, error);
		});
	}

	/// <summary>
	/// Asks where a score would rank (action checkscorepos), with the same reply handling as
	/// LeaderboardScore, reporting through OnLeaderboardCheckScorePos.
	/// </summary>
	public virtual void CheckScorePos(long leaderboardId, string score)
	{
		WWWForm form = CreateForm();
		form.AddField("action", "checkscorepos");
		
		if (!string.IsNullOrEmpty(timezone))
		{
			form.AddField("Timezone", timezone);
		}
		
		form.AddField("IdLeaderboard", leaderboardId.ToString());
		form.AddField("Score", score);
		
		int position = 0;
		
		CallWebservice(GetUrl("leaderboards.php"), form, delegate(string text, string error)
		               {
			bool success = false;
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					if (data.ContainsKey("success"))
					{
						bool.TryParse(data["success"].ToString(), out success);
					}
					if (data.ContainsKey("position"))
					{
						int.TryParse(data["position"].ToString(), out position);
					}
					
					if (!success && data.ContainsKey("message"))
					{
						error = data["message"].ToString();
					}
				}
			}
			
			if (OnLeaderboardCheckScorePos!= null)
				OnLeaderboardCheckScorePos(success, position, score, error);
		});
	}
	#endregion

	#region Achievements

	public virtual void LoadAchievements()
	{
		LoadAchievements<CBAchievement>();
	}
	
	/// <summary>
	/// Loads achievements for the session in the form. Each result table is turned back into JSON
	/// and parsed with fromJson, and entries whose parsed id is 0 or less are left out of the
	/// array.
	/// </summary>
	public virtual void LoadAchievements<T>() where T : CBAchievement, new()
	{
		WWWForm form = CreateForm();
		form.AddField("action", "load");
		
		if (!string.IsNullOrEmpty(timezone))
		{
			form.AddField("Timezone", timezone);
		}
		
		CallWebservice(GetUrl("achievements.php"), form, delegate(string text, string error)
		               {
			List<T> achievements = new List<T>();
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					if (data.ContainsKey("results"))
					{
						ArrayList results = (ArrayList)data["results"];
						
						if (results != null)
						{
							foreach (Hashtable result in results)
							{
								T achievement = new T();
								achievement.fromJson(result.toJson());
								
								if (achievement.id > 0)
								{
									achievements.Add(achievement);
								}
							}
						}
					}
				}
			}
			
			if (OnAchievementsLoaded!= null)
				OnAchievementsLoaded(achievements.ToArray(), error);
		});
	}

	public virtual void AchievementProgress(CBAchievement achievement, int progress)
	{
		AchievementProgress(achievement.id, progress);
	}
	
	/// <summary>
	/// Reports a progress value for one achievement; Progress is added as an int field, and only
	/// success or error comes back.
	/// </summary>
	public virtual void AchievementProgress(long idAchievement, int progress)
	{
		WWWForm form = CreateForm();
		form.AddField("action", "progress");
		
		if (!string.IsNullOrEmpty(timezone))
		{
			form.AddField("Timezone", timezone);
		}
		
		form.AddField("IdAchievement", idAchievement.ToString());
		form.AddField("Progress", progress);
		
		CallWebservice(GetUrl("achievements.php"), form, delegate(string text, string error)
		               {
			bool success = false;
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					if (data.ContainsKey("success"))
					{
						bool.TryParse(data["success"].ToString(), out success);
					}
					
					if (!success && data.ContainsKey("message"))
					{
						error = data["message"].ToString();
					}
				}
			}
			
			if (OnAchievementProgress!= null)
				OnAchievementProgress(success, error);
		});
	}
	#endregion

	#region Contacts

	public virtual void LoadNewFBFriends(CBUser user)
	{
		LoadNewFBFriends<CBUser>(user);
	}
	
	/// <summary>
	/// Sends the user's id with action FBfriends. Unlike LoadContacts, no State is sent, and
	/// results go to OnNewFBFriendsLoaded instead of OnContactsLoaded.
	/// </summary>
	public virtual void LoadNewFBFriends<T>(CBUser user) where T : CBUser, new()
	{
		WWWForm form = CreateForm();
		form.AddField("action", "FBfriends");
		form.AddField("Id", user.id.ToString());
		
		CallWebservice(GetUrl("contacts.php"), form, delegate(string text, string error)
		               {
			List<T> contacts = new List<T>();
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					if (data.ContainsKey("results"))
					{
						ArrayList results = (ArrayList)data["results"];
						
						if (results != null)
						{
							foreach (Hashtable result in results)
							{
								T contact = new T();
								contact.fromHashtable(result);
								
								contacts.Add(contact);
							}
						}
					}
				}
			}
			
			if (OnNewFBFriendsLoaded!= null)
				OnNewFBFriendsLoaded(contacts.ToArray(), error);
		});
	}

	public virtual void LoadContacts(CBUser user, eContactType contactType)
	{
		LoadContacts<CBUser>(user, contactType);
	}
	
	/// <summary>
	/// Lists the given user's contacts in one state; e.g. eContactType.Ignore sends State=2.
	/// Entries are filled with fromHashtable. There is no logged-in check here, unlike SaveContact
	/// and RemoveContact.
	/// </summary>
	public virtual void LoadContacts<T>(CBUser user, eContactType contactType) where T : CBUser, new()
	{
		WWWForm form = CreateForm();
		form.AddField("action", "list");
		form.AddField("Id", user.id.ToString());
		form.AddField("State", (int)contactType);
		
		CallWebservice(GetUrl("contacts.php"), form, delegate(string text, string error)
		               {
			List<T> contacts = new List<T>();
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					if (data.ContainsKey("results"))
					{
						ArrayList results = (ArrayList)data["results"];
						
						if (results != null)
						{
							foreach (Hashtable result in results)
							{
								T contact = new T();
								contact.fromHashtable(result);
								
								contacts.Add(contact);
							}
						}
					}
				}
			}
			
			if (OnContactsLoaded!= null)
				OnContactsLoaded(contacts.ToArray(), error);
		});
	}

	/// <summary>
	/// Defaults the new contact's state to eContactType.Request.
	/// </summary>
	public virtual void SaveContact(CBUser user)
	{
		SaveContact(user, eContactType.Request);
	}

	/// <summary>
	/// Without a logged-in user, it reports failure at once through OnContactAdded with "No user
	/// logged in" and sends nothing. Otherwise it saves the target, identified by id, with the
	/// given state for the session's account.
	/// </summary>
	public virtual void SaveContact(CBUser user, eContactType contactType)
	{
		if (loggedUser == null)
		{
			if (OnContactAdded!= null)
				OnContactAdded(false, "No user logged in");
			return;
		}
		
		WWWForm form = CreateForm();
		form.AddField("action", "save");
		form.AddField("Id", user.id.ToString());
		form.AddField("State", (int)contactType);
		
		CallWebservice(GetUrl("contacts.php"), form, delegate(string text, string error)
		               {
			bool success = false;
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					if (data.ContainsKey("success"))
					{
						bool.TryParse(data["success"].ToString(), out success);
					}
					
					if (!success && data.ContainsKey("message"))
					{
						error = data["message"].ToString();
					}
				}
			}
			
			if (OnContactAdded!= null)
				OnContactAdded(success, error);
		});
	}

	/// <summary>
	/// Defaults the new contact's state to eContactType.Request.
	/// </summary>
	public virtual void SaveContact(string username)
	{
		SaveContact(username, eContactType.Request);
	}

	/// <summary>
	/// Same as the id version, but the target is identified by username.
	/// </summary>
	public virtual void SaveContact(string username, eContactType contactType)
	{
		if (loggedUser == null)
		{
			if (OnContactAdded!= null)
				OnContactAdded(false, "No user logged in");
			return;
		}
		
		WWWForm form = CreateForm();
		form.AddField("action", "save");
		form.AddField("Username", username);
		form.AddField("State", (int)contactType);
		
		CallWebservice(GetUrl("contacts.php"), form, delegate(string text, string error)
		               {
			bool success = false;
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					if (data.ContainsKey("success"))
					{
						bool.TryParse(data["success"].ToString(), out success);
					}
					
					if (!success && data.ContainsKey("message"))
					{
						error = data["message"].ToString();
					}
				}
			}
			
			if (OnContactAdded!= null)
				OnContactAdded(success, error);
		});
	}

	/// <summary>
	/// Removes a contact by id; it fails at once with "No user logged in" and sends nothing when no
	/// user is cached.
	/// </summary>
	public virtual void RemoveContact(CBUser user)
	{
		if (loggedUser == null)
		{
			if (OnContactRemoved!= null)
				OnContactRemoved(false, "No user logged in");
			return;
		}
		
		WWWForm form = CreateForm();
		form.AddField("action", "delete");
		form.AddField("Id", user.id.ToString());
		
		CallWebservice(GetUrl("contacts.php"), form, delegate(string text, string error)
		               {
			bool success = false;
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					if (data.ContainsKey("success"))
					{
						bool.TryParse(data["success"].ToString(), out success);
					}
					
					if (!success && data.ContainsKey("message"))
					{
						error = data["message"].ToString();
					}
				}
			}
			
			if (OnContactRemoved!= null)
				OnContactRemoved(success, error);
		});
	}

	/// <summary>
	/// Same as the id version, but the contact is identified by username.
	/// </summary>
	public virtual void RemoveContact(string username)
	{
		if (loggedUser == null)
		{
			if (OnContactRemoved!= null)
				OnContactRemoved(false, "No user logged in");
			return;
		}
		
		WWWForm form = CreateForm();
		form.AddField("action", "delete");
		form.AddField("Username", username);
		
		CallWebservice(GetUrl("contacts.php"), form, delegate(string text, string error)
		               {
			bool success = false;
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					if (data.ContainsKey("success"))
					{
						bool.TryParse(data["success"].ToString(), out success);
					}
					
					if (!success && data.ContainsKey("message"))
					{
						error = data["message"].ToString();
					}
				}
			}
			
			if (OnContactRemoved!= null)
				OnContactRemoved(success, error);
		});
	}
	#endregion

	#region Shop Items
	
	public virtual void LoadInventory(CBUser user, string game = "")
	{
		LoadInventory<CBInventory>(user, game);
	}
	
	/// <summary>
	/// Lists a user's inventory entries. Game is always sent, as an empty string by default, and
	/// each result is filled with fromHashtable.
	/// </summary>
	public virtual void LoadInventory<T>(CBUser user, string game = "") where T : CBInventory, new()
	{
		WWWForm form = CreateForm();
		form.AddField("action", "list");
		form.AddField("Id", user.id.ToString());
		form.AddField("Game", game);
		
		CallWebservice(GetUrl("inventory.php"), form, delegate(string text, string error)
		               {
			List<T> inventoryItems = new List<T>();
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					if (data.ContainsKey("results"))
					{
						ArrayList results = (ArrayList)data["results"];
						
						if (results != null)
						{
							foreach (Hashtable result in results)
							{
								T inventory = new T();
								inventory.fromHashtable(result);
								
								inventoryItems.Add(inventory);
							}
						}
					}
				}
			}
			
			if (OnInventoryLoaded!= null)
				OnInventoryLoaded(inventoryItems.ToArray(), error);
		});
	}
	
	/// <summary>
	/// Saves one item's name, quantity and custom data under its id, which requires a logged-in
	/// user. customData is serialized with toJson, so it must be set.
	/// </summary>
	public virtual void UpdateInventory(CBInventory inventoryItem)
	{
		if (loggedUser == null)
		{
			if (OnInventoryUpdated!= null)
				OnInventoryUpdated(false, "No user logged in");
			return;
		}
		
		WWWForm form = CreateForm();
		form.AddField("action", "save");
		form.AddField("Id", inventoryItem.id.ToString());
		form.AddField("Name", inventoryItem.name);
		form.AddField("Quantity", inventoryItem.quantity.ToString());
		form.AddField("CustomData", inventoryItem.customData.toJson());
		
		CallWebservice(GetUrl("inventory.php"), form, delegate(string text, string error)
		               {
			bool success = false;
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					if (data.ContainsKey("success"))
					{
						bool.TryParse(data["success"].ToString(), out success);
					}
					
					if (!success && data.ContainsKey("message"))
					{
						error = data["message"].ToString();
					}
				}
			}
			
			if (OnInventoryUpdated!= null)
				OnInventoryUpdated(success, error);
		});
	}

	/// <summary>
	/// Deletes an inventory item by id; it needs a logged-in user and otherwise reports failure at
	/// once.
	/// </summary>
	public virtual void RemoveInventory(CBInventory inventoryItem)
	{
		if (loggedUser == null)
		{
			if (OnInventoryRemoved!= null)
				OnInventoryRemoved(false, "No user logged in");
			return;
		}
		
		WWWForm form = CreateForm();
		form.AddField("action", "delete");
		form.AddField("Id", inventoryItem.id.ToString());
		
		CallWebservice(GetUrl("inventory.php"), form, delegate(string text, string error)
		               {
			bool success = false;
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					if (data.ContainsKey("success"))
					{
						bool.TryParse(data["success"].ToString(), out success);
					}
					
					if (!success && data.ContainsKey("message"))
					{
						error = data["message"].ToString();
					}
				}
			}
			
			if (OnInventoryRemoved!= null)
				OnInventoryRemoved(success, error);
		});
	}

	#endregion

	#region User Files

	public virtual void LoadUserFiles(CBUser user)
	{
		LoadUserFiles<CBUserFile>(user);
	}
	
	/// <summary>
	/// Lists the given user's stored files, filling each entry with fromHashtable.
	/// </summary>
	public virtual void LoadUserFiles<T>(CBUser user) where T : CBUserFile, new()
	{
		WWWForm form = CreateForm();
		form.AddField("action", "list");
		form.AddField("Id", user.id.ToString());
		
		CallWebservice(GetUrl("user_files.php"), form, delegate(string text, string error)
		               {
			List<T> userFiles = new List<T>();
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					if (data.ContainsKey("results"))
					{
						ArrayList results = (ArrayList)data["results"];
						
						if (results != null)
						{
							foreach (Hashtable result in results)
							{
								T userFile = new T();
								userFile.fromHashtable(result);
								
								userFiles.Add(userFile);
							}
						}
					}
				}
			}
			
			if (OnUserFilesLoaded!= null)
				OnUserFilesLoaded(userFiles.ToArray(), error);
		});
	}

	/// <summary>
	/// Uploads raw bytes for an existing file id. AddBinaryData makes the request
	/// multipart/form-data, and the bytes are sent under the field name File.
	/// </summary>
	public virtual void UpdateUserFile(CBUserFile file, byte[] contents)
	{
		if (loggedUser == null)
		{
			if (OnUserFileUpdated!= null)
				OnUserFileUpdated(false, "No user logged in");
			return;
		}
		
		WWWForm form = CreateForm();
		form.AddField("action", "save");
		form.AddField("Id", file.id.ToString());
		form.AddBinaryData("File", contents);
		
		CallWebservice(GetUrl("user_files.php"), form, delegate(string text, string error)
		               {
			bool success = false;
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					if (data.ContainsKey("success"))
					{
						bool.TryParse(data["success"].ToString(), out success);
					}
					
					if (!success && data.ContainsKey("message"))
					{
						error = data["message"].ToString();
					}
				}
			}
			
			if (OnUserFileUpdated!= null)
				OnUserFileUpdated(success, error);
		});
	}

	/// <summary>
	/// Deletes a stored file by id; it needs a logged-in user and otherwise reports failure at
	/// once.
	/// </summary>
	public virtual void RemoveUserFile(CBUserFile file)
	{
		if (loggedUser == null)
		{
			if (OnUserFileRemoved!= null)
				OnUserFileRemoved(false, "No user logged in");
			return;
		}
		
		WWWForm form = CreateForm();
		form.AddField("action", "delete");
		form.AddField("Id", file.id.ToString());
		
		CallWebservice(GetUrl("user_files.php"), form, delegate(string text, string error)
		               {
			bool success = false;
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					if (data.ContainsKey("success"))
					{
						bool.TryParse(data["success"].ToString(), out success);
					}
					
					if (!success && data.ContainsKey("message"))
					{
						error = data["message"].ToString();
					}
				}
			}
			
			if (OnUserFileRemoved!= null)
				OnUserFileRemoved(success, error);
		});
	}
	
	#endregion

	#region News

	public virtual void LoadNews(int pageNumber, int limit)
	{
		LoadNews<CBNews>(pageNumber, limit);
	}
	
	/// <summary>
	/// Loads one page of news with a caller-chosen page size. Counts come from total and pages in
	/// the reply, and a reply without "total" gives an empty result.
	/// </summary>
	public virtual void LoadNews<T>(int pageNumber, int limit) where T : CBNews, new()
	{
		WWWForm form = CreateForm();
		form.AddField("action", "list");
		form.AddField("Limit", limit.ToString());
		form.AddField("Page", pageNumber.ToString());
		
		CallWebservice(GetUrl("news.php"), form, delegate(string text, string error)
		               {
			List<T> news = new List<T>();
			int recordsCount = 0;
			int pagesCount = 0;
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				
				if (data != null)
				{
					if (data.ContainsKey("total"))
					{
						recordsCount = int.Parse(data["total"].ToString());
						pagesCount = int.Parse(data["pages"].ToString());
						
						ArrayList results = (ArrayList)data["results"];
						
						if (results != null)
						{
							foreach (Hashtable newsItem in results)
							{
								T notice = new T();
								notice.fromHashtable(newsItem);
								
								news.Add(notice);
							}
						}
					}
				}
			}
			
			if (OnNewsLoaded!= null)
				OnNewsLoaded(news.ToArray(), recordsCount, pagesCount, error);
		});
	}
	#endregion

	#region Mail

	public virtual void LoadMails(bool sentMail, int pageNumber, int limit)
	{
		LoadMails<CBMail>(sentMail, pageNumber, limit);
	}
	
	/// <summary>
	/// Loads mail for the account in the session fields: received mail by default, sent mail when
	/// sentMail is true, which adds Sent=1; otherwise the field is absent.
	/// </summary>
	public virtual void LoadMails<T>(bool sentMail, int pageNumber, int limit) where T : CBMail, new()
	{
		WWWForm form = CreateForm();
		form.AddField("action", "list");
		
		if (sentMail)
		{
			form.AddField("Sent", "1");
		}
		
		form.AddField("Limit", limit.ToString());
		form.AddField("Page", pageNumber.ToString());
		
		CallWebservice(GetUrl("mail.php"), form, delegate(string text, string error)
		               {
			List<T> mail = new List<T>();
			
			int recordsCount = 0;
			int pagesCount = 0;
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					if (data.ContainsKey("total"))
					{
						recordsCount = int.Parse(data["total"].ToString());
						pagesCount = int.Parse(data["pages"].ToString());
						ArrayList results = (ArrayList)data["results"];
						
						if (results != null)
						{
							foreach (Hashtable mailItem in results)
							{
								T mailMessage = new T();
								mailMessage.fromHashtable(mailItem);
								
								mail.Add(mailMessage);
							}
						}
					}
				}
			}
			
			if (OnMailLoaded!= null)
				OnMailLoaded(mail.ToArray(), recordsCount, pagesCount, error);
		});
	}

	/// <summary>
	/// Sends a message to a user by id. IsPublic goes out as "1" or "0", and a logged-in user is
	/// required.
	/// </summary>
	public virtual void SendMail(long idDestination, string subject, string message, bool isPublic)
	{
		if (loggedUser == null)
		{
			if (OnMailSend!= null)
				OnMailSend(false, "No user logged in");
			return;
		}
		
		WWWForm form = CreateForm();
		form.AddField("action", "send");
		form.AddField("Id", idDestination.ToString());
		form.AddField("Subject", subject);
		form.AddField("Message", message);
		form.AddField("IsPublic", isPublic ? "1" : "0");
		
		CallWebservice(GetUrl("mail.php"), form, delegate(string text, string error)
		               {
			bool success = false;
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					if (data.ContainsKey("success"))
					{
						bool.TryParse(data["success"].ToString(), out success);
					}
					
					if (!success && data.ContainsKey("message"))
					{
						error = data["message"].ToString();
					}
				}
			}
			
			if (OnMailSend!= null)
				OnMailSend(success, error);
		});
	}

	/// <summary>
	/// Same as the id version, but the recipient is addressed by username.
	/// </summary>
	public virtual void SendMail(string usernameDestination, string subject, string message, bool isPublic)
	{
		if (loggedUser == null)
		{
			if (OnMailSend!= null)
				OnMailSend(false, "No user logged in");
			return;
		}
		
		WWWForm form = CreateForm();
		form.AddField("action", "send");
		form.AddField("Username", usernameDestination);
		form.AddField("Subject", subject);
		form.AddField("Message", message);
		form.AddField("IsPublic", isPublic ? "1" : "0");
		
		CallWebservice(GetUrl("mail.php"), form, delegate(string text, string error)
		               {
			bool success = false;
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					if (data.ContainsKey("success"))
					{
						bool.TryParse(data["success"].ToString(), out success);
					}
					
					if (!success && data.ContainsKey("message"))
					{
						error = data["message"].ToString();
					}
				}
			}
			
			if (OnMailSend!= null)
				OnMailSend(success, error);
		});
	}

	/// <summary>
	/// Marks one mail as read by id; a logged-in user is required, and otherwise it reports failure
	/// at once.
	/// </summary>
	public virtual void ReadMail(long idMail)
	{
		if (loggedUser == null)
		{
			if (OnMailRead!= null)
				OnMailRead(false, "No user logged in");
			return;
		}
		
		WWWForm form = CreateForm();
		form.AddField("action", "read");
		form.AddField("Id", idMail.ToString());
		
		CallWebservice(GetUrl("mail.php"), form, delegate(string text, string error)
		               {
			bool success = false;
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					if (data.ContainsKey("success"))
					{
						bool.TryParse(data["success"].ToString(), out success);
					}
					
					if (!success && data.ContainsKey("message"))
					{
						error = data["message"].ToString();
					}
				}
			}
			
			if (OnMailRead!= null)
				OnMailRead(success, error);
		});
	}

	/// <summary>
	/// Deletes one mail by id; a logged-in user is required, and otherwise it reports failure at
	/// once.
	/// </summary>
	public virtual void RemoveMail(long idMail)
	{
		if (loggedUser == null)
		{
			if (OnMailRemoved!= null)
				OnMailRemoved(false, "No user logged in");
			return;
		}
		
		WWWForm form = CreateForm();
		form.AddField("action", "delete");
		form.AddField("Id", idMail.ToString());
		
		CallWebservice(GetUrl("mail.php"), form, delegate(string text, string error)
		               {
			bool success = false;
			
			if (string.IsNullOrEmpty(error))
			{
				Hashtable data = text.hashtableFromJson();
				if (data != null)
				{
					if (data.ContainsKey("success"))
					{
						bool.TryParse(data["success"].ToString(), out success);
					}
					
					if (!success && data.ContainsKey("message"))
					{
						error = data["message"].ToString();
					}
				}
			}
			
			if (OnMailRemoved!= null)
				OnMailRemoved(success, error);
		});
	}
	#endregion
}
