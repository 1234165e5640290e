/*
 * Finishes one healing batch. Validate finds the batch by id and stores it in _healing, so
 * Validate must run before PreEdit and Undo on the same instance. It rejects the batch if its
 * finish time is still after the normalization time. PreEdit removes the batch, returns its troops
 * to the user and starts the next healing. Edit updates that started healing from the Output, and
 * Undo puts the batch back, takes the troops away and undoes the start.
 */
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands
{
    public class EndHealingCmd : UserEditCmd<EndHealingCmd.Input, EndHealingCmd.Output>
    {
        TroopsHealing _healing;
        TroopsHealing _started;

        public EndHealingCmd(UserRef<TroopsHealing> healing)
            : this(GetId(healing))
        { }

        public EndHealingCmd(long id)
        {
            Init("EndHealing", new Input {
                    Id = id,
            });
        }

        /// <summary>
        /// Resolves the reference to an id under a read guard. The using block disposes the guard
        /// once the id has been read.
        /// </summary>
        static long GetId(UserRef<TroopsHealing> healing)
        {
            using (var u = AppModel.ReadUserOrUseCurrent())
                return healing.Get(u).Id;
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            if (user.Troops.Healing == null)
                throw new ClientLogicException(ErrorCode.Resurrection_HealingTroopsNotFound, "Healing troops not found");

            _healing = user.Troops.Healing.Find(h => h.Id == input.Id);
            if (_healing == null)
                throw new ClientLogicException(ErrorCode.Resurrection_HealingTroopsNotFound, "Healing troops not found");

            // A null finish time passes this check, so a batch without a finish time can be ended
            // straight away.
            if (_healing.ConstructionInfo.ConstructionFinishTime != null &&
                _healing.ConstructionInfo.ConstructionFinishTime.Value > user.Normalization.Time)
                throw new ClientLogicException(ErrorCode.Resurrection_TroopsNotHealedYet, "Troops not healed yet");
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            user.Troops.Healing.Remove(_healing);
            user.Troops.AddTroops(_healing.Troops, AppModel.Settings.Features.HideTroopsToBunker);

            // StartHealing can return null, and Edit and Undo only touch _started when it is not
            // null.
            _started = user.Troops.StartHealing();
        }

        protected override void Edit(UserEditGuard user, Input input, Output output)
        {
            if (_started != null)
                _started.Update(user, output.NextStarted);
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            user.Troops.Healing.Add(_healing);
            user.Troops.RemoveTroops(_healing.Troops, AppModel.Settings.Features.HideTroopsToBunker);

            if (_started != null)
                user.Troops.UndoStartHealing(_started);

            return false;
        }

        public class Input
        {
            [Json("i")]
            public long Id;
        }

        public class Output
        {
            [Json("h")]
            public TroopsHealing NextStarted;
        }
    }
}
