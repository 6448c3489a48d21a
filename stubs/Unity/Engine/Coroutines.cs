// Stand-in for the Unity engine's coroutines: Coroutine, the yield instructions WaitForSeconds and
// WaitForFixedUpdate, and the scheduler that resumes routines after Update (or after FixedUpdate).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	/// <summary>Waits the given seconds of game time.</summary>
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	/// <summary>Resumes after the next FixedUpdate.</summary>
	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	/// <summary>A running routine; yielding it waits until it ends.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal bool done;
		internal readonly List<Coroutine> waiters = new List<Coroutine>();
		// What the routine waits for: the frame it yielded in (yield null), a time, the next fixed
		// step, another coroutine, or an operation (WWW, AsyncOperation) until it is done.
		internal int yieldFrame;
		internal double resumeAt = -1;
		internal bool waitFixed;
		internal Coroutine waitFor;
		internal object waitOp;

		internal Coroutine()
		{
		}
	}

	internal static class Scheduler
	{
		static readonly List<Coroutine> running = new List<Coroutine>();

		/// <summary>Runs the routine up to its first yield at once. An inactive object can't start one.</summary>
		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
				throw new ArgumentNullException(nameof(routine));
			if (owner.destroyed || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
			running.Add(c);
			Advance(c);
			return c;
		}

		/// <summary>Runs the routine to its next yield and notes what it waits for.</summary>
		static void Advance(Coroutine c)
		{
			while (true)
			{
				c.resumeAt = -1;
				c.waitFixed = false;
				c.waitFor = null;
				c.waitOp = null;
				bool more;
				try
				{
					more = c.routine.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					more = false;
				}
				if (c.done)
					return;
				if (!more)
				{
					Finish(c);
					return;
				}
				object yielded = c.routine.Current;
				c.yieldFrame = Runtime.frameCount;
				Coroutine other = yielded as Coroutine;
				if (yielded is IEnumerator nested)
					other = Start(c.owner, nested, null);
				if (other != null)
				{
					if (other.done)
						continue;
					c.waitFor = other;
					other.waiters.Add(c);
				}
				else if (yielded is WaitForSeconds wait)
					c.resumeAt = Runtime.time + wait.seconds;
				else if (yielded is WaitForFixedUpdate)
					c.waitFixed = true;
				else if (yielded is WWW || yielded is AsyncOperation)
					c.waitOp = yielded;
				return;
			}
		}

		/// <summary>A routine that ends resumes the routines that waited for it, at once.</summary>
		static void Finish(Coroutine c)
		{
			c.done = true;
			foreach (Coroutine w in c.waiters.ToArray())
				if (!w.done && ReferenceEquals(w.waitFor, c))
					Advance(w);
		}

		internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> which)
		{
			foreach (Coroutine c in running)
				if (ReferenceEquals(c.owner, owner) && !c.done && which(c))
					c.done = true;
		}

		/// <summary>After Update: resumes routines whose frame, time or operation has come.</summary>
		internal static void ResumeFrame()
		{
			foreach (Coroutine c in running.ToArray())
			{
				if (c.done || c.waitFixed)
					continue;
				if (c.waitFor != null)
				{
					if (!c.waitFor.done)
						continue;
				}
				else if (c.resumeAt >= 0)
				{
					if (Runtime.time < c.resumeAt - 1e-6)
						continue;
				}
				else if (c.waitOp != null)
				{
					if (!IsDone(c.waitOp))
						continue;
				}
				else if (c.yieldFrame >= Runtime.frameCount)
				{
					continue;
				}
				Advance(c);
			}
			running.RemoveAll(c => c.done);
		}

		internal static void ResumeFixed()
		{
			foreach (Coroutine c in running.ToArray())
				if (!c.done && c.waitFixed)
					Advance(c);
		}

		static bool IsDone(object op)
		{
			if (op is WWW www)
				return www.isDone;
			return ((AsyncOperation)op).isDone;
		}

		internal static void Clear()
		{
			running.Clear();
		}
	}
}
