// Stand-in for the Facebook SDK (global FB and FBResult; its delegates in namespace Facebook).
// Init answers at once. Login answers like the log-in dialog: with the identity the host names
// (FB.HostIdentity) it logs in with the access token "fb-token-<identity>", with none it ends
// not logged in (cancelled). The session is kept in PlayerPrefs, so a next run starts logged in.
// A test's FB.HostError makes the dialog fail with that error.
using System;
using UnityEngine;

namespace Facebook
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate(FBResult result);
}

/// <summary>What a Facebook call answers: an error text, or null and the answer's text.</summary>
public class FBResult
{
	public FBResult(string text, string error)
	{
		Text = text;
		Error = error;
	}

	public string Text { get; private set; }
	public string Error { get; private set; }
}

public static class FB
{
	const string SessionKey = "FB.SessionIdentity";

	/// <summary>Who logs in when the log-in dialog shows (set by the host); null or empty: the
	/// dialog is cancelled.</summary>
	public static string HostIdentity;

	/// <summary>When set (by a test), the log-in dialog fails with this error instead.</summary>
	public static string HostError;

	public static bool IsLoggedIn
	{
		get { return !string.IsNullOrEmpty(PlayerPrefs.GetString(SessionKey, string.Empty)); }
	}

	public static string AccessToken
	{
		get { return IsLoggedIn ? "fb-token-" + PlayerPrefs.GetString(SessionKey, string.Empty) : string.Empty; }
	}

	public static void Init(Facebook.InitDelegate onInitComplete, Facebook.HideUnityDelegate onHideUnity = null, string authResponse = null)
	{
		if (onInitComplete != null) onInitComplete();
	}

	public static void Login(string scope, Facebook.FacebookDelegate callback = null)
	{
		FBResult result;
		if (!string.IsNullOrEmpty(HostError))
		{
			result = new FBResult(string.Empty, HostError);
		}
		else if (string.IsNullOrEmpty(HostIdentity))
		{
			result = new FBResult("{\"is_logged_in\":false,\"cancelled\":true}", null);
		}
		else
		{
			PlayerPrefs.SetString(SessionKey, HostIdentity);
			PlayerPrefs.Save();
			result = new FBResult("{\"is_logged_in\":true,\"access_token\":\"" + AccessToken + "\"}", null);
		}
		if (callback != null) callback(result);
	}

	public static void Logout()
	{
		PlayerPrefs.DeleteKey(SessionKey);
		PlayerPrefs.Save();
	}
}
