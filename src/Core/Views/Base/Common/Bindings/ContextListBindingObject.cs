/*
 * Keeps a pool of view objects in step with a ContextList. SetContextList subscribes to the list's
 * Added, Removed and Updated events. Their handlers take views from the cache or instantiate the
 * template under the container, move surplus views into the cache, or rebind views to new
 * contexts, and each handler ends by raising Updated. Live views sit in _views in the order they
 * were bound, and inactive ones wait in _cache for reuse. SetUIParameters must supply the
 * container and template before any item needs a new view.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Core.Dependencies.Utility;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Collections;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.Base.Common.Managing;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Bindings
{
	public class ContextListBindingObject : IItemPostInitProvider
	{
		public event OnInitGameObjectDelegate ItemPostInit;
		public event Action Updated;

		/// <summary>
		/// Subscriptions go straight to the current list's Updated event. When no list is set they
		/// are dropped, and they stay on the old list when SetContextList switches to another one.
		/// </summary>
		public event ContextList.ChangedDelegate ListUpdated
		{
			add
			{
				if (_list != null)
				{
					_list.Updated += value;
				}
			}
			remove
			{
				if (_list != null)
				{
					_list.Updated -= value;
				}
			}
		}

		public int Count { get { return _views.Count; } }

		private GameObject _container;
		private GameObject _template;
		private ContextList _list;

		private bool _setItemsNames = true;
		private bool _setOrderByNames = true;

		private readonly List<VariableDataContext> _views = new List<VariableDataContext>();
		private readonly List<VariableDataContext> _cache = new List<VariableDataContext>();

		public IEnumerable<GameObject> GetExistingObjects()
		{
			foreach (VariableDataContext view in _views)
			{
				yield return view.gameObject;
			}
		}

		private void Clear()
		{
			_list = null;
			if (_views != null)
			{
				_views.Clear();
			}

			if (_cache != null)
			{
				_cache.Clear();
			}
		}

		public void SetUIParameters(GameObject container, GameObject template, bool setItemsNames, bool setOrderByNames)
		{
			_container = container;
			_template = template;
			_setItemsNames = setItemsNames;
			_setOrderByNames = setOrderByNames;
		}

		/// <summary>
		/// Null leaves no list bound, and any IContextCollection other than ContextList throws. No
		/// views are created here; they come from later Added events or from OnChange.
		/// </summary>
		public void SetContextList(IContextCollection collection)
		{
			Clear();

			if (collection == null)
			{
				return;
			}

			if (!(collection is ContextList))
			{
				throw new InvalidOperationException(string.Format("Wrong collection type = {0}, expected = {1}", collection.GetType(), typeof(ContextList)));
			}

			_list = collection as ContextList;

			_list.Added += ListOnAdded;
			_list.Removed += ListOnRemoved;
			_list.Updated += ListOnUpdated;
		}

		/// <summary>
		/// _list stays set, so OnChange can rebuild views from it later. Views whose component has
		/// been destroyed are dropped rather than cached.
		/// </summary>
		public void ClearContaxtList()
		{
			if (_list == null)
			{
				return;
			}

			_list.Added -= ListOnAdded;
			_list.Removed -= ListOnRemoved;
			_list.Updated -= ListOnUpdated;

			foreach (VariableDataContext view in _views.Where(view => view))
			{
				// clear context
				view.SetContext(null);

				GameObject go = view.gameObject;
				if (!go)
				{
					continue;
				}

				go.SetActive(false);

				_cache.Add(view);
			}

			_views.Clear();
		}

		/// <summary>
		/// Replays the whole list as one Added event, which appends a view per item on top of any
		/// views already present.
		/// </summary>
		public void OnChange()
		{
			if (_list != null)
			{
				ListOnAdded(new SmartIEnumerable<IContext>(_list));
			}
		}

		// private methods
		private void ListOnAdded(SmartIEnumerable<IContext> added)
		{
			foreach (IContext cx in added)
			{
				FectchEnabledView(cx);
			}

			RaiseUpdated();
		}

		private void ListOnRemoved(SmartIEnumerable<IContext> removed)
		{
			// Ignores which items were removed and trims views from the end until there are no
			// more views than items. Views that remain keep their contexts until an Updated event rebinds them.
			while (_views.Count > _list.Count)
			{
				RemoveLastView();
			}

			RaiseUpdated();
		}

		private void ListOnUpdated(SmartIEnumerable<IContext> updated)
		{
			UpdateItems(updated);
			RaiseUpdated();
		}

		/// <summary>
		/// Cached views are taken from the end of _cache and reactivated after binding. When the
		/// cache is empty, a missing template throws, but a missing container only logs. In that
		/// case the item gets no view, so _views can be shorter than the list.
		/// </summary>
		private void FectchEnabledView(IContext cx)
		{
			if (_cache.Count > 0)
			{
				int index = _cache.Count - 1;

				VariableDataContext item = _cache[index];
				_cache.RemoveAt(index);

				InitInstance(item, cx);

				item.gameObject.SetActive(true);
			}
			else
			{
				if (!_template)
				{
					throw new InvalidOperationException("Cannot instantiate instance of prefab. Template is null");
				}

				if (_container == null)
				{
					Debug.Log("ContextListBindingObject: container is null");
					return;
				}

				// Only freshly instantiated objects reach ProcessCreatedItem, so ItemPostInit
				// never fires for reused views.
				_container.AddChildWithInit(_template, go =>
				{
					ItemDataContext item = go.GetOrAddComponent<ItemDataContext>();
					InitInstance(item, cx);

					ProcessCreatedItem(go);
				}, true);
			}
		}

		private void RemoveLastView()
		{
			int index = _views.Count - 1;
			if (index < 0)
			{
				return;
			}

			VariableDataContext view = _views[index];
			_views.RemoveAt(_views.Count - 1);

			view.gameObject.SetActive(false);

			_cache.Add(view);
		}

		private void UpdateItems(SmartIEnumerable<IContext> updated)
		{
			List<VariableDataContext> toUpdate = new List<VariableDataContext>();

			// find indicies of views that need to be updated
			List<IContext> items = updated.ToList();
			// Example: the list is [A,B,C], the views are bound to [A,X,C] and updated is [B]. The
			// only mismatch is at index 1 and the counts agree, so that view gets B. With two
			// updated items nothing would change.
			for (int i = 0; i < _list.Count && i < _views.Count; i++)
			{
				if (_views[i].Context != _list[i])
				{
					toUpdate.Add(_views[i]);
				}
			}

			// update only if counts match
			if (toUpdate.Count != items.Count)
			{
				return;
			}

			for (int i = 0; i < toUpdate.Count; i++)
			{
				toUpdate[i].SetContext(items[i]);
			}
		}

		private void InitInstance(VariableDataContext item, IContext cx)
		{
			if (!item)
			{
				return;
			}

			item.SetContext(cx);

			_views.Add(item);

			if (_setItemsNames)
			{
				// The name is the view's position in _views. For example, the fourth view is named
				// "3" and, when ordering by names, is moved to sibling index 3. The sibling order
				// is never set unless names are set.
				int index = _views.Count - 1;

				item.gameObject.name = index.ToString(CultureInfo.InvariantCulture);
				if (_setOrderByNames)
				{
					item.transform.SetSiblingIndex(index);
				}
			}
		}

		protected void ProcessCreatedItem(GameObject obj)
		{
			if (ItemPostInit != null)
			{
				ItemPostInit(obj);
			}
		}

		protected void RaiseUpdated()
		{
			if (Updated != null)
			{
				Updated();
			}
		}

		/// <summary>
		/// ElementAtOrDefault gives null for any out-of-range index, including negative ones, so
		/// this does not throw.
		/// </summary>
		public GameObject GetItemByIndex(int index)
		{
			VariableDataContext res = _views.ElementAtOrDefault(index);
			return res != null ? res.gameObject : null;
		}
	}
}
