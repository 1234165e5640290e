/*
 * Base for loading views. While enabled it listens for game loading progress events and passes
 * each one to HandleStatus, and it unsubscribes on disable. Sealing both hooks keeps subclasses
 * from breaking that pairing.
 */
using Assets.Core.Model.Common.Events;
using Assets.Core.ViewModel.Common.Contextes;

namespace Assets.Mobile.ViewModel.Base.Controls.Loading
{
    public abstract class BaseLoadingContext : SimpleContext
    {
        public abstract void Init();

        protected sealed override void OnEnabled()
        {
            StaticEvent.SubscribeSync<Core.Model.Common.GlobalEventGameLoadingProgress>("GameLoadingStatusNotifier", HandleStatus);
        }

        protected sealed override void OnDisabled()
        {
            StaticEvent.Unsubscribe<Core.Model.Common.GlobalEventGameLoadingProgress>(HandleStatus);
        }

        protected abstract void HandleStatus(Core.Model.Common.GlobalEventGameLoadingProgress e);
    }
}
