namespace Assets.Core.ViewModel.Common.Contextes
{
	/// <summary>
	/// Refreshable popup context whose state carries a deadline; the popup view closes it when the
	/// deadline is reached.
	/// </summary>
	public class CloseByTimerPopupContextRefreshable<TState> : PopupContextRefreshable<TState> where TState : Navigation.IDeadlineState
	{
	}
}
