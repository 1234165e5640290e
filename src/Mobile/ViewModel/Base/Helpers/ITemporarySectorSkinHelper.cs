/*
 * Temporary sector skin queries: the effect bonuses of a skin, all skins for a user, the skins a
 * user has bought (returned as a List), and opening a skin's info form.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.SectorScene;
using Assets.Mobile.ViewModel.Base.Controls;

namespace Assets.Mobile.ViewModel.Base.Helpers
{
    public interface ITemporarySectorSkinHelper
    {
        IEnumerable<ITemporarySkinEffectData> GetBonuses(TemporarySkin skin);
        IEnumerable<TempSkinData> GetSkins(UserReadGuard user);
        List<TempSkinData> GetBoughtSkins(UserReadGuard user);
        void OpenTemporarySkinInfoForm(TemporarySkin sectorSkinType);
    }
}
