/*
 * States 1, 5 and 9, with gaps between them; the default 0 matches none.
 */
namespace Assets.Core.Model.Gameplay.Alliances.Help.Data
{
	public enum AllianceHelpRequestState
	{
		Created		 = 1,
		Approved	 = 5,
		Completed	 = 9,
	}
}
