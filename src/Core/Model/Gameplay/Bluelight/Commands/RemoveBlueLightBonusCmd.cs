/*
 * Sends "bluelight.removebonus" with a state id and a bonus id, and mirrors the removal on the
 * local user model. Validate looks up the state and caches it in _state, and the later steps
 * enqueue that cached object. PreEdit records in _removed whether the bonus was actually removed.
 * EditOnFullUserRefresh and Undo act only when _removed is true.
 */
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Bluelight.Data;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Bluelight.Commands {
    public class RemoveBlueLightBonusCmd : UserEditCmd<RemoveBlueLightBonusCmd.Input, Void> {
        public class Input {
            /// <summary>
            /// Short JSON keys form the request body: "i" carries the state id and "bi" the bonus
            /// id.
            /// </summary>
            [JsonAttribute("i")]
            public long Id;

            [JsonAttribute("bi")]
            public BlackMarketItemId BonusId;
        }

        private bool _removed;
        private BluelightState _state;

        public RemoveBlueLightBonusCmd(long stateId, BlackMarketItemId bonusId) {
            var request = new Input { Id = stateId, BonusId = bonusId, };
            Init("bluelight.removebonus", request);
        }

        protected override void Validate(UserReadGuard user, Input input) {
            // Caching here means PreEdit, EditOnFullUserRefresh and Undo all enqueue the same
            // state object without looking it up again.
            _state = user.Bluelight.GetState(input.Id);
            if (_state == null) {
                throw new ClientLogicException("Invalid bluelight state id.");
            }
        }

        protected override void PreEdit(UserEditGuard user, Input input) {
            // The result is kept so that a bonus that was never present is not re-added by Undo.
            _removed = user.Bluelight.RemoveBonus(input.Id, input.BonusId);
            if(_removed) {
                user.Bluelight.OnChanged.Enqueue(_state);
            }
        }

        /// <summary>
        /// Enqueues OnChanged again after a full user refresh, but only if this command's removal
        /// took effect.
        /// </summary>
        protected override void EditOnFullUserRefresh(UserEditGuard user, Input input, Void output) {
            if(_removed) {
                user.Bluelight.OnChanged.Enqueue(_state);
            }
        }

        protected override bool Undo(UserEditGuard user, Input input) {
            if (_removed) {
                // AddBonus appends at the end of the list, so the restored id may sit at a
                // different position than before.
                var res = user.Bluelight.AddBonus(input.Id, input.BonusId);
                if (res) {
                    user.Bluelight.OnChanged.Enqueue(_state);
                }
            }
            return false;
        }
    }
}
