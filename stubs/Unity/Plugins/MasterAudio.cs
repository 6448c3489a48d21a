// Stand-in for the audio manager plug-in (namespace DarkTonic.MasterAudio): no sound is made; it
// keeps the volumes and the playlist clip.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public static class MasterAudio
	{
		static float playlistMasterVolume = 1f;
		static float masterVolumeLevel = 1f;

		// A playlist fade runs from fadeFrom at fadeStart to fadeTo over fadeSeconds (game time).
		static float fadeFrom = 1f, fadeTo = 1f, fadeStart, fadeSeconds;

		public static string CurrentPlaylistClip { get; private set; }

		public static float PlaylistMasterVolume
		{
			get { return playlistMasterVolume; }
			set { playlistMasterVolume = Mathf.Clamp01(value); }
		}

		public static float MasterVolumeLevel
		{
			get { return masterVolumeLevel; }
			set { masterVolumeLevel = Mathf.Clamp01(value); }
		}

		/// <summary>The playlists' own volume, as far as a running fade has brought it.</summary>
		public static float PlaylistVolume
		{
			get
			{
				if (fadeSeconds <= 0f) return fadeTo;
				return Mathf.Lerp(fadeFrom, fadeTo, (Time.time - fadeStart) / fadeSeconds);
			}
		}

		public static bool PlaySoundAndForget(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
		{
			return !string.IsNullOrEmpty(sType);
		}

		public static bool TriggerPlaylistClip(string clipName)
		{
			if (string.IsNullOrEmpty(clipName)) return false;
			CurrentPlaylistClip = clipName;
			return true;
		}

		public static void FadeAllPlaylistsToVolume(float targetVolume, float fadeTime)
		{
			fadeFrom = PlaylistVolume;
			fadeTo = Mathf.Clamp01(targetVolume);
			fadeStart = Time.time;
			fadeSeconds = Mathf.Max(0f, fadeTime);
		}
	}
}
