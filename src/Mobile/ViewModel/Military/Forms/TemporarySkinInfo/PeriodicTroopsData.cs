/*
 * Carries one periodic troop effect of a temporary skin: which troop type, how many troops, and
 * which action applies.
 */
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Core.Model.Gameplay.Effects;

namespace Assets.Mobile.ViewModel.Military.Forms.TemporarySkinInfo
{
    public class PeriodicTroopsData : ITemporarySkinEffectData
    {
        public int TroopTypeId;
        public long Quantity;
        public EffectPeriodicActionTroops.TroopsActionTypeId ActionType;
    }
}
