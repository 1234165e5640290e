namespace Assets.Core.ViewModel.Common.Contextes
{
	/// <summary>
	/// Popup context whose state carries a deadline; the popup view closes it when the deadline
	/// is reached.
	/// </summary>
	public class CloseByTimerPopupContext<TState> : PopupContext<TState> where TState : Navigation.IDeadlineState
	{
	}
}
