using System;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Core.ViewModel.Common.Contextes.Tabs
{
	/// <summary>
	/// Context whose tabs each take a part of the values of a data type; setting a value shows
	/// the first tab that takes it.
	/// </summary>
	public abstract class RootTabsBaseContext : RefreshableContext
	{
		public enum TabsType
		{
			/// <summary>
			/// The tabs are a TabsContext.
			/// </summary>
			Simple,

			/// <summary>
			/// The tabs are a TabsContextExtended.
			/// </summary>
			Extended
		}

		public readonly TabsContext Tabs;

		/// <summary>
		/// Raised after every change of the shown tab.
		/// </summary>
		public event Action OnTabChanged;

		protected RootTabsBaseContext(TabsType type, IContext[] tabs)
		{
			Tabs = type == TabsType.Extended ? new TabsContextExtended(tabs) : new TabsContext(tabs);
			Tabs.OnTabIndexChange += RaiseTabChanged;
			Tabs.OnTabIndexChangeByUser += OnTabIndexChangeByUser;
		}

		protected virtual void OnTabIndexChangeByUser()
		{
		}

		/// <summary>
		/// Shows the first tab that takes the value; false when none does.
		/// </summary>
		protected bool ShowTabFor<T>(T data) where T : IConvertible
		{
			for (var i = 0; i < Tabs.Count; i++)
			{
				var tab = Tabs[i] as ITabBaseContext<T>;
				if (tab != null && tab.TrySetData(data))
				{
					Tabs.Index = i;
					return true;
				}
			}
			return false;
		}

		private void RaiseTabChanged()
		{
			if (OnTabChanged != null)
				OnTabChanged();
		}
	}
}
