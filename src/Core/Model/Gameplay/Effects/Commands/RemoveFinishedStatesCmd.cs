/*
 * Asks the server to drop finished effect states ("EffectManager.RemoveFinishedStates", no
 * payload) and mirrors that locally by pruning effect items and invalidating the cached additional
 * effects.
 */
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Effects.Commands
{
    public class RemoveFinishedStatesCmd : UserEditCmd<Void, Void>
    {
        public RemoveFinishedStatesCmd() {
            Init("EffectManager.RemoveFinishedStates", Void.Instance);
        }

        protected override void Edit(UserEditGuard user, Void input, Void output)
        {
            user.Effect.RemoveOutdatedStates();
            user.Effect.OnEffectsChanged.Enqueue();
            user.Effect.MarkAsDirtyAdditionalEffects();
        }

        /// <summary>
        /// On a full refresh the list is not pruned locally; only listeners and the
        /// additional-effects cache are refreshed.
        /// </summary>
        protected override void EditOnFullUserRefresh(UserEditGuard user, Void input, Void output)
        {
            user.Effect.OnEffectsChanged.Enqueue();
            user.Effect.MarkAsDirtyAdditionalEffects();
        }
    }
}
