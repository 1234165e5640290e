/*
 * Builds the mission info tab for an alliance mission form, using a military info context whose
 * mission id is taken from the form state through the tab callback.
 */
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Mobile.ViewModel.Base.Forms.AllianceMissionForm;

namespace Assets.Mobile.ViewModel.Military.Forms.AllianceMissionForm
{
    public class MilitaryAllianceMissionContext : AllianceMissionContext
    {
        public MilitaryAllianceMissionContext()
        {
            
        }

        protected override TabItem GetMissionInfoTab()
        {
            var cx = new MilitaryAllianceMissionInfoContext();
            return new TabItem(cx, () =>
                {
                    // Reads CurrentState when the callback runs, not when the tab is created.
                    cx.SetMissionId(CurrentState.MissionId);
                });
        }
    }
}
