/*
 * Keeps ChatTabItems in line with the active chat tabs of the main scene manager's chat context.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Chat;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Managers;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene
{
    public class BottomChatContext : RefreshableContext
    {
        public readonly ContextList<BottomChatItemContext> ChatTabItems = new ContextList<BottomChatItemContext>();

        public BottomChatContext()
        {
        }

        protected override void Subscribe(UserReadGuard user)
        {
            // Registers the chat context's TabsChanged with this context's Subscriber, in the same
            // way AutoReportOpeningContext registers OnMessagesAdded.
            Subscriber.Enable(AppViewModel<MainSceneManager>.Impl.Context.Chat.TabsChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            // Replaces the whole list with ActiveTabs on every refresh instead of applying changes
            // one by one.
            ChatTabItems.Set(AppViewModel<MainSceneManager>.Impl.Context.Chat.ActiveTabs);
        }
    }
}
