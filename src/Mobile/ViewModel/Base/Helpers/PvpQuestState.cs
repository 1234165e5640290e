/*
 * PvP quest outcome: InProgress (0, the default), Won or Lost.
 */
namespace Assets.Mobile.ViewModel.Base.Helpers
{
	public enum PvpQuestState
	{
		InProgress, Won, Lost
	}
}
