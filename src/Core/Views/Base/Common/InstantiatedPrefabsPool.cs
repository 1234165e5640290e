/*
 * Pools inactive instances under string keys for reuse. GetFreeObject first returns a used item to
 * the pool: it disables the item's bindings, deactivates it and parents it under PrefabsHolder or
 * this transform. It then hands back the last stored item for the requested key, or null when
 * there is none, so the caller must instantiate.
 */
using System.Collections.Generic;

using Assets.Core.Views.Base.Common.Bindings.Core;

using UnityEngine;

using Object = UnityEngine.Object;

namespace Assets.Core.Views.Base.Common
{
	public class InstantiatedPrefabsPool : MonoBehaviour
	{
		public GameObject PrefabsHolder;
		public class CachedItem
		{
			public string Key;
			public GameObject Object;

			/// <summary>
			/// Filled on the first enable or disable and then reused, so bindings added to the
			/// object later are not seen.
			/// </summary>
			public BaseBinding[] Bindings;
			public CachedItem()
			{
			}

			public void EnableBindings()
			{
				if (Object == null)
				{
					return;
				}

				if (Bindings == null)
				{
					Bindings = Object.GetComponents<BaseBinding>();
				}

				for (int i = 0; i < Bindings.Length; i++)
				{
					Bindings[i].enabled = true;
					// Re-enabled bindings are told to refresh from their context.
					Bindings[i].UpdateContext();
				}
			}

			public void DisableBindings()
			{
				if (!Object)
				{
					return;
				}

				if (Bindings == null)
				{
					Bindings = Object.GetComponents<BaseBinding>();
				}

				for (int i = 0; i < Bindings.Length; i++)
				{
					Bindings[i].enabled = false;
					Bindings[i].ResetContext();
				}
			}
		}

		private readonly Dictionary<string, List<CachedItem>> _prefabs = new Dictionary<string, List<CachedItem>>();

		protected void Start()
		{
			if (!PrefabsHolder)
			{
				Debug.LogWarning("InstantiatedPrefabsPool. PrefabsHolder not found, current transform will use instead.");
			}
		}

		public CachedItem GetFreeObject(string key, CachedItem used)
		{
			// An item without a key is not returned to the pool.
			if (used != null && !string.IsNullOrEmpty(used.Key))
			{
				string k = used.Key;
				List<CachedItem> usedList;
				if (!_prefabs.TryGetValue(k, out usedList))
				{
					usedList = new List<CachedItem>();
					_prefabs[k] = usedList;
				}

				GameObject o = used.Object;
				// Items whose object is null or destroyed are dropped instead of stored.
				if (o != null)
				{
					used.DisableBindings();
					o.SetActive(false);
					o.transform.parent = PrefabsHolder != null ? PrefabsHolder.transform : transform;
					usedList.Add(used);
				}
			}

			List<CachedItem> list;
			if (!_prefabs.TryGetValue(key, out list) || list == null || list.Count == 0)
			{
				return null;
			}

			// Items come out last in, first out; an item still inactive and parented under the
			// holder, with bindings off, needs EnableBindings to turn them back on.
			int idx = list.Count - 1;
			CachedItem result = list[idx];
			list.RemoveAt(idx);
			return result;
		}
	}
}
