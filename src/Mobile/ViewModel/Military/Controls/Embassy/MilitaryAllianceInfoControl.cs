/*
 * Opens the alliance members form using the military members state, passing the alliance id held
 * by the base alliance info context.
 */
namespace Assets.Mobile.ViewModel.Military.Controls.Embassy
{
	public class MilitaryAllianceInfoControl : global::Assets.Mobile.ViewModel.Base.Forms.Embassy.AllianceInfoControlContext
	{
		public MilitaryAllianceInfoControl()
			: base()
		{
		}

		protected override void OpenAllianceMembersForm()
		{
			Assets.Core.ViewModel.AppViewModel.Forms.@Open(
				Assets.Core.ViewModel.FormType.@AllianceMembersForm,
				new Assets.Mobile.ViewModel.Military.Forms.AllianceMembers.MilitaryClanMembersFormContext.@State { AllianceId = _currentAllainceId });
		}
	}
}
