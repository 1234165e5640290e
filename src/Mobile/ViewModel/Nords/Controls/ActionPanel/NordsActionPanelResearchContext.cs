/*
 * Fills the research panel with one item per researcher worker. The source sequence is the
 * workers' indexes, so three workers give 0, 1 and 2, and each is bound to a
 * NordsActionPanelResearchItemContext.
 */
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.ActionPanel;

namespace Assets.Mobile.ViewModel.Nords.Controls.ActionPanel
{
    public class NordsActionPanelResearchContext : ActionPanelResearchContext
    {
        protected override void Initialize(UserReadGuard user)
        {
            Items.GetSetter(user.Researchers.Workers.Select((item, index) => index)).Set<NordsActionPanelResearchItemContext>();
        }
    }
}
