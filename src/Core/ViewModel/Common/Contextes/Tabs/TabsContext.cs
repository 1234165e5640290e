using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Core.ViewModel.Common.Contextes.Tabs
{
	/// <summary>
	/// Tabs of which one is shown. TabIndex is bound by the tab buttons; code reads and sets the
	/// same index through Index. While this context is enabled only the shown tab is enabled. A
	/// tab may be null.
	/// </summary>
	public class TabsContext : SimpleContext, IEnumerable<IContext>
	{
		public readonly IntProperty TabIndex = new IntProperty();

		private readonly TabItem[] _tabs;
		private int _index;
		private bool _settingByCode;

		/// <summary>
		/// Raised after every change of the shown tab.
		/// </summary>
		public event Action OnTabIndexChange;

		/// <summary>
		/// Raised after OnTabIndexChange when the tab buttons changed the tab.
		/// </summary>
		public event Action OnTabIndexChangeByUser;

		public TabsContext(params IContext[] tabs)
			: this(tabs.Select(t => t == null ? null : new TabItem(t)).ToArray())
		{
		}

		public TabsContext(params TabItem[] tabs)
		{
			_tabs = tabs;
			TabIndex.OnChange += OnTabIndexPropertyChange;
		}

		public int Count
		{
			get { return _tabs.Length; }
		}

		/// <summary>
		/// Null outside the range and for a null tab.
		/// </summary>
		public IContext this[int index]
		{
			get
			{
				var tab = GetTab(index);
				return tab != null ? tab.Context : null;
			}
		}

		public int Index
		{
			get { return _index; }
			set
			{
				_settingByCode = true;
				TabIndex.Set(value);
				_settingByCode = false;
			}
		}

		protected override void EnableChildren()
		{
			var tab = GetTab(_index);
			if (tab != null)
				tab.Show();
		}

		protected override void DisableChildren()
		{
			var tab = GetTab(_index);
			if (tab != null)
				tab.Hide();
		}

		private void OnTabIndexPropertyChange()
		{
			var index = TabIndex.Value;
			if (index == _index)
				return;
			var byUser = !_settingByCode;

			if (Enabled)
				DisableChildren();
			_index = index;
			if (Enabled)
				EnableChildren();

			if (OnTabIndexChange != null)
				OnTabIndexChange();
			if (byUser && OnTabIndexChangeByUser != null)
				OnTabIndexChangeByUser();
		}

		private TabItem GetTab(int index)
		{
			return index < 0 || index >= _tabs.Length ? null : _tabs[index];
		}

		public IEnumerator<IContext> GetEnumerator()
		{
			return _tabs.Select(t => t != null ? t.Context : null).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
