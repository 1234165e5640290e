/*
 * Carries one regular temporary-skin effect: its effect id and an optional power, which may be
 * null.
 */
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Core.Model.Gameplay.Effects;

namespace Assets.Mobile.ViewModel.Military.Forms.TemporarySkinInfo
{
    public class RegularEffectData : ITemporarySkinEffectData
    {
        public EffectTypeId EffectId;
        public double? Power;
    }
}
