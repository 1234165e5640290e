/*
 * Supplies the military set of note types, mapping numeric type ids to localization keys, and
 * preselects the Info type when the popup chooses its default.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.ViewModel.Military.Popups
{
    public class MilitaryContactsNoteContext : ContactsNoteContext
    {
        public override Dictionary<int, string> FavoriteUserTypeIdTitles
        {
            get
            {
                // A new dictionary is built on every read, so changes made by a caller never reach
                // later reads.
                var fftit = new Dictionary<int, string>();

                fftit.Add(8, "popups-contactsNote-noteTypeInfo");
                fftit.Add(1, "popups-contactsNote-noteTypeAttack");
                fftit.Add(6, "popups-contactsNote-noteTypeRevenge");
                fftit.Add(3, "popups-contactsNote-noteTypeIntelligence");
                fftit.Add(7, "popups-contactsNote-noteTypeFriend");

                return fftit;
            }
        }

        protected override void SelectDefaultType()
        {
            OnSelectType(FavoriteUserTypeId.Info);
        }
    }
}
