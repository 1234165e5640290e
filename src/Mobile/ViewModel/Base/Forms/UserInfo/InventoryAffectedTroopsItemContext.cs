/*
 * Turns a troops group id into a category index from 0 to 3 for one entry in an item's list of
 * affected troop groups. Each group and its "2" variant share the same index.
 */
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using TroopsGroup = Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId;

namespace Assets.Mobile.ViewModel.Base.Forms.UserInfo
{
    public class InventoryAffectedTroopsItemContext : SimpleContext, ISettableContext<int>
    {
        public readonly IntProperty TroopsGroupId = new IntProperty();

        public InventoryAffectedTroopsItemContext()
        {
        }

        /// <summary>
        /// Casts the raw id to the enum and stores the category index, for example Artillery2 → 2.
        /// Ids outside the eight listed values leave TroopsGroupId at its previous value.
        /// </summary>
        public void Set(int troopsGroupId)
        {
            var troopsId = (TroopsGroup) troopsGroupId;
            switch (troopsId)
            {
                    case TroopsGroup.Infantry:
                    case TroopsGroup.Infantry2:
                    this.TroopsGroupId.Set(0);
                    break;
                    case TroopsGroup.Armoured:
                    case TroopsGroup.Armoured2:
                    this.TroopsGroupId.Set(1);
                    break;
                    case TroopsGroup.Artillery:
                    case TroopsGroup.Artillery2:
                    this.TroopsGroupId.Set(2);
                    break;
                    case TroopsGroup.Aerospace:
                    case TroopsGroup.Aerospace2:
                    this.TroopsGroupId.Set(3);
                    break;
            }
        }
    }
}
