using System;

namespace Assets.Core.ViewModel.Common.Contextes.Tabs
{
	/// <summary>
	/// Root tabs over tabs that only take values.
	/// </summary>
	public class RootTabsSimpleContext<T> : RootTabsBaseContext, ITabBaseContext<T> where T : IConvertible
	{
		public RootTabsSimpleContext(TabsType type, params ITabBaseContext<T>[] tabs)
			: base(type, tabs)
		{
		}

		public virtual bool TrySetData(T cat)
		{
			return ShowTabFor(cat);
		}
	}
}
