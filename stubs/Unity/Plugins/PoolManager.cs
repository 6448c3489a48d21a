// Stand-in for the pooling plug-in (namespace PathologicalGames): named spawn pools of prefab
// instances. Spawn reuses a despawned (inactive) instance of the prefab or instantiates a new one;
// Despawn deactivates an instance and keeps it for the next Spawn.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
	public static class PoolManager
	{
		/// <summary>The pools of the scene by name; each SpawnPool adds itself when it wakes.</summary>
		public static readonly Dictionary<string, SpawnPool> Pools = new Dictionary<string, SpawnPool>();
	}

	/// <summary>A pool placed in the scene: its name and the prefabs it can spawn (by their names).
	/// Instances live under the pool's transform until a caller moves them.</summary>
	public class SpawnPool : MonoBehaviour
	{
		public string poolName = string.Empty;
		public List<Transform> prefabs = new List<Transform>();

		readonly List<Transform> spawned = new List<Transform>();
		readonly Dictionary<string, List<Transform>> despawned = new Dictionary<string, List<Transform>>();
		readonly Dictionary<Transform, string> prefabOf = new Dictionary<Transform, string>();
		int instanceCount;

		void Awake()
		{
			Register();
		}

		void OnEnable()
		{
			Register();
		}

		void OnDestroy()
		{
			SpawnPool registered;
			if (PoolManager.Pools.TryGetValue(poolName, out registered) && registered == this)
			{
				PoolManager.Pools.Remove(poolName);
			}
		}

		void Register()
		{
			if (!string.IsNullOrEmpty(poolName))
			{
				PoolManager.Pools[poolName] = this;
			}
		}

		public Transform Spawn(string prefabName)
		{
			Transform instance = null;
			List<Transform> free;
			if (despawned.TryGetValue(prefabName, out free))
			{
				while (free.Count > 0 && instance == null)
				{
					instance = free[free.Count - 1];
					free.RemoveAt(free.Count - 1);
				}
			}
			if (instance == null)
			{
				Transform prefab = prefabs.Find(p => p != null && p.gameObject.name == prefabName);
				if (prefab == null)
				{
					Debug.LogError("SpawnPool " + poolName + ": no prefab named " + prefabName);
					return null;
				}
				GameObject go = (GameObject)Object.Instantiate(prefab.gameObject);
				instanceCount++;
				go.name = prefabName + instanceCount.ToString("000");
				instance = go.transform;
				instance.parent = transform;
				prefabOf[instance] = prefabName;
			}
			spawned.Add(instance);
			instance.gameObject.SetActive(true);
			return instance;
		}

		public void Despawn(Transform instance)
		{
			if (instance == null || !spawned.Remove(instance))
			{
				return;
			}
			instance.gameObject.SetActive(false);
			instance.parent = transform;
			string prefabName = prefabOf[instance];
			List<Transform> free;
			if (!despawned.TryGetValue(prefabName, out free))
			{
				free = new List<Transform>();
				despawned[prefabName] = free;
			}
			free.Add(instance);
		}

		public void DespawnAll()
		{
			foreach (Transform instance in spawned.ToArray())
			{
				Despawn(instance);
			}
		}
	}
}
