// Stand-in for the object pool extensions (CreatePool, Spawn, Recycle on components): inactive
// instances of a prefab kept for reuse; Spawn makes more when none is free.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class ObjectPool
{
	class Pool { public Component prefab; public readonly List<Component> free = new List<Component>(); }
	static readonly Dictionary<Component, Pool> pools = new Dictionary<Component, Pool>();
	static readonly Dictionary<Component, Pool> spawned = new Dictionary<Component, Pool>();

	/// <summary>Makes the pool with its instances, or, when lazy, leaves them to be made as Spawn needs them.</summary>
	public static void CreatePool<T>(this T prefab, int initialPoolSize, bool lazy = false) where T : Component
	{
		Pool pool = PoolOf(prefab);
		pool.free.RemoveAll(c => !c);
		if (lazy) return;
		while (pool.free.Count < initialPoolSize)
		{
			T obj = Object.Instantiate(prefab);
			obj.gameObject.SetActive(false);
			pool.free.Add(obj);
		}
	}

	static Pool PoolOf(Component prefab)
	{
		if (!pools.TryGetValue(prefab, out Pool pool)) pools[prefab] = pool = new Pool { prefab = prefab };
		return pool;
	}

	public static T Spawn<T>(this T prefab) where T : Component => Spawn(prefab, prefab.transform.position, prefab.transform.rotation);

	public static T Spawn<T>(this T prefab, Vector3 position, Quaternion rotation) where T : Component
	{
		Pool pool = PoolOf(prefab);
		pool.free.RemoveAll(c => !c);
		T obj;
		if (pool.free.Count > 0)
		{
			obj = (T)pool.free[pool.free.Count - 1];
			pool.free.RemoveAt(pool.free.Count - 1);
		}
		else
		{
			obj = Object.Instantiate(prefab);
			obj.gameObject.SetActive(false);
		}
		spawned[obj] = pool;
		obj.transform.position = position;
		obj.transform.rotation = rotation;
		obj.gameObject.SetActive(true);
		return obj;
	}

	/// <summary>Deactivates a spawned instance and gives it back to its pool; one from no pool is destroyed.</summary>
	public static void Recycle<T>(this T obj) where T : Component
	{
		foreach (Component dead in spawned.Keys.Where(c => !c).ToList()) spawned.Remove(dead);
		if (!spawned.TryGetValue(obj, out Pool pool)) { Object.Destroy(obj.gameObject); return; }
		spawned.Remove(obj);
		obj.transform.SetParent(null);
		obj.gameObject.SetActive(false);
		pool.free.Add(obj);
	}
}
