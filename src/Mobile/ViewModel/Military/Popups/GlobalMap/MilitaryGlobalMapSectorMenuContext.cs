/*
 * Extends the global map sector menu with temporary skin details for the selected sector note.
 * Each refresh first runs the base refresh, then checks the note's effects for a temporary sector
 * skin. When one is found it publishes the note's skin id and the localized name from static data.
 * The skin info form can be opened from the same note as a buyable skin.
 */
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.SectorScene;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Popups.GlobalMap;
using Assets.Mobile.ViewModel.Military.Forms.TemporarySkinInfo;

namespace Assets.Mobile.ViewModel.Military.Popups.GlobalMap
{
    public class MilitaryGlobalMapSectorMenuContext : GlobalMapSectorMenuContext
    {
        public readonly BoolProperty HasActiveSkin = new BoolProperty();
        public readonly IntProperty SkinTypeId = new IntProperty();
        public readonly StringProperty SkinName = new StringProperty();

        protected override void Refresh(UserReadGuard user)
        {
            base.Refresh(user);
            // A note with null effect items counts as having no skin.
            HasActiveSkin.Set(Note.EffectItems != null &&
                              Note.EffectItems.Any(
                                  i => i.TypeId == EffectTypeId.TemporarySectorSkin));
            // When no skin is active, SkinTypeId and SkinName are not cleared and keep their
            // values from an earlier refresh.
            if (!HasActiveSkin)
                return;
            SkinTypeId.Set(Note.SectorSkinId);
            var skin = StaticData.Current.SectorSkinTypes.FirstOrDefault(
                s => s.Id == Note.SectorSkinId);
            // A skin id missing from static data gives an empty name and no error.
            SkinName.Set(skin == null ? string.Empty : skin.NameLocalized);
        }

        public void OpenSkinInfo()
        {
            AppViewModel.Forms.Open(FormType.TemporarySkinInfoForm,
                new TemporarySkinInfoFormContext.State { Note = Note, IsBuyable = true });
        }
    }
}
