/*
 * Base for black-market item appliers. A subclass reports through IsApplicable which items it
 * handles. The public Apply wraps the item in a new ItemUndoState, lets the subclass fill it, and
 * returns it, so the caller can later hand it to Undo with the same count.
 */
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Appliers
{
    public abstract class ItemApplier
    {
        /// <summary>
        /// The static initializer runs in ItemApplier itself, so every subclass logs under the
        /// ItemApplier type.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected readonly UserWrapper User;
        protected readonly UserGameData GameData;

        public abstract bool IsApplicable(BlackMarketItem item);

        public ItemUndoState Apply(BlackMarketItem item, int count)
        {
            var state = new ItemUndoState(item);
            Apply(state, item, count);
            return state;
        }

        protected abstract void Apply(ItemUndoState state, BlackMarketItem item, int count);

        public abstract void Undo(ItemUndoState state, int count);

        protected ItemApplier(UserWrapper wrapper, UserGameData gameData)
        {
            User = wrapper;
            GameData = gameData.MustBeUpdatable();
        }
    }
}
