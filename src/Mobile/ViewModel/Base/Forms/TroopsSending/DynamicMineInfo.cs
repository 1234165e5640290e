/*
 * Carries the target location and the chosen troops of a dynamic mine into the troops sending
 * form. The constructors take Id and IsDynamicMine from the location note first, and otherwise
 * from the location reference, read under a user guard. With neither, they use 0, false and the
 * Usual form state. SaveTroops keeps the payload and bunker troops picked later, and nothing else
 * in this class reads them.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.Logging;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Locations.Towers;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Units.Payloads;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls.DropDown;
using Assets.Mobile.ViewModel.Base.Forms.TroopsInfo;
using Assets.Mobile.ViewModel.Base.Forms.TroopsInfo.TroopsClassification;
using Assets.Mobile.ViewModel.Base.Forms.TroopsSending;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

#pragma warning disable 109

namespace Assets.Mobile.ViewModel.Base.Forms.TroopsSending
{
    public class DynamicMineInfo
    {
        public UserRef<Location> LocationRef;
        public LocationNote DynamicLocationNote;
        public TroopsSendingContext.FormStates FormState;
        
        public TroopsPayload SelectedSectorTroopsPayload;
        public Troops SelectedBunkerTroops;

        /// <summary>
        /// Starts in the Usual state; Id and IsDynamicMine keep their defaults of 0 and false.
        /// </summary>
        public DynamicMineInfo()
        {
            FormState = TroopsSendingContext.FormStates.Usual;
        }

        /// <summary>
        /// Maps the order to a form state through GetState and then takes the main constructor's
        /// path.
        /// </summary>
        public DynamicMineInfo(UserRef<Location> locationRef, LocationNote locationNote, TroopsOrderId orderId) :
            this(locationRef, locationNote, GetState(orderId)) { }

        /// <summary>
        /// When no state is given, FirstState is used; it is replaced by Usual only when neither a
        /// note nor a reference is available.
        /// </summary>
        public DynamicMineInfo(UserRef<Location> locationRef, LocationNote locationNote, 
            TroopsSendingContext.FormStates state = TroopsSendingContext.FormStates.FirstState)
        {
            if (locationNote != null)
            {
                Id = locationNote.Id;
                IsDynamicMine = locationNote.IsDynamicMine;
            }
            else if (!locationRef.IsNull)
            {
                using (var user = AppModel.ReadUserOrUseCurrent())
                {
                    // The location is read while the user guard is open, and only its id and mine
                    // flag are kept after the guard is released.
                    var location = locationRef.Get(user);
                    Id = location.Id;
                    IsDynamicMine = location.IsDinamicMine;
                }
            }
            else
            {
                Id = 0L;
                IsDynamicMine = false;
                // Without any location the given state is ignored, so such a send always opens in
                // the Usual state.
                state = TroopsSendingContext.FormStates.Usual;
            }

            LocationRef = locationRef;
            DynamicLocationNote = locationNote;
            FormState = state;
        }

        public long Id { get; private set; }

        /// <summary>
        /// Overwrites both selections on each call, and either one may be null.
        /// </summary>
        public void SaveTroops(TroopsPayload payload, Troops troops)
        {
            SelectedSectorTroopsPayload = payload;
            SelectedBunkerTroops = troops;
        }

        public bool IsDynamicMine { get; private set; }

        /// <summary>
        /// Occupation is cast to the form state with value 1; every other order is cast to value 0.
        /// </summary>
        private static TroopsSendingContext.FormStates GetState(TroopsOrderId orderId)
        {
            return (TroopsSendingContext.FormStates) (orderId == TroopsOrderId.Occupation ? 1 : 0);
        }
    }
}
