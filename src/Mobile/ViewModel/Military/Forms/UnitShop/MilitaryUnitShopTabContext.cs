/*
 * Fills one unit shop tab with item states built from the troop types the base class reports for
 * the current tab. Refresh passes the sequence from GetTroops to the collection setter. Each item
 * gets the select callback supplied to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.UnitShop;

namespace Assets.Mobile.ViewModel.Military.Forms.UnitShop
{
    public class MilitaryUnitShopTabContext : UnitShopTabContext
    {
        /// <summary>
        /// Stores the callback from the constructor and hands the same delegate to every item
        /// state; nothing else adds or removes handlers.
        /// </summary>
        private event Action<int> _selectCallback;

        public MilitaryUnitShopTabContext(UnitShopBaseContext.Tab tab, Action<int> selectCallback) :
            base(tab)
        {
            _selectCallback = selectCallback;
        }

        protected override void Refresh(UserReadGuard user)
        {
            // GetTroops is lazy, so troop types are read and states built only when the setter
            // enumerates the sequence.
            Collection.GetSetter(GetTroops(user)).Set<MilitaryUnitShopItemContext>();
        }

        /// <summary>
        /// Every enumeration builds fresh State objects, one per troop type.
        /// </summary>
        protected IEnumerable<MilitaryUnitShopItemContext.State> GetTroops(UserReadGuard user)
        {
            return from type in GetTroopsForCurrentTab(user)
                   select new MilitaryUnitShopItemContext.State
                   {
                       Type = type,
                       OnSelectCallback = _selectCallback
                   };
        }
    }
}
