using System;

namespace Assets.Core.ViewModel.Common.Contextes
{
	/// <summary>
	/// Popup context opened with a state of type TState. Set runs each time a state is given.
	/// </summary>
	public class PopupContext<TState> : PopupContext, IPopupContextWithState
	{
		public TState CurrentState { get; private set; }

		/// <summary>
		/// When false, opening the popup without a state throws.
		/// </summary>
		protected virtual bool NullableState
		{
			get { return true; }
		}

		public void SetState(object state)
		{
			if (state == null && !NullableState)
				throw new ArgumentNullException("state");

			CurrentState = (TState) state;
			Set();
		}

		protected virtual void Set()
		{
		}
	}
}
