/*
 * Item context for one league's captured flag count. Set copies the two Params values into
 * bindable properties.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments.FlagsTournament
{
	using Assets.Core.ViewModel.Common.Contextes;
	using Assets.Core.ViewModel.Common.Contextes.Core;

	public class CapturedFlagsItemContext : RefreshableContext, ISettableContext<CapturedFlagsItemContext.Params>
	{
		public struct Params
		{
			public int AllianceLeagueId;
			public int FlagsAmount;
		}

		public CapturedFlagsItemContext()
		{
		}

		public readonly IntProperty AllianceLeagueId = new IntProperty();
		public readonly IntProperty FlagsAmount = new IntProperty();

		public void Set(Params data)
		{
			this.AllianceLeagueId.Set(data.AllianceLeagueId);
			this.FlagsAmount.Set(data.FlagsAmount);
		}
	}
}
