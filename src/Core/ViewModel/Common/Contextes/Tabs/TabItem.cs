using System;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Core.ViewModel.Common.Contextes.Tabs
{
	/// <summary>
	/// One tab of a TabsContext: its context and an optional action run each time the tab is
	/// shown, just before its context is enabled.
	/// </summary>
	public class TabItem
	{
		public readonly IContext Context;

		private readonly Action _onShow;

		public TabItem(IContext context, Action onShow = null)
		{
			Context = context;
			_onShow = onShow;
		}

		internal void Show()
		{
			if (_onShow != null)
				_onShow();
			if (Context != null)
				Context.Enable();
		}

		internal void Hide()
		{
			if (Context != null)
				Context.Disable();
		}
	}
}
