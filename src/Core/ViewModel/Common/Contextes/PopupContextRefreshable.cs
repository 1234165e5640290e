using System;

namespace Assets.Core.ViewModel.Common.Contextes
{
	/// <summary>
	/// Popup context that reads the user, as RefreshableContext does.
	/// </summary>
	public class PopupContextRefreshable : RefreshableContext, IPopupContext
	{
		private Action<bool> _closeAction;

		public void SetCloseAction(Action<bool> action)
		{
			_closeAction = action;
		}

		/// <summary>
		/// Runs when the popup view has closed.
		/// </summary>
		public virtual void OnClosed()
		{
		}

		public virtual void ClosePopup()
		{
			Close(false);
		}

		/// <summary>
		/// The flag goes to the popup's close action as is. Before the view has set the action
		/// nothing happens.
		/// </summary>
		protected void Close(bool value)
		{
			if (_closeAction != null)
				_closeAction(value);
		}
	}
}
