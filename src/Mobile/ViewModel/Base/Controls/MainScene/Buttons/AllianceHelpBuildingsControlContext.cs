/*
 * Exposes the count of the alliance's building help requests and refreshes it whenever the user's
 * alliance help changes; HelpAll opens the embassy form preset to building requests.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Embassy;
using JetBrains.Annotations;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Buttons
{
    public class AllianceHelpBuildingsControlContext : RefreshableContext
    {
        public readonly IntProperty RequestsCount = new IntProperty();

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Alliance.Help.OnChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            RequestsCount.Set(user.Alliance.Help.GetAllianceRequestsCount(AllianceHelpRequestTypeId.Buildings));
        }

        [UsedImplicitly]
        public void HelpAll()
        {
            AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State(AllianceHelpRequestTypeId.Buildings));
        }
    }
}
