using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using PathologicalGames;
using TMPro;
using UnityEngine;

namespace SolbeLix
{
	public partial class MenuLogic : MonoBehaviour
	{
		#region Options
		public void RequestOptions()
		{
			StartCoroutine("ChangeMenu", UIGroup.Options);
		}

		public void RequestLanguages()
		{
			StartCoroutine("ChangeMenu", UIGroup.Languages);
		}

		/// <summary>
		/// The account button of the options: a logged user gets the account screen (log out),
		/// anyone else the log-in screen, whose return button reads "Return" again after the
		/// "Not now" a failed auto log-in may have left on it.
		/// </summary>
		public void RequestAccountOptions()
		{
			if (CBManager.instance.loggedUser != null)
			{
				StartCoroutine("ChangeMenu", UIGroup.SolbeLixAccountOptLoggedIn);
			}
			else
			{
				txtSolbeLixLoginReturn.keyValue = "RETURN";
				txtSolbeLixLoginReturn.LocalizeTextMesh("RETURN");
				StartCoroutine("ChangeMenu", UIGroup.SolbeLixAccountOptLoggedOut);
			}
		}

		/// <summary>
		/// Sent by the music scrollbar when it moves. The level is heard at once and saved when the
		/// options are left (ReturnToMainMenu).
		/// </summary>
		public void MusicLevelChanged(tk2dUIScrollbar scrollbar)
		{
			MusicLevel = scrollbar.Value;
			MasterAudio.PlaylistMasterVolume = MusicLevel;
		}

		public void SFXLevelChanged(tk2dUIScrollbar scrollbar)
		{
			SFXLevel = scrollbar.Value;
			MasterAudio.MasterVolumeLevel = SFXLevel;
		}
		#endregion

		#region Languages
		/// <summary>
		/// Sent by a language of the languages screen; each is named by its language's code. The
		/// choice is kept by Language. The labels now shown are localized again; hidden ones are
		/// when they are enabled, and messages when they are shown.
		/// </summary>
		public void SelectLanguage(tk2dUIItem item)
		{
			string previous = Language.CurrentLanguage();
			string code = item.gameObject.name;
			if (menuTransition || code == previous)
				return;
			MasterAudio.PlaySoundAndForget("Click");
			TextMeshPro previousText = LanguagesScreen.Find("Content/" + previous + "/ButtonGraphic/Text" + previous).GetComponent<TextMeshPro>();
			TextMeshPro chosenText = item.transform.Find("ButtonGraphic/Text" + code).GetComponent<TextMeshPro>();
			// The chosen text takes the gradient Awake gives the current language and hands its
			// plain material to the one it replaces.
			previousText.fontSharedMaterial = chosenText.fontSharedMaterial;
			chosenText.fontSharedMaterial = fontGradients[3];
			Language.SwitchLanguage(code);
			Transform menus = MainMenuScreen.parent;
			foreach (TMProLocalizeM2H label in menus.GetComponentsInChildren<TMProLocalizeM2H>())
				label.ChangedLanguage();
			foreach (TMProLocalizeM2H_spaces label in menus.GetComponentsInChildren<TMProLocalizeM2H_spaces>())
				label.ChangedLanguage();
			foreach (TMProLocalizeM2H_withimage label in menus.GetComponentsInChildren<TMProLocalizeM2H_withimage>())
				label.ChangedLanguage();
		}
		#endregion

		#region Other Games
		// The games the other-games screen lists now, by key: what was downloaded, or the shipped file.
		Hashtable otherGamesShown;

		public void RequestOtherGames()
		{
			if (menuTransition)
				return;
			FillOtherGames();
			StartCoroutine("ChangeMenu", UIGroup.OtherSolbeLix);
		}

		public void RequestOtherGamesExit()
		{
			if (menuTransition)
				return;
			FillOtherGames();
			StartCoroutine("ChangeMenu", UIGroup.OtherSolbeLixExit);
		}

		/// <summary>
		/// One entry per game from the "Menus" pool, 1.75 apart along x as the scroll math of
		/// PressX/PressY expects. Until loadOtherGamesBundle has filled othergameshash, the list that
		/// ships with the game (txtOtherGamesjson, same format) is shown.
		/// </summary>
		private void FillOtherGames()
		{
			otherGamesShown = othergameshash;
			if (otherGamesShown == null)
			{
				otherGamesShown = (Hashtable)MiniJsonExtensions.hashtableFromJson(txtOtherGamesjson.text)["games"];
			}
			// A Hashtable keeps no order, so the games are listed by their keys.
			List<string> keys = new List<string>();
			foreach (object key in otherGamesShown.Keys)
			{
				keys.Add(key.ToString());
			}
			keys.Sort(string.CompareOrdinal);
			otherSolbeLixCount = keys.Count;
			PoolManager.Pools["Menus"].DespawnAll();
			for (int i = 0; i < keys.Count; i++)
			{
				Hashtable game = (Hashtable)otherGamesShown[keys[i]];
				Transform entry = PoolManager.Pools["Menus"].Spawn("OtherGame");
				entry.parent = OtherSolbeLixContent;
				// The entry is named by its game's key, which OtherGameClick reads back.
				entry.gameObject.name = keys[i];
				entry.localPosition = new Vector3(i * 1.75f, 0.1f, -0.1f);
				entry.Find("Name").GetComponent<TextMeshPro>().text = game["name"].ToString();
				// A pooled entry keeps its handlers, so the old one is taken off first.
				tk2dUIItem item = entry.GetComponent<tk2dUIItem>();
				item.OnClickUIItem -= OtherGameClick;
				item.OnClickUIItem += OtherGameClick;
			}
			tk2dUIScrollableArea area = OtherSolbeLix.GetComponent<tk2dUIScrollableArea>();
			area.ContentLength = otherSolbeLixCount * 1.75f;
			area.SetScrollPercentWithoutEvent(0f);
		}

		public void OtherGameClick(tk2dUIItem button)
		{
			Hashtable game = otherGamesShown[button.gameObject.name] as Hashtable;
			if (game != null)
			{
				MasterAudio.PlaySoundAndForget("Click");
				Application.OpenURL(game["url"].ToString());
			}
		}
		#endregion
	}
}
