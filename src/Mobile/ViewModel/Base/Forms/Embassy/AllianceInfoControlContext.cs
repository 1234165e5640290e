/*
 * Concrete info panel whose only addition is opening the alliance members form for the alliance id
 * stored by the base class's Set call.
 */
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.Embassy.Members;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy
{
    public class AllianceInfoControlContext : AllianceInfoControlBaseContext
    {
        public AllianceInfoControlContext()
        {}

        protected override void OpenAllianceMembersForm()
        {
            AppViewModel.Forms.Open(FormType.AllianceMembersForm, new AllianceMembersContext.State { AllianceId = _currentAllainceId});
        }
    }
}
