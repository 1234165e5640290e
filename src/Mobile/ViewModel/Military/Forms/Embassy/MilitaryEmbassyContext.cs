using Assets.Core.Model;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Mobile.ViewModel.Base.Forms.Embassy;
using Assets.Mobile.ViewModel.Military.Controls.Embassy;

namespace Assets.Mobile.ViewModel.Military.Forms.Embassy
{
    /// <summary>
    /// Embassy of the Military flavour: its alliance tab is the flavour's alliance info, which
    /// opens the flavour's member list.
    /// </summary>
    public class MilitaryEmbassyContext : EmbassyContext
    {
        protected override TabItem GetAllianceInfoTab()
        {
            var context = new MilitaryAllianceInfoControl();
            return new TabItem(context, () =>
            {
                using (var user = AppModel.ReadUserOrUseCurrent())
                    context.Set(user, AllianceId, UserCanSeeStatistics, UserCanDiplomacy);
            });
        }
    }
}
