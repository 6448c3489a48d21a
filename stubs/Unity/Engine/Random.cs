// Stand-in for the Unity engine's Random: a seeded generator, so the same seed gives the same
// sequence (GameLogic replays a level from its saved seed).
namespace UnityEngine
{
	public static class Random
	{
		const uint DefaultState = 0x9E3779B9u;
		static uint state = DefaultState;

		/// <summary>Setting it restarts the sequence; reading it gives the current state, which can be set back.</summary>
		public static int seed
		{
			get { return (int)state; }
			set { state = value == 0 ? DefaultState : (uint)value; }
		}

		/// <summary>Xorshift steps the state; the output is the state's bits mixed (murmur3 finaliser).</summary>
		static uint Next()
		{
			state ^= state << 13;
			state ^= state >> 17;
			state ^= state << 5;
			uint h = state;
			h ^= h >> 16;
			h *= 0x85EBCA6Bu;
			h ^= h >> 13;
			h *= 0xC2B2AE35u;
			h ^= h >> 16;
			return h;
		}

		/// <summary>0 to 1, both included.</summary>
		public static float value { get { return (Next() >> 8) / 16777215f; } }

		/// <summary>min to max, both included.</summary>
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		/// <summary>min included, max excluded (min when they are equal).</summary>
		public static int Range(int min, int max)
		{
			if (min == max)
				return min;
			if (max > min)
				return (int)(min + (long)(Next() % (ulong)((long)max - min)));
			return (int)(min - (long)(Next() % (ulong)((long)min - max)));
		}

		internal static void Reset()
		{
			state = DefaultState;
		}
	}
}
