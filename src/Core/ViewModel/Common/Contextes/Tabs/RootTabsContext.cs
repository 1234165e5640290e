using System;

namespace Assets.Core.ViewModel.Common.Contextes.Tabs
{
	/// <summary>
	/// Root tabs that are themselves a tab: Data is the data of the shown tab, and a change the
	/// user makes here or in the shown tab is reported by DataChangedByUser.
	/// </summary>
	public class RootTabsContext<T> : RootTabsBaseContext, ITabContext<T> where T : IConvertible
	{
		public event Action<T> DataChangedByUser;

		public RootTabsContext(TabsType type, params ITabContext<T>[] tabs)
			: base(type, tabs)
		{
			foreach (var tab in tabs)
			{
				if (tab == null)
					continue;
				var owner = tab;
				tab.DataChangedByUser += data =>
				{
					if (ReferenceEquals(Tabs[Tabs.Index], owner))
						RaiseDataChangedByUser(data);
				};
			}
		}

		/// <summary>
		/// The data of the shown tab; the default value when no tab is shown.
		/// </summary>
		public virtual T Data
		{
			get
			{
				var tab = Tabs[Tabs.Index] as ITabContext<T>;
				return tab != null ? tab.Data : default(T);
			}
		}

		public virtual bool TrySetData(T cat)
		{
			return ShowTabFor(cat);
		}

		protected override void OnTabIndexChangeByUser()
		{
			RaiseDataChangedByUser(Data);
		}

		private void RaiseDataChangedByUser(T data)
		{
			if (DataChangedByUser != null)
				DataChangedByUser(data);
		}
	}
}
