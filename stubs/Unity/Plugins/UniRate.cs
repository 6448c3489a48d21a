// Stand-in for the rating-prompt plug-in (global UniRate): a scene component that counts the
// game's uses (one per Start) and the days since the first use, both kept in PlayerPrefs. When
// PromptIfShouldDo finds its rule met and every ShouldUniRatePromptForRating handler agrees, it
// raises OnPromptedForRating; the game shows the question and answers by message (rate, decline,
// remind later). Rating opens the store page (Application.OpenURL).
using System;
using System.Globalization;
using UnityEngine;

public class UniRate : MonoBehaviour
{
	public delegate bool ShouldUniRatePromptForRatingDelegate();
	public delegate void OnPromptedForRatingDelegate();

	const string FirstUseKey = "UniRate.FirstUse";
	const string UsesKey = "UniRate.Uses";
	const string DeclinedKey = "UniRate.Declined";
	const string RatedKey = "UniRate.Rated";
	const string RemindKey = "UniRate.Remind";

	static UniRate instance;

	public string applicationName = "SolbeLix";
	public string ratingsUrl = "market://details?id=com.example.solbelix";
	public int usesUntilPrompt = 5;
	public float daysUntilPrompt = 0f;
	public float remindPeriod = 1f;

	public event ShouldUniRatePromptForRatingDelegate ShouldUniRatePromptForRating;
	public event OnPromptedForRatingDelegate OnPromptedForRating;

	public static UniRate Instance
	{
		get { return instance; }
	}

	public int usesCount
	{
		get { return PlayerPrefs.GetInt(UsesKey, 0); }
	}

	/// <summary>Days since the first use.</summary>
	public float usedDays
	{
		get { return (float)(DateTime.Now - ReadDate(FirstUseKey, DateTime.Now)).TotalDays; }
	}

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		if (!PlayerPrefs.HasKey(FirstUseKey)) WriteDate(FirstUseKey, DateTime.Now);
		PlayerPrefs.SetInt(UsesKey, usesCount + 1);
		PlayerPrefs.Save();
	}

	/// <summary>The rule: enough uses and days, not rated or declined, no reminder still waiting.</summary>
	public bool ShouldPromptForRating
	{
		get
		{
			if (PlayerPrefs.GetInt(RatedKey, 0) == 1 || PlayerPrefs.GetInt(DeclinedKey, 0) == 1) return false;
			if (usesCount < usesUntilPrompt || usedDays < daysUntilPrompt) return false;
			if (PlayerPrefs.HasKey(RemindKey) && (DateTime.Now - ReadDate(RemindKey, DateTime.Now)).TotalDays < remindPeriod) return false;
			return true;
		}
	}

	public void PromptIfShouldDo()
	{
		if (!ShouldPromptForRating) return;
		if (ShouldUniRatePromptForRating != null)
		{
			foreach (ShouldUniRatePromptForRatingDelegate ask in ShouldUniRatePromptForRating.GetInvocationList())
			{
				if (!ask()) return;
			}
		}
		if (OnPromptedForRating != null) OnPromptedForRating();
	}

	public string GetLocalizedMessageTitle()
	{
		return Language.CurrentLanguage() == "ES"
			? "Valora " + applicationName
			: "Rate " + applicationName;
	}

	public string GetLocalizedMessage()
	{
		return Language.CurrentLanguage() == "ES"
			? "Si te gusta " + applicationName + ", ¿nos dedicas un momento para valorarlo? ¡Gracias por tu apoyo!"
			: "If you enjoy playing " + applicationName + ", would you take a moment to rate it? Thanks for your support!";
	}

	// The answers, sent as messages by the game's prompt.

	void UniRateUserWantToRate()
	{
		PlayerPrefs.SetInt(RatedKey, 1);
		PlayerPrefs.Save();
		Application.OpenURL(ratingsUrl);
	}

	void UniRateUserDeclinedPrompt()
	{
		PlayerPrefs.SetInt(DeclinedKey, 1);
		PlayerPrefs.Save();
	}

	void UniRateUserWantRemind()
	{
		WriteDate(RemindKey, DateTime.Now);
		PlayerPrefs.Save();
	}

	static DateTime ReadDate(string key, DateTime fallback)
	{
		long ticks;
		return long.TryParse(PlayerPrefs.GetString(key, string.Empty), NumberStyles.Integer, CultureInfo.InvariantCulture, out ticks)
			? new DateTime(ticks) : fallback;
	}

	static void WriteDate(string key, DateTime date)
	{
		PlayerPrefs.SetString(key, date.Ticks.ToString(CultureInfo.InvariantCulture));
	}
}
