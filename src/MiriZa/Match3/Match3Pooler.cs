/*
 * Keeps pools of inactive copies of prefabs, keyed by the prefab's instance ID, and hands them out
 * and takes them back through one static instance set in Awake. RegisterRuntimePool builds one
 * ObjectCache per prefab. Spawn takes an object from that cache and records the object's instance
 * ID against its cache in _givenObjects. Return looks up that record to requeue the object, and
 * destroys objects it never handed out. A coroutine started in Awake tops up caches flagged for
 * smooth filling every quarter second. Every static member goes through _instance, so Awake must
 * have run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MiriZa.Match3
{
	public class Match3Pooler : MonoBehaviour {

		/// <summary>
		/// Stored on the pooler instance, so a newly created pooler starts with it false.
		/// </summary>
		public static bool IsPoolsInstantiated
		{
			get { return _instance._poolsInstantiated; }
			set { _instance._poolsInstantiated = value; }
		}

		public bool DebugInstantiateLog = true;
		public bool DebugDestroyNonPooledLog = true;
		public bool DebugVerboseLog;

		[Serializable]
		public class ObjectCache
		{
			[HideInInspector]
			public string name;
			public GameObject prefab;
			public int cacheSize = 10;
			public int initialCacheSize;
			/// <summary>
			/// Counter kept alongside the list; GetSize reads objects.Count instead.
			/// </summary>
			public int currentCacheSize;
			public Transform parent;
			public bool doNotOverrideTransformAfterReturn;
			public bool smoothFillCache;

			/// <summary>
			/// Ready objects: GetNextObjectInCache takes from the front, while SpawnOne and Return
			/// add at the back.
			/// </summary>
			private LinkedList<GameObject> objects = new LinkedList<GameObject>();

			/// <summary>
			/// Pre-creates initialCacheSize inactive objects; a value of zero or less creates none.
			/// </summary>
			public void Initialize()
			{
				for (int i = 0; i < initialCacheSize; i++)
				{
					SpawnOne();
				}
			}

			public int GetSize()
			{
				return objects.Count;
			}

			/// <summary>
			/// New copies go under the cache's parent, or under the pooler's own transform when no
			/// parent is set, and are deactivated before queuing.
			/// </summary>
			public void SpawnOne()
			{
				var obj = Instantiate(prefab);
				if (parent != null)
				{
					obj.transform.SetParent(parent);
				}
				else
				{
					obj.transform.SetParent(_instance.transform);
				}
				obj.SetActive(false); // inactive
				objects.AddLast(obj);
				currentCacheSize++;
			}

			public void Return(GameObject go) 
			{
				//set inactive
				go.SetActive (false);
				// With doNotOverrideTransformAfterReturn set, the object keeps whatever parent it
				// had while in use.
				if (!doNotOverrideTransformAfterReturn)
				{
					if (parent == null)
					{
						go.transform.SetParent(_instance.transform);
					}
					else if (parent != null && parent != go.transform.parent)
					{
						go.transform.SetParent(parent);
					}
				}
				objects.AddLast (go);
				currentCacheSize++;
			}

			public GameObject GetNextObjectInCache()
			{
				GameObject obj = null;
				// An empty cache grows by one object on demand, so the front of the list always
				// exists below.
				if (objects.Count == 0)
				{
					if (_instance.DebugInstantiateLog)
					{
						Debug.LogWarning("Pooler is empty, instantiating new object in runtime " + name);
					}
					SpawnOne();
				}
				//Get first object
				obj = objects.First.Value;
				objects.RemoveFirst();
				currentCacheSize--;
				return obj;
			}
		}

		/// <summary>
		/// Inspector-visible list of every registered cache, walked by CheckCachesFill.
		/// </summary>
		public List<ObjectCache> RuntimeCaches = new List<ObjectCache>(); 
		/// <summary>
		/// Maps a prefab's instance ID to its cache.
		/// </summary>
		private Dictionary<int, ObjectCache> _runtimePool = new Dictionary<int, ObjectCache>();


		/// <summary>
		/// Outside play mode the list is cleared, so it only ever holds caches registered at
		/// runtime.
		/// </summary>
		private void OnValidate()
		{
			if (RuntimeCaches.Count > 0 && !Application.isPlaying)
			{
				RuntimeCaches.Clear();
			}
		}

		private static Match3Pooler _instance;
		private bool _poolsInstantiated = false;

		void Awake () 
		{
			_instance = this;
			StartCoroutine(CachesFill());
	    }

		#region object cache logic
		/// <summary>
		/// Maps each handed-out object's instance ID to the cache it came from.
		/// </summary>
		private Dictionary<int, ObjectCache> _givenObjects = new Dictionary<int, ObjectCache>();

		public static void RegisterRuntimePool(GameObject go, int initialSize, int size, bool smoothFill = false)
		{
			// A prefab registers once; later calls, even with other sizes, are ignored.
			if (_instance._runtimePool.ContainsKey(go.GetInstanceID()))
			{
				if (_instance.DebugVerboseLog)
				{
					Debug.LogWarning("Already registered pool for go: " + go.name);
				}
				return;
			}
			var objCache = new ObjectCache
			{
				name = go.name,
				prefab = go,
				initialCacheSize = initialSize,
				cacheSize = size,
				smoothFillCache = smoothFill
			};
			objCache.Initialize();
			_instance.RuntimeCaches.Add(objCache);
			_instance._runtimePool.Add(go.GetInstanceID(), objCache);
		}

		/// <summary>
		/// An unknown prefab ID returns null rather than creating a pool; this overload leaves the
		/// transform as it was when queued.
		/// </summary>
		public static GameObject Spawn(int prefabInstanceID)
		{
			if (!_instance._runtimePool.ContainsKey(prefabInstanceID))
			{
				return null;
			}

			var objCache = _instance._runtimePool[prefabInstanceID];
			var go = objCache.GetNextObjectInCache();
			go.SetActive(true);
			// Dictionary.Add throws if this object is already recorded as handed out.
			_instance._givenObjects.Add(go.GetInstanceID(), objCache);

			if (_instance.DebugVerboseLog)
			{
				Debug.LogWarning("Spawn " + go.GetInstanceID());
			}
			
			return go;
		}

		public static GameObject Spawn(int prefabInstanceID, Transform root)
		{
			if (!_instance._runtimePool.ContainsKey(prefabInstanceID))
			{
				return null;
			}

			var objCache = _instance._runtimePool[prefabInstanceID];

			// Places the object at the root's world position.
			return SpawnWorld(objCache, root, root.position);
		}

		public static GameObject Spawn(int prefabInstanceID, Transform root, Vector3 worldSpawnPosition)
		{
			if (!_instance._runtimePool.ContainsKey(prefabInstanceID))
			{
				return null;
			}

			var objCache = _instance._runtimePool[prefabInstanceID];

			return SpawnWorld(objCache, root, worldSpawnPosition);
		}

		/// <summary>
		/// Reparents the object, moves it, resets its scale to one and its rotation to identity,
		/// and only then activates it.
		/// </summary>
		public static GameObject SpawnWorld(ObjectCache cache, Transform root, Vector3 worldCoords)
		{
			var go = cache.GetNextObjectInCache();
			go.transform.SetParent(root);
			go.transform.position = worldCoords;
			go.transform.localScale = Vector3.one;
			go.transform.rotation = Quaternion.identity;
			go.SetActive(true);
			_instance._givenObjects.Add(go.GetInstanceID(), cache);

			if (_instance.DebugVerboseLog)
			{
				Debug.LogWarning("Spawn " + go.GetInstanceID());
			}

			return go;
		}

		public static void Return(GameObject go)
		{
			if (_instance.DebugVerboseLog)
			{
				Debug.LogWarning("Return " + go.GetInstanceID());
			}

			// Objects not handed out by Spawn are destroyed instead of being pooled.
			if (!_instance._givenObjects.ContainsKey(go.GetInstanceID()))
			{
				if (_instance.DebugDestroyNonPooledLog)
				{
					Debug.LogError("Trying to return non-pooled object: " + go.name + " parent: " + (go.transform.parent != null ? go.transform.parent.name : "none"));	
				}
				Destroy(go);
				return;
			}

			var cache = _instance._givenObjects[go.GetInstanceID()];
			// Because the record is removed here, a second Return of the same object takes the
			// non-pooled branch above.
			_instance._givenObjects.Remove(go.GetInstanceID());
			if (cache == null)
			{
				return; // object can fail if recompile or other
			}
			cache.Return(go);
		}
		#endregion

		#region cache non-blocking filling

		/// <summary>
		/// Loops for the pooler's lifetime; an exception in one pass is logged and the loop carries
		/// on.
		/// </summary>
		IEnumerator CachesFill()
		{
			while (true)
			{
				try
				{
					CheckCachesFill();
				}
				catch (Exception e)
				{
					Debug.LogError("Exception while filling caches");
					Debug.LogException(e);
				}
				yield return new WaitForSeconds(0.25f);
			}
		}

		/// <summary>
		/// Adds at most one object per cache per pass; for example, a cache holding 60 of 64
		/// reaches 64 after four passes, about one second.
		/// </summary>
		void CheckCachesFill()
		{
			for (int i = 0; i < _instance.RuntimeCaches.Count; i++)
			{
				var objCache = _instance.RuntimeCaches[i];
				if (objCache.smoothFillCache && objCache.GetSize() < objCache.cacheSize)
				{
					objCache.SpawnOne();
				}
			}
		}
		#endregion
	}
}
