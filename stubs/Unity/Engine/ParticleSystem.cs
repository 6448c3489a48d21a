// Stand-in for the Unity engine's ParticleSystem: its start settings and its playing state and
// clock (Play, Pause, Simulate). Particles themselves are not drawn (art is blank).
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		bool playing;
		bool paused;
		double baseTime;
		double playedSince;

		public float startLifetime { get; set; } = 5f;
		public float startSize { get; set; } = 1f;

		public bool isPlaying { get { return playing; } }
		public bool isPaused { get { return paused; } }

		/// <summary>Seconds of the system's clock: it runs with game time while playing.</summary>
		public float time { get { return (float)(playing ? baseTime + (Runtime.time - playedSince) : baseTime); } }

		/// <summary>withChildren: the particle systems on descendant objects too.</summary>
		public void Play(bool withChildren = true)
		{
			foreach (ParticleSystem ps in Targets(withChildren))
			{
				if (ps.playing)
					continue;
				ps.playing = true;
				ps.paused = false;
				ps.playedSince = Runtime.time;
			}
		}

		public void Pause(bool withChildren = true)
		{
			foreach (ParticleSystem ps in Targets(withChildren))
			{
				ps.baseTime = ps.time;
				ps.playing = false;
				ps.paused = true;
			}
		}

		/// <summary>Moves the clock on by t seconds (from zero when restart) and leaves the system paused, as Unity.</summary>
		public void Simulate(float t, bool withChildren = true, bool restart = true)
		{
			foreach (ParticleSystem ps in Targets(withChildren))
			{
				ps.baseTime = (restart ? 0 : ps.time) + t;
				ps.playing = false;
				ps.paused = true;
			}
		}

		ParticleSystem[] Targets(bool withChildren)
		{
			return withChildren ? gameObject.GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
		}
	}
}
