/*
 * Plain holder pairing a temporary skin with a count.
 */
using Assets.Core.Model.Gameplay.SectorScene;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    public class TempSkinData
    {
        public TemporarySkin Skin;

        public int Count;
    }
}
