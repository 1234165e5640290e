/*
 * Backs the form that shows one temporary sector skin, identified in the form state either by a
 * user note or by a skin record. Initialize sets the title once from the static skin type table.
 * Refresh recomputes the buy flag and passes the note and skin on to the nested info context. In
 * both methods the note takes precedence over the skin when both are present.
 */
using System.Linq;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Military.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Military.Helpers;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.SectorScene;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Gameplay.Effects;

namespace Assets.Mobile.ViewModel.Military.Forms.TemporarySkinInfo
{
    public class TemporarySkinInfoFormContext : FormContext<TemporarySkinInfoFormContext.State>
    {
        public readonly TemporarySkinInfoContext SkinInfo = new TemporarySkinInfoContext();
        public readonly BoolProperty IsBuyable = new BoolProperty();

        protected override void Initialize(UserReadGuard user)
        {
            if (CurrentState.Note != null)
            {
                SetTitle(CurrentState.Note.SectorSkinId);
            }
            else if (CurrentState.Skin != null)
            {
                SetTitle(CurrentState.Skin.SkinTypeId);
            }
        }

        protected override void Refresh(UserReadGuard user)
        {
            var id = GetSkinTypeId();

            // Buyable only when all four checks pass: the opener allowed it, no skin is active,
            // this skin was not bought already, and an offer contains it; the id follows the same
            // note-first order as Initialize.
            IsBuyable.Set(CurrentState.IsBuyable && !TemporarySectorSkinHelper.HasActiveSkin(user) &&
                          !TemporarySectorSkinHelper.HasBoughtSkin(user, id) &&
						  TemporarySectorSkinHelper.HasOfferWithSkin(user, id));

            SkinInfo.Set(user, new TemporarySkinInfoContext.Info
                                {
									Note = CurrentState.Note,
									Skin = CurrentState.Skin
                                });
        }

		private int GetSkinTypeId()
        {
	        if (CurrentState.Note != null)
	        {
		        return CurrentState.Note.SectorSkinId;
	        }

			if (CurrentState.Skin != null)
			{
				return CurrentState.Skin.SkinTypeId;
			}

	        // Returned when the state carries neither a note nor a skin.
	        return -1;
        }

        private void SetTitle(int sectorSkinId)
        {
            var skinType = StaticData.Current.SectorSkinTypes.FirstOrDefault(s => s.Id == sectorSkinId);

            // An id missing from the static table leaves the title text unchanged.
            if (skinType != null)
            {
                TitleText.Set(skinType.NameLocalized);
            }
        }

		#region Nested Types

		public class State
		{
			public UserNote Note;
			public TemporarySkin Skin;
            /// <summary>
            /// Defaults to false, so the buy option stays off unless the opener sets it.
            /// </summary>
            public bool IsBuyable = false;
		}

		#endregion
	}
}
