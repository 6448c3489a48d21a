// Stand-in for the tweening plug-in (namespace DG.Tweening): the Transform tweens the game calls.
// Tweens run over frames on a hidden runner object; a move or rotate ends at its target, a shake
// or punch ends back where it started.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public enum Ease
	{
		Linear,
		InCubic
	}

	public class Tweener
	{
		readonly Transform target;
		readonly float duration;
		readonly Action<Transform> capture;
		readonly Action<Transform, float> apply;
		float elapsed;
		bool started;
		Ease ease = Ease.Linear;

		internal Tweener(Transform target, float duration, Action<Transform> capture, Action<Transform, float> apply)
		{
			this.target = target;
			this.duration = duration;
			this.capture = capture;
			this.apply = apply;
			TweenRunner.Add(this);
		}

		public Tweener SetEase(Ease newEase)
		{
			ease = newEase;
			return this;
		}

		/// <summary>Advances the tween; false once it has ended (or its target is gone).</summary>
		internal bool Step(float deltaTime)
		{
			if (target == null) return false;
			if (!started)
			{
				// The start values are taken on the tween's first frame, as it starts.
				capture(target);
				started = true;
			}
			elapsed += deltaTime;
			float t = duration <= 0f ? 1f : Mathf.Clamp01(elapsed / duration);
			apply(target, ease == Ease.InCubic ? t * t * t : t);
			return t < 1f;
		}
	}

	/// <summary>The hidden object whose frames run every tween.</summary>
	internal class TweenRunner : MonoBehaviour
	{
		static TweenRunner instance;
		static readonly List<Tweener> running = new List<Tweener>();

		internal static void Add(Tweener tween)
		{
			if (instance == null)
			{
				GameObject go = new GameObject("[Tweens]");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<TweenRunner>();
			}
			running.Add(tween);
		}

		void Update()
		{
			foreach (Tweener tween in running.ToArray())
			{
				if (!tween.Step(Time.deltaTime)) running.Remove(tween);
			}
		}
	}

	public static class ShortcutExtensions
	{
		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
		{
			Vector3 start = Vector3.zero;
			return new Tweener(target, duration,
				t => start = t.localPosition,
				(t, p) => t.localPosition = Vector3.Lerp(start, endValue, p));
		}

		public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
		{
			Vector3 start = Vector3.zero;
			return new Tweener(target, duration,
				t => start = t.localEulerAngles,
				(t, p) => t.localEulerAngles = new Vector3(
					start.x + Mathf.DeltaAngle(start.x, endValue.x) * p,
					start.y + Mathf.DeltaAngle(start.y, endValue.y) * p,
					start.z + Mathf.DeltaAngle(start.z, endValue.z) * p));
		}

		/// <summary>Swings along punch and back, vibrato times, the swings dying out; backward
		/// swings are scaled by elasticity.</summary>
		public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
		{
			Vector3 start = Vector3.zero;
			return new Tweener(target, duration,
				t => start = t.localPosition,
				(t, p) =>
				{
					float swing = Mathf.Sin(p * Mathf.PI * 2f * Mathf.Max(1, vibrato));
					if (swing < 0f) swing *= Mathf.Clamp01(elasticity);
					t.localPosition = p >= 1f ? start : start + punch * (swing * (1f - p));
				});
		}

		public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f)
		{
			Vector3 start = Vector3.zero;
			Vector3[] offsets = ShakeOffsets(strength, vibrato);
			return new Tweener(target, duration,
				t => start = t.localPosition,
				(t, p) => t.localPosition = start + ShakeAt(offsets, p));
		}

		public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90f, int vibrato = 10, float randomness = 90f)
		{
			Vector3 start = Vector3.zero;
			Vector3[] offsets = ShakeOffsets(strength, vibrato);
			return new Tweener(target, duration,
				t => start = t.localEulerAngles,
				(t, p) => t.localEulerAngles = start + ShakeAt(offsets, p));
		}

		static int shakeSeed = 1;

		/// <summary>vibrato offsets of shrinking size in steady (seeded) random directions, then
		/// rest at zero.</summary>
		static Vector3[] ShakeOffsets(float strength, int vibrato)
		{
			System.Random random = new System.Random(shakeSeed++);
			int count = Mathf.Max(1, vibrato);
			Vector3[] offsets = new Vector3[count + 2];
			for (int i = 1; i <= count; i++)
			{
				Vector3 dir = new Vector3((float)random.NextDouble() * 2f - 1f, (float)random.NextDouble() * 2f - 1f, (float)random.NextDouble() * 2f - 1f);
				float size = strength * (1f - (i - 1f) / count);
				offsets[i] = dir.normalized * size;
			}
			return offsets;
		}

		static Vector3 ShakeAt(Vector3[] offsets, float p)
		{
			float pos = Mathf.Clamp01(p) * (offsets.Length - 1);
			int i = Mathf.Min((int)pos, offsets.Length - 2);
			return Vector3.Lerp(offsets[i], offsets[i + 1], pos - i);
		}
	}
}
