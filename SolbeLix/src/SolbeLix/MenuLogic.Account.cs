/*
 * Handles the menu side of accounts: password login, account creation and FB-token sign-in. Each
 * one sends input to the CBManager singleton, subscribing a handler to the matching event just
 * before the call, and every handler shown unsubscribes itself once the reply arrives. The shared
 * flags menuTransition and loadingMenu block repeat clicks while a request is pending, and
 * PleaseWait keeps a waiting panel on screen while loadingMenu is true. Successful logins start
 * follow-up requests for highscore, inventory, unsent records and contact requests. Success
 * banners are queued so only one slides in at a time, and prize panels and camera shakes are
 * animated by coroutines.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using System;

using CodeStage.AntiCheat.ObscuredTypes;

namespace SolbeLix
{
public partial class MenuLogic : MonoBehaviour {



 /// <summary>
 /// Opens the overlay at x -1.74 and picks its text. The 1.2.1-specific text is used only when the
 /// app version is exactly "1.2.1" and the stored 1.2.0 flag is true; every other case gets the
 /// generic text.
 /// </summary>
 public void ShowNewInThisVersion()
    {
		
			newInThisVersionOverlay.color = new Color32(255,255,255,162);
			MenuNewInThisVersion.localPosition = new Vector3(-1.74f, MenuNewInThisVersion.localPosition.y, MenuNewInThisVersion .localPosition.z); // (-1.74,2,0)
			MenuNewInThisVersion.gameObject.SetActive(true);
			showingNewInThisVersion = true;
			
			if (Application.version.Equals("1.2.1") && ObscuredPrefs.GetBool("HadVersion_1.2.0", false))
			{
				newInThisVersionTXT.text = Language.Get("TXTNEWINTHISVERSION121");
			}
			else
			{
				newInThisVersionTXT.text = Language.Get("TXTNEWINTHISVERSION");
			}
			
		
	}

	/// <summary>
	/// Slides the banner up at 3.4 units per second until its local y reaches 2, then snaps it to
	/// exactly 2, because the last frame's step can overshoot. successShowing is cleared before
	/// dequeuing, so the next ShowSuccess passes the busy check in f_ShowSuccess; pending keys play
	/// in first-in, first-out order.
	/// </summary>
	public IEnumerator DismissSuccess() // Success Dismissal
	{
		while (MenuSuccess.localPosition.y < 2f) // (-5.68571,2,2-0
		{
			yield return null;
			MenuSuccess.Translate(new Vector3(0, 34f/10f*(Time.deltaTime), 0));
		} // 5.68571*3.4
		MenuSuccess.localPosition = new Vector3(MenuSuccess.localPosition.x, 2f, MenuSuccess.localPosition.z);
		successShowing = false;

		if (successPending.Count > 0)
		{
			string nextSuccess = successPending[0];
			successPending.RemoveAt(0);
			ShowSuccess(nextSuccess);
		}
	}

	/// <summary>
	/// Starts f_ShowSuccess by method name with a localization key; the coroutine itself decides
	/// whether to queue the key or show it now.
	/// </summary>
	public void ShowSuccess(string Msg)
	{
			
			StartCoroutine("f_ShowSuccess", Msg );
		
	}

	/// <summary>
	/// Zeroing the timer ends the wait loop in f_ShowSuccess on its next frame, so a tap dismisses
	/// the banner before its 4 seconds are up.
	/// </summary>
	public void SuccessTouched()
	{
		successShowingTime = 0;
	}

	public IEnumerator f_ShowSuccess(string Msg) // Success Displayal
	{
	
		// A banner is already on screen, so the key is appended to successPending and
		// DismissSuccess plays it later.
		if (successShowing)
		{
			successPending.Add(Msg);
			yield break;
		}
	
		// The target is one unit less than the camera's orthographic size; for example, size 5
		// gives a target y of 4.
		float destPosition = MenuCameraCam.orthographicSize-1f;

		successShowing = true;

		// A banner appears only while paused and not behind the black screen. If the menu is not
		// paused, this waits for the pause and then waits out BlackScreen; if it is already
		// paused, the BlackScreen wait is skipped.
		if (!paused)   // IF not paused then wait for pause or return
		{
			while (!paused)
			{
				yield return null;
			}
			while (BlackScreen)
			{
				yield return null;
			}
			
		}
		
		// A previous banner still partly lowered (y of at least 0.1) is finished sliding up to 2
		// before the new text is loaded.
		if (MenuSuccess.localPosition.y >= 0.1f)
		{
			while (MenuSuccess.localPosition.y < 2f)
			{
				yield return null;
				MenuSuccess.Translate(new Vector3(0, 34f/10f*(Time.deltaTime), 0));
			}
			MenuSuccess.localPosition = new Vector3(MenuSuccess.localPosition.x, 2f, MenuSuccess.localPosition.z);
		}
		

		MenuSuccessTXT.text = Language.Get(Msg); // Load Success text


		// The banner jumps to y 0.8 and then moves down while it is above destPosition. If 0.8 is
		// already at or below the target, the loop is skipped and the snap below places it
		// directly.
		MenuSuccess.localPosition = new Vector3(MenuSuccess.localPosition.x, 0.8f, MenuSuccess.localPosition.z); // (-5.68571,0.8,2-0)


		while (MenuSuccess.localPosition.y > destPosition) // showing
		{
			yield return null;
			MenuSuccess.Translate(new Vector3(0, -34f/10f*(Time.deltaTime), 0));

		} // 5.68571*3.4
		MenuSuccess.localPosition = new Vector3(MenuSuccess.localPosition.x, destPosition, MenuSuccess.localPosition.z);

		// waits for time

		successShowingTime = 4f;
		// Counts down 4 seconds using frame time; SuccessTouched can cut this short by setting the
		// timer to zero.
		while (successShowingTime > 0f)
		{
			yield return null;
			successShowingTime -= Time.deltaTime;
		}

		// Dismissal runs as its own coroutine, which also starts the next queued message.
		StartCoroutine( DismissSuccess() ); // Closes the success

	}



	/// <summary>
	/// Clears the three input fields. The options variant of the create screen is used when coming
	/// from the logged-out account options menu; any other menu leads to the first-time create
	/// screen.
	/// </summary>
	public void SolbeLixNewAccount()
	{
		SolbeLixUsernameNewAcc.Text = string.Empty;
		SolbeLixPasswordNewAcc.Text = string.Empty;
		SolbeLixEmailNewAcc.Text = string.Empty;
		
	    

		if (currentMenu == UIGroup.SolbeLixAccountOptLoggedOut)
		{
			StartCoroutine("ChangeMenu",UIGroup.CreateSolbeLixAccOptions);
		}
		else
	    {
			StartCoroutine("ChangeMenu",UIGroup.CreateSolbeLixAccFirst);
		}
	}



	public void SolbeLixLogin()
	{
		// The stored login values are cleared before the transition check, so even a blocked click
		// leaves them empty.
		loginUsername = string.Empty;
		loginPassword = string.Empty;
	    if (menuTransition)   // checks if menu is transitioning
	    {
		    return;
	    }

    	MasterAudio.PlaySoundAndForget("Click");

		loginUsername = SolbeLixUsernameLogin.Text;
		loginPassword = SolbeLixPasswordLogin.Text;

		// With both fields filled, both flags are set and the waiting panel is requested with a
		// 1.5 s delay. OnUserLogin is subscribed before Login is called, so the handler is already
		// in place when the reply fires.
		if (loginUsername != string.Empty && loginPassword != string.Empty)
		{
			
				
				menuTransition = true;
			loadingMenu = true;
			PleaseWait(1.5f);
			CBManager.instance.OnLogin += OnUserLogin;
			CBManager.instance.Login(loginUsername,loginPassword);


			
		}
		else    // ERRORES
		{
			// Only one error is shown per click, and a blank username is reported before a blank
			// password.
			if (loginUsername == string.Empty)
			{
				StartCoroutine("ShowError","TXTLOGINBLANK");
			}
			else if (loginPassword == string.Empty)
			{
				StartCoroutine("ShowError","TXTPASSWORDBLANK");
			}
		}
	}
	public void ForgotPassword()
	{
		// Opens the password-recovery page in the external browser.
		Application.OpenURL("https://portal.example/forgot/");
	}
	public void SolbeLixConfirmNewAccount()
	{
		String newmail = string.Empty;
		if (menuTransition)   // checks if menu is transitioning
		{
			return;
		}

		MasterAudio.PlaySoundAndForget("Click");


		loginUsername = SolbeLixUsernameNewAcc.Text;
		loginPassword = SolbeLixPasswordNewAcc.Text;
		newmail = SolbeLixEmailNewAcc.Text;
		if (loginUsername != string.Empty && !System.Text.RegularExpressions.Regex.IsMatch(loginUsername, @"^[\u0020-\u007e]*$"))
		{
			StartCoroutine("ShowError","TXTLOGINNOTASCII");
		}
		else if (loginUsername != string.Empty && System.Text.RegularExpressions.Regex.IsMatch(loginUsername, @"^[0-9]*$")) // Check if its ONLY numbers
		{
			StartCoroutine("ShowError","TXTUSERCANTBENUMBER");
		}
		else if (newmail != string.Empty && !System.Text.RegularExpressions.Regex.IsMatch(newmail,".+\\@.+\\..+")) // Check if it looks like an e-mail
		{
			StartCoroutine("ShowError","TXTEMAILWRONG");
		}
		else if (loginUsername != string.Empty && loginPassword != string.Empty) // Creates the account
		{
			menuTransition = true;
			loadingMenu = true;
			PleaseWait(1.5f);
			CBManager.instance.OnCreateUser += OnCreateUser;
			// OnCreateUser receives the reply; it logs in with the same loginUsername and
			// loginPassword if creation succeeds.
			CBManager.instance.CreateUser(loginUsername,loginPassword,newmail,null);
		}
		else    // ERRORS
		{
			if (loginUsername == string.Empty)
			{
				StartCoroutine("ShowError","TXTLOGINBLANK");
			}
			else if (loginPassword == string.Empty)
			{
				StartCoroutine("ShowError","TXTPASSWORDBLANK");
			}
		}
	}



	public void SolbeLixFBSetNickname()
	{
		// Unlike the password login, this also refuses while loadingMenu is set.
		if (menuTransition || loadingMenu)   // checks if menu is transitioning
		{
			return;
		}

		MasterAudio.PlaySoundAndForget("Click");

		string username = SolbeLixFBNickname.Text;
		
		// Blank is checked first. That matters because the all-digits pattern also matches an
		// empty string, so an empty name would otherwise get the number error.
		if (username == string.Empty)
		{
			StartCoroutine("ShowError","TXTLOGINBLANK");
		}
		else if (!System.Text.RegularExpressions.Regex.IsMatch(username, @"^[\u0020-\u007e]*$"))
		{
			StartCoroutine("ShowError","TXTLOGINNOTASCII");
		}
		else if (System.Text.RegularExpressions.Regex.IsMatch(username, @"^[0-9]*$")) // Check if its ONLY numbers
		{
			StartCoroutine("ShowError","TXTUSERCANTBENUMBER");
		}
		else
		{
			menuTransition = true;
			loadingMenu = true;
			PleaseWait(1.5f);
			CBManager.instance.OnCreateUserFB += OnCreateUserFB;
	    		// Creates the account tied to FB.AccessToken with the chosen nickname.
	    		// OnCreateUserFB follows up with a token login on success.
	    		CBManager.instance.CreateUserFB(FB.AccessToken,username,null);
		}
	}
	
	public void SolbeLixConnectWithFB()
	{
		if (menuTransition || loadingMenu)   // checks if menu is transitioning
		{
			return;
		}

		// showRegisterNickname lets a later "NicknameRequired" reply switch to the nickname
		// screen. menuTransition is not set on this path; only loadingMenu is.
		showRegisterNickname = true;
		loadingMenu = true;
		PleaseWait(1.5f);

		MasterAudio.PlaySoundAndForget("Click");

		
		// With an existing FB session, the token goes straight to the server login; otherwise
		// FB.Login runs first with the listed permissions, and FBLoginCallback continues.
		if (FB.IsLoggedIn)
		{
			CBManager.instance.OnLoginFB += OnLoginFB;
			CBManager.instance.LoginFB(FB.AccessToken);
		}
		else
		{
			FB.Login("public_profile,email,user_friends", FBLoginCallback);
		}
	}

	private void FBLoginCallback(FBResult result)
	{
		// An error clears loadingMenu and shows a generic error. A result without an error that
		// still leaves FB.IsLoggedIn false only clears loadingMenu and shows no message.
		if (result.Error != null)
		{
			loadingMenu = false;
			StartCoroutine("ShowError","TXTERRORINACTION");
		}
		else if (!FB.IsLoggedIn)
		{
			loadingMenu = false;
		}
		else
		{
			// Credentials saved by the password login are removed before switching to token login;
			// the username key is deleted only when a stored password exists.
			if (ObscuredPrefs.HasKey("EPPass"))
			{
				ObscuredPrefs.DeleteKey("EPUsername");
				ObscuredPrefs.DeleteKey("EPPass");
			}
			
			CBManager.instance.OnLoginFB += OnLoginFB;
			CBManager.instance.LoginFB(FB.AccessToken);
		}
	}



	private void OnLoginFB(CBUser user, string error)
	{
		// Both flags are cleared and the handler unsubscribed before anything else, so every
		// outcome below leaves the menu unlocked.
		loadingMenu = false;
		menuTransition = false;

		CBManager.instance.OnLoginFB -= OnLoginFB;
		if(user != null)
		{
			// Only the username is stored on this path; no password is saved, unlike the password
			// login.
			ObscuredPrefs.SetBool("GameFirstStart", false);

			EPGUsername.text = user.username;
			ObscuredPrefs.SetString("EPUsername", user.username);
			ShowSuccess("TXTLOGGEDINOK"); // Success!
			CBManager.instance.OnLeaderboardHighscoreForAccount += OnLoadHighscoreForAccount;
			CBManager.instance.LeaderboardHighscoreForAccount(Rankings,CBLeaderboardInterval.Total,CBManager.instance.loggedUser);

			CBManager.instance.LeaderboardDailyPrize(Rankings,CBManager.instance.loggedUser);
			CBManager.instance.OnInventoryLoaded += OnInventoryLoaded;
			CBManager.instance.LoadInventory(CBManager.instance.loggedUser,thisgameimgid);


			SendNewRecords();
			CBManager.instance.OnContactsLoaded += OnCheckFriendsInit;
			CBManager.instance.LoadContacts(CBManager.instance.loggedUser,CBManager.eContactType.Request);

			StartCoroutine(ReturnToMainMenu());
			SolbeLixFriendsFromFBBtn.SetActive(true);
		}
		else
		{
			// Connection failures are recognised by the exact resolver message or by any error
			// containing UnknownHostException; both map to the connection error text.
			if (error == "Could not resolve host: server.example; No data record of requested type" || error.Contains("UnknownHostException")) // Error: Server Problem
			{
				loadingMenu = false;
				StartCoroutine("ShowError","TXTERRORINCONNECTION");
			}
			else if (error == "NicknameRequired")
			{
				loadingMenu = false;
				ObscuredPrefs.SetBool("GameFirstStart", false);
				SolbeLixFBNickname.Text = string.Empty;
				if (showRegisterNickname) // IN MENU
				{
					StartCoroutine("ChangeMenu",UIGroup.ChooseNickname);
				}
			}
			else
			{
				StartCoroutine("ShowError","TXTERRORINACTION");
			}
		}
	}

	private void OnCreateUserFB(CBUser user, string error)
	{
		CBManager.instance.OnCreateUserFB -= OnCreateUserFB;
		// After creation succeeds, a token login is chained and OnLoginFB does the follow-up; both
		// flags stay set until OnLoginFB clears them.
		if(user != null)
		{
			CBManager.instance.OnLoginFB += OnLoginFB;
			CBManager.instance.LoginFB(FB.AccessToken);
		}
		else
		{
			// Each server message maps to its own localized key, and every failure branch clears
			// both flags so the form can be sent again.
			if (error == "This username cannot be only numbers") // Error: Username Cant Be Only Numbers
			{
				StartCoroutine("ShowError","TXTUSERCANTBENUMBER");
				menuTransition = false;
				loadingMenu = false;
			}
			else if (error == "This username has already been taken") // Error: Username In Use
			{
				StartCoroutine("ShowError","TXTUSERNAMETAKEN");
				menuTransition = false;
				loadingMenu = false;
			}
			else if (error == "Could not resolve host: server.example; No data record of requested type" || error.Contains("UnknownHostException")) // Error: Server Problem
			{
				StartCoroutine("ShowError","TXTERRORINCONNECTION");
				menuTransition = false;
				loadingMenu = false;
			}
			else
			{
				StartCoroutine("ShowError","TXTERRORINACTION");
				menuTransition = false;
				loadingMenu = false;
			}
		}
	}

	public void AddFriend()
	{
		string friend = string.Empty;
		if (menuTransition || loadingMenu)   // checks if menu is transitioning
		{
			return;
		}

		MasterAudio.PlaySoundAndForget("Click");

		friend = InputAddFriend.Text;
		// An empty field is reported as user-not-found rather than as a blank-input error.
		if (friend != string.Empty) // User not Empty
		{
			menuTransition = true;
			loadingMenu = true;
			PleaseWait(1.5f);
			CBManager.instance.OnContactAdded += OnAddFriend;
			// Saves the typed name as a Friend contact; OnAddFriend unlocks the menu when the
			// reply arrives.
			CBManager.instance.SaveContact(friend,CBManager.eContactType.Friend);
		}
		else    // Errors
		{
			StartCoroutine("ShowError","TXTUSERNOTFOUND");
		}
	}

	private void OnAddFriend(bool success, string error)
	{
		// The flags are cleared before branching, so every reply unlocks the menu. The input is
		// emptied only on success, so a rejected name stays in the field.
		menuTransition = false;
		loadingMenu = false;
		if (success)
		{
			ShowSuccess("TXTADDEDANEWFRIEND"); // Success!
			InputAddFriend.Text = string.Empty;
		}
		else
		{
			if (error == "You cannot add yourself as contact") // Error: Cant Add Yourself
			{
				StartCoroutine("ShowError","TXTCANTADDYOURSELF");
			}
			else if (error == "This user does not exist") // Error: User not found
			{
				StartCoroutine("ShowError","TXTUSERNOTFOUND");
			}
			else if (error == "Could not resolve host: server.example; No data record of requested type" || error.Contains("UnknownHostException")) // Error: Server Problem
			{
				StartCoroutine("ShowError","TXTERRORINCONNECTION");
			}
			else
			{
				StartCoroutine("ShowError","TXTERRORINACTION");
			}
		}
		CBManager.instance.OnContactAdded -= OnAddFriend;
	}

	private void OnUserLogin(CBUser user, string error)
	{
		// Only menuTransition is cleared on entry; loadingMenu is cleared here only in the failure
		// branches.
		menuTransition = false;
		if(user != null)
		{
			// The typed credentials are written to prefs before loginUsername and loginPassword
			// are cleared further down; reversing that order would store empty strings.
			ObscuredPrefs.SetString("EPUsername", loginUsername);
			ObscuredPrefs.SetString("EPPass", loginPassword);
			ObscuredPrefs.SetBool("GameFirstStart", false);
			prefssave = true;
			
			EPGUsername.text = user.username;
			CBManager.instance.OnLeaderboardHighscoreForAccount += OnLoadHighscoreForAccount;
			CBManager.instance.LeaderboardHighscoreForAccount(Rankings,CBLeaderboardInterval.Total,CBManager.instance.loggedUser);

			ShowSuccess("TXTLOGGEDINOK"); // Success!
			StartCoroutine(ReturnToMainMenu());

			SolbeLixUsernameLogin.Text = string.Empty;
			SolbeLixPasswordLogin.Text = string.Empty;
			loginUsername = string.Empty;
			loginPassword = string.Empty;

			// The same follow-up set as the token login: daily prize, inventory, unsent records
			// and pending contact requests.
			CBManager.instance.LeaderboardDailyPrize(Rankings,CBManager.instance.loggedUser);

			CBManager.instance.OnInventoryLoaded += OnInventoryLoaded;
			CBManager.instance.LoadInventory(CBManager.instance.loggedUser,thisgameimgid);

			SendNewRecords();

			CBManager.instance.OnContactsLoaded += OnCheckFriendsInit;
			CBManager.instance.LoadContacts(CBManager.instance.loggedUser,CBManager.eContactType.Request);

		}
		else
		{
			
			if (error == "Could not resolve host: server.example; No data record of requested type" || error.Contains("UnknownHostException")) // Error: Server Problem
			{
				loadingMenu = false;
				StartCoroutine("ShowError","TXTERRORINCONNECTION");
			}
			else
			{
				loadingMenu = false;
				// Any failure that is not a connection problem is shown as a wrong username or
				// password.
				StartCoroutine("ShowError","TXTUSERPASSWRONG");
			}
		}
		CBManager.instance.OnLogin -= OnUserLogin;
	}

	private void OnAutoLogin(CBUser user, string error)
	{
		// On success, no credentials are saved and no menu change is made; only the username label
		// and the follow-up requests run.
		autologging = false;
		if(user != null)
		{
			EPGUsername.text = user.username;
			ShowSuccess("TXTLOGGEDINOK"); // Success!
			CBManager.instance.OnLeaderboardHighscoreForAccount += OnLoadHighscoreForAccount;
			CBManager.instance.LeaderboardHighscoreForAccount(Rankings,CBLeaderboardInterval.Total,CBManager.instance.loggedUser);

			CBManager.instance.LeaderboardDailyPrize(Rankings,CBManager.instance.loggedUser);


			CBManager.instance.OnInventoryLoaded += OnInventoryLoaded;
			CBManager.instance.LoadInventory(CBManager.instance.loggedUser,thisgameimgid);


			SendNewRecords();
			CBManager.instance.OnContactsLoaded += OnCheckFriendsInit;
			CBManager.instance.LoadContacts(CBManager.instance.loggedUser,CBManager.eContactType.Request);

		}
		else
		{
			// A connection failure keeps the stored credentials; any other failure deletes both
			// keys.
			if (error == "Could not resolve host: server.example; No data record of requested type" || error.Contains("UnknownHostException")) // Error: Server Problem
			{
				loadingMenu = false;
				StartCoroutine("ShowError","TXTERRORINCONNECTION");
			}
			else
			{
				loadingMenu = false;
				// When paused on the logged-out account options menu, the return button is
				// relabelled TXTNOTNOW and the menu moves to the social account screen.
				if (paused && currentMenu == UIGroup.SolbeLixAccountOptLoggedOut)
				{
					txtSolbeLixLoginReturn.keyValue = "TXTNOTNOW";
					txtSolbeLixLoginReturn.LocalizeTextMesh("TXTNOTNOW");
					StartCoroutine("ChangeMenu",UIGroup.SolbeLixAccountSocial);
				}
				ObscuredPrefs.DeleteKey("EPUsername");
				ObscuredPrefs.DeleteKey("EPPass");
			}
        }
		CBManager.instance.OnLogin -= OnAutoLogin;

	}

	
	private void OnCreateUser(CBUser user, string error)
	{
		// Both flags stay set across this chained login and are cleared in OnUserLoginAfterCreate.
		if (user != null)
		{
			CBManager.instance.OnLogin += OnUserLoginAfterCreate;
			CBManager.instance.Login(loginUsername,loginPassword);
	    
		}
		else
		{
			// Each known server message maps to its own key, and every failure branch unlocks the
			// menu.
			if (error == "Email already registered") // Error: Email Registered
			{
				StartCoroutine("ShowError","TXTEMAILALREADYREG");
				menuTransition = false;
				loadingMenu = false;
			}
			else if (error == "This username cannot be only numbers") // Error: Username Cant Be Only Numbers
			{
				StartCoroutine("ShowError","TXTUSERCANTBENUMBER");
				menuTransition = false;
				loadingMenu = false;
			}
			else if (error == "This username has already been taken") // Error: Username In Use
			{
				StartCoroutine("ShowError","TXTUSERNAMETAKEN");
				menuTransition = false;
				loadingMenu = false;
			}
			else if (error == "Could not resolve host: server.example; No data record of requested type" || error.Contains("UnknownHostException")) // Error: Server Problem
			{
				StartCoroutine("ShowError","TXTERRORINCONNECTION");
				menuTransition = false;
				loadingMenu = false;
			}
			else
			{
				StartCoroutine("ShowError","TXTERRORINACTION");
				menuTransition = false;
				loadingMenu = false;
			}
		}
		CBManager.instance.OnCreateUser -= OnCreateUser;
	}

	private void OnUserLoginAfterCreate(CBUser user, string error)
	{
		// Both flags are cleared for success and failure alike.
		menuTransition = false;
		loadingMenu = false;
		if(user != null)
		{
			// As in OnUserLogin, the credentials are saved before the login values are cleared
			// below.
			ObscuredPrefs.SetString("EPUsername", loginUsername);
			ObscuredPrefs.SetString("EPPass", loginPassword);
			ObscuredPrefs.SetBool("GameFirstStart", false);
			prefssave = true;
			
			EPGUsername.text = user.username;
			SolbeLixUsernameNewAcc.Text = string.Empty;
			SolbeLixPasswordNewAcc.Text = string.Empty;
			SolbeLixEmailNewAcc.Text = string.Empty;
			ShowSuccess("TXTACCOUNTCREATEOK"); // It worked! Success!
			CBManager.instance.OnLeaderboardHighscoreForAccount += OnLoadHighscoreForAccount;
			CBManager.instance.LeaderboardHighscoreForAccount(Rankings,CBLeaderboardInterval.Total,CBManager.instance.loggedUser);

			// currentMenu is switched to AccountCreatedOK just before ReturnToMainMenu starts, but
			// only when creation began from the first-time screen.
			if (currentMenu == UIGroup.CreateSolbeLixAccFirst)
			{
				currentMenu = UIGroup.AccountCreatedOK;
			}
			StartCoroutine(ReturnToMainMenu());
			
			loginUsername = string.Empty;
			loginPassword = string.Empty;

			// Unlike the other logins, this path does not request the daily prize, inventory or
			// contacts.
			SendNewRecords();
		}
		else
		{
			// Whether the error is a connection problem or not, the error is shown and the menu
			// returns to the main menu.
			if (error == "Could not resolve host: server.example; No data record of requested type" || error.Contains("UnknownHostException")) // Error: Server Problem
			{
				StartCoroutine("ShowError","TXTERRORINCONNECTION");
				StartCoroutine(ReturnToMainMenu());
			}
			else
			{
				StartCoroutine("ShowError","TXTERRORINACTION");
				StartCoroutine(ReturnToMainMenu());
			}
		}
		CBManager.instance.OnLogin -= OnUserLoginAfterCreate;
	}


	// GETS HIGHSCORE ACCOUNT DATA
    private void OnLoadHighscoreForAccount(CBLeaderboardScore score, int position, string error)
	{
	    // A positive leaderboard position raises a notification. accountRecord is only ever
	    // raised: the score string is parsed, non-numeric text is ignored, and a lower value
	    // leaves the record as it is. For example, a record of 1200 and a server score of "950"
	    // leave 1200.
	    if (score != null)
	    {
	        if (position > 0) // New HighScore, so Notification
	        {
	            UpdateNotification(position, score.score);
	        }
	    }

        var newrecord = 0;
        if (score != null && Int32.TryParse(score.score, out newrecord))
        {
            if (accountRecord < newrecord)
            {
                accountRecord = newrecord;
            }
        }
        CBManager.instance.OnLeaderboardHighscoreForAccount -= OnLoadHighscoreForAccount;
	}
	
	private void OnCheckScorePos(bool success, int position, string score, string error)
	{
		// The success flag is not checked; any positive position produces a notification.
		if (position > 0) // New HighScore, so Notification
		{
			UpdateNotification(position, score);
		}
		CBManager.instance.OnLeaderboardCheckScorePos -= OnCheckScorePos;
	}

	private void SendNewRecords()
	{
		// Sends only when a user is logged in and the stored unsent best is above zero; the score
		// and the level go as strings.
		if (CBManager.instance.loggedUser != null)
		{
			if (ObscuredPrefs.GetInt("bestRecordNotSent11", 0) > 0)
			{
                CBManager.instance.OnLeaderboardScore += OnScoreSent;
				CBManager.instance.LeaderboardScore(Rankings,ObscuredPrefs.GetInt("bestRecordNotSent11", 0).ToString(), ObscuredPrefs.GetInt("bestRecordLevelNotSent11", 0).ToString());
			}
			
		}
	}


	private void OnScoreSent(bool success, int position, string score, string error)
	{
		// On success the record may be raised and the unsent key is deleted, so the next
		// SendNewRecords has nothing to send. On failure the key stays, so a later call tries
		// again.
		if (success)
		{
			if (ObscuredPrefs.GetInt("bestRecordNotSent11", 0) > accountRecord)
			{
				accountRecord = ObscuredPrefs.GetInt("bestRecordNotSent11", 0);
			}

			ObscuredPrefs.DeleteKey("bestRecordNotSent11");
			prefssave = true;
			if (position > 0)
			{
				UpdateNotification(position, score);
			}
		}
		else 
		{
			// Only connection failures are shown; other send errors stay silent.
			if (error == "Could not resolve host: server.example; No data record of requested type" || error.Contains("UnknownHostException")) // Error: Server Problem
			{
				StartCoroutine("ShowError","TXTERRORINCONNECTION");
			}
		}
		CBManager.instance.OnLeaderboardScore -= OnScoreSent;
	}
	
	public void OnDailyPrize(int DailyPrize, string error)
	{
		int PrizeEarned = 0;
		// Zero or negative values award nothing, and the error argument is not read. The reward
		// follows a four-step cycle on DailyPrize % 4: 1 gives 5, 2 gives 15, 3 gives 40 and 0
		// gives 100. For example, 6 gives 15 and 8 gives 100.
		if (DailyPrize >= 1)
		{
			switch (DailyPrize % 4)
			{
			case 1:
				PrizeEarned = 5; 
				break;
			case 2:
				PrizeEarned = 15; 
				break;
			case 3:
				PrizeEarned = 40; 
				break;
			case 0:
				PrizeEarned = 100; 
				break;
			}
			ChainPoints += PrizeEarned;
			UpdateChainPointsTXT();
			// Points are saved at once, so the award stays stored even if the prize panel never
			// appears.
			ObscuredPrefs.SetInt("ChainPoints", ChainPoints);
			ObscuredPrefs.Save();

			// The panel is skipped while an error is shown, but the points are still awarded; "N0"
			// formats the number with group separators and no decimals.
			if (!showingError) // No error, so show prize
			{
				StartCoroutine(ShowPrize(PrizeEarned.ToString("N0")));
			}
		}
	}


	public IEnumerator DismissPrize() // Prize Dismissal
	{
		// An x at or below -1.8 means the panel is off screen, so there is nothing to dismiss.
		if (MenuPrize.localPosition.x <= -1.8f) { // Doesnt continue from here if the prize is not shown
			yield break;
		}

		showingPrize = false;

		MasterAudio.PlaySoundAndForget("Click");

		// Slides the panel left at 10 units per second until x reaches -5.74, then snaps it there
		// to remove any overshoot.
		while (MenuPrize.localPosition.x > -5.74f) // (-5.68571,2,2-0
		{
			yield return null;
			MenuPrize.Translate(new Vector3(-10*(Time.deltaTime), 0, 0));
		} // this must be horizontal so its changing the x, Xms start -5.75

		MenuPrize.localPosition = new Vector3(-5.74f, MenuPrize.localPosition.y, MenuPrize.localPosition.z);


	}

	public IEnumerator ShowPrize(string Points) // Prize Displayal
	{
		// An older prize still at x of at least -1.7 is slid off before the new text is loaded.
		if (MenuPrize.localPosition.x >= -1.7f) // Ends the old prize to start the new
		{
			while (MenuPrize.localPosition.x > -5.74f) // (-5.68571,2,2-0
			{
				yield return null;
				MenuPrize.Translate(new Vector3(-10*(Time.deltaTime), 0, 0));
			} // this must be horizontal so its changing the x, Xms start -5.75
			MenuPrize.localPosition = new Vector3(-5.74f, MenuPrize.localPosition.y, MenuPrize.localPosition.z);
		}
		MenuPrizeTXT.text = Points; // Load prize text

		// Proceeds to show
		MenuPrize.localPosition = new Vector3(-4.14f, MenuPrize.localPosition.y, MenuPrize.localPosition.z); // (-5.74004,0.8,2-0)

		// The panel starts at -4.14 and moves right to -1.74, a distance of 2.4 that takes about
		// 0.24 s at 10 units per second. showingPrize is set only once it arrives.
		while (MenuPrize.localPosition.x < -1.74f) // showing
		{
			yield return null;
			MenuPrize.Translate(new Vector3(10*(Time.deltaTime), 0, 0));
			
		} // 5.68571*2 -->-4.14
		MenuPrize.localPosition = new Vector3(-1.74f, MenuPrize.localPosition.y, MenuPrize.localPosition.z);
		showingPrize = true;

	}

	private void OnPromptedForRating()
	{
	    
		// The rating screen opens only when paused and not in a menu transition; otherwise this
		// prompt is dropped.
		if (paused && !menuTransition)
		{
			rateTitle.text = UniRate.Instance.GetLocalizedMessageTitle();
			rateDesc.text = UniRate.Instance.GetLocalizedMessage();
			StartCoroutine("ChangeMenu",UIGroup.RateApp);
		}
	}
	
	private void RateYes()
	{
		// Each choice is sent to UniRate by message name, and then the menu returns to the main
		// menu.
		UniRate.Instance.SendMessage("UniRateUserWantToRate");
		StartCoroutine(ReturnToMainMenu());
	}
	
	private void RateNo()
	{
		UniRate.Instance.SendMessage("UniRateUserDeclinedPrompt");
		StartCoroutine(ReturnToMainMenu());
	}
	
	private void RateRemindLater()
	{
		UniRate.Instance.SendMessage("UniRateUserWantRemind");
		StartCoroutine(ReturnToMainMenu());
	}

	public void ImpulseShake() // PowerUp Shake
	{
		StartCoroutine(DoImpulseShake());
	}

	private IEnumerator DoImpulseShake()
	{
		// shaking counts overlapping shakes. Only the last one to finish resets the camera
		// position and rotation over 0.2 s, so an earlier shake ending does not cut off a later
		// one.
		shaking++;
		// Punches the camera 4 units along z over 0.3 s, which is the same duration as the wait
		// below.
		GameCameraShake.DOPunchPosition(new Vector3(0f, 0f, 4f), 0.3f, 1, 1f).SetEase(Ease.InCubic);
		yield return new WaitForSeconds(0.3f);
		shaking--;

		if (shaking == 0)
		{
			GameCameraShake.DOLocalMove(Vector3.zero, 0.2f);
			GameCameraShake.DOLocalRotate(Vector3.zero, 0.2f);
		}
	}

	public void HitShake() // Hit Shake
	{
		StartCoroutine(DoHitShake());
	}
	
	private IEnumerator DoHitShake()
	{
		// Same counter scheme as the impulse shake, with position and rotation shakes lasting 0.5
		// s.
		shaking++;
		GameCameraShake.DOShakePosition(0.5f, 0.6f, 10, 10f).SetEase(Ease.InCubic);
		GameCameraShake.DOShakeRotation(0.5f, 0.4f, 10, 10f).SetEase(Ease.InCubic);
		yield return new WaitForSeconds(0.5f);
		shaking--;
		
		if (shaking == 0)
		{
			GameCameraShake.DOLocalMove(Vector3.zero, 0.2f);
			GameCameraShake.DOLocalRotate(Vector3.zero, 0.2f);
		}
	}

	public void PleaseWait (float delay = 0.5f)
	{
		// Stopping by name first cancels any pending delay, so a new request restarts the
		// countdown rather than running a second one alongside it.
		StopCoroutine("PleaseWaitCoroutine");
		StartCoroutine("PleaseWaitCoroutine",delay);
	}

	// Please Wait Load
	private IEnumerator PleaseWaitCoroutine(float delay = 0.5f)
	{
		// Checked every frame: if loading ends or a panel is already active, the coroutine exits.
		// For example, with a 1.5 s delay and a reply after 0.4 s, no panel is shown.
		while (delay > 0f)
		{
			yield return null;
			if (!loadingMenu || menuPleaseWaitActive)
			{
				yield break;
			}
			delay -= Time.deltaTime;
		}
		if (!loadingMenu || menuPleaseWaitActive)
		{
			yield break;
		}
		menuPleaseWaitActive= true;
		MenuPleaseWait.gameObject.SetActive(true); 
		MenuPleaseWait.localPosition = new Vector3(-4.14f, MenuPleaseWait.localPosition.y, MenuPleaseWait.localPosition.z); 



		// Slides in from -4.14 toward -1.74. If loading ends partway, the slide stops where it is
		// and the panel goes straight into its slide back out.
		while (loadingMenu && MenuPleaseWait.localPosition.x < -1.74f)  // moves towards the middle
		{
			yield return null;
			MenuPleaseWait.Translate(new Vector3(10*(Time.deltaTime), 0, 0));
		} 
		if (loadingMenu)
		{
			MenuPleaseWait.localPosition = new Vector3(-1.74f, MenuPleaseWait.localPosition.y, MenuPleaseWait.localPosition.z);
		}

		// Waits in fixed-update steps for as long as loadingMenu stays true.
		while (loadingMenu) // Stays here is still loading
		{
			yield return new WaitForFixedUpdate();
		}

		// Slides out to -5.74, then hides the panel and clears menuPleaseWaitActive so a later
		// PleaseWait can show it again.
		while (MenuPleaseWait.localPosition.x > -5.74f)  // moves back into the place
		{
			yield return null;
			MenuPleaseWait.Translate(new Vector3(-10*(Time.deltaTime), 0, 0));
		} 
		MenuPleaseWait.localPosition = new Vector3(-5.74f, MenuPleaseWait.localPosition.y, MenuPleaseWait.localPosition.z);
		
		
		MenuPleaseWait.gameObject.SetActive(false); 
		menuPleaseWaitActive= false;
	}
}
}
