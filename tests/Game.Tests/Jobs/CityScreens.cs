/*
 * Lists, in a fixed order, the city and troop screens as ScreenOpening entries, each pairing a
 * FormType or PopupType with a lambda that builds the state its opener would pass. The lambdas are
 * deferred: no user data, static data or command runs until a consumer invokes State. The user
 * model is read only then, through Building. Ids such as slot 14, technology 201, object types 102
 * and 3, and buildings 2 and 7 are fixed, so they must exist in the loaded data for the states to
 * build. The bioreactor entry's callback would run StartResourceConversionJobCmd(1, 1) only when
 * the popup invokes it, not when the state is made.
 */
using System.Collections.Generic;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.ResourcesConversion;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.BuildingInfo;
using Assets.Mobile.ViewModel.Base.Forms.BuildingLevelsInfo;
using Assets.Mobile.ViewModel.Base.Forms.BuildingShop;
using Assets.Mobile.ViewModel.Base.Forms.Bunker;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter;
using Assets.Mobile.ViewModel.Base.Forms.HospitalForm;
using Assets.Mobile.ViewModel.Base.Forms.ScientificCenter;
using Assets.Mobile.ViewModel.Base.Forms.TechInfo;
using Assets.Mobile.ViewModel.Base.Forms.TroopsInfo;
using Assets.Mobile.ViewModel.Base.Forms.TroopsSending;
using Assets.Mobile.ViewModel.Base.Forms.UnitInfo;
using Assets.Mobile.ViewModel.Base.Forms.UnitShop;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;
using Assets.Mobile.ViewModel.Base.Popups;
using Game.Tests.Views;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The city's and the troops' screens that their openers give a state, made as they make it
    /// from the signed-in user's sector (user.city.json).
    /// </summary>
    public sealed class CityScreens : IScreenStates
    {
        /// <summary>
        /// Each enumeration yields fresh ScreenOpening objects in the order written. Consumers that
        /// need a stable list should materialise it once rather than enumerate twice.
        /// </summary>
        public IEnumerable<ScreenOpening> Openings
        {
            // An iterator getter: nothing below runs until the caller iterates, and each entry is
            // produced as the iteration reaches its yield. A consumer that stops early never
            // builds the later entries.
            get
            {
                // A building tapped in the sector (FormManagerExtensions.OpenBuildingSync): the mine.
                yield return new ScreenOpening { Screen = FormType.BuildingInfoForm, State = () => new BuildingInfoContext.State(Building(2), 2) };
                // An empty slot tapped in the sector.
                yield return new ScreenOpening { Screen = FormType.BuildingShopForm, State = () => new BuildingShopContext.State { SlotId = 14 } };
                // The building info's "more information".
                yield return new ScreenOpening
                {
                    Screen = FormType.BuildingLevelsInfoForm,
                    State = () => new BuildingLevelsInfoContext.State { SceneObjectRef = Building(2), TitleText = BuildingFormatHelper.GetFormatedBuildingString(StaticData.GetObjectType(102)) }
                };
                // The research center tapped in the sector.
                yield return new ScreenOpening
                {
                    Screen = FormType.ScientificCenterForm,
                    State = () => new ScientificCenterContext.State { ScrollTop = true, TabToOpen = ScientificCenterContext.Tab.TechTree1 }
                };
                // A technology of the research center's tree.
                yield return new ScreenOpening { Screen = FormType.TechInfoForm, State = () => new TechInfoContext.State(201, true) };
                // The barracks' clicker.
                yield return new ScreenOpening { Screen = FormType.UnitShopForm, State = () => new UnitShopBaseContext.State(UnitShopBaseContext.Tab.Infantry) };
                // The unit a technology unlocks (FormManagerExtensions.OpenObjectInfoSync).
                yield return new ScreenOpening
                {
                    Screen = FormType.UnitInfoForm,
                    State = () => new UnitInfoContext.State(StaticData.GetObjectType(3), UnitInfoContext.UnitSource.NonBuyingSource, managerType: TroopsOwnerType.InventoryStorage)
                };
                // The command center tapped in the sector.
                yield return new ScreenOpening { Screen = FormType.CommandCenter, State = () => new CommandCenterContext.State() };
                // The command center's first category of troops in the sector.
                yield return new ScreenOpening
                {
                    Screen = FormType.TroopsInfo,
                    State = () => new TroopsInfoContext.State
                    {
                        FilterSettings = new TroopsFilterHelper.FilterSettings { TargetId = AppModel.UserId },
                        Filter = new TroopsFilterHelper.Filter { CategoryFilter = TroopsFilterCategories.AllFriendly, KindIdfilter = TroopsKindId.All },
                        TurnOnDropDownFilter = true
                    }
                };
                // The bunker's "send to the bunker".
                yield return new ScreenOpening
                {
                    Screen = FormType.TroopsSendingForm,
                    State = () => new TroopsSendingContext.State
                    {
                        FilterSettings = new TroopsFilterHelper.FilterSettings { TargetId = AppModel.UserId, OwnerId = AppModel.UserId, MapObjTypeId = MapObjectTypeId.UserOrLocation },
                        Filter = new TroopsFilterHelper.Filter { CategoryFilter = TroopsFilterCategories.ThisUserAll, KindIdfilter = TroopsKindId.All },
                        OrderId = TroopsOrderId.Bunker
                    }
                };
                // The bunker tapped in the sector.
                yield return new ScreenOpening { Screen = FormType.BunkerForm, State = () => new BunkerContext.State { TabToOpen = BunkerContext.Tab.TroopsInfo } };
                // The military hospital tapped in the sector.
                yield return new ScreenOpening { Screen = FormType.HospitalForm, State = () => new HospitalFormContext.State { Building = Building(7) } };
                // A conversion of the bioreactor.
                yield return new ScreenOpening
                {
                    Screen = PopupType.BioreactorConversionConfirmationPopup,
                    State = () => new MiniBankPurchaseConfirmationContext.State(StaticData.Current.ResourcesConversionData.ConversionJobTypes[0].InResources, () => new StartResourceConversionJobCmd(1, 1).Execute())
                };
            }
        }

        /// <summary>
        /// Looks up a building of the signed-in user's sector by its id and wraps it in a UserRef
        /// tied to the user it came from. It is called with 2 for the mine's info and levels
        /// screens and with 7 for the hospital. It runs only from inside the State lambdas, so the
        /// user is read at the moment a screen's state is requested.
        /// </summary>
        private static UserRef<SceneObject> Building(long id)
        {
            // The using scope disposes the user read handle as soon as the UserRef is built, even
            // when GetBuilding throws.
            using (var user = AppModel.ReadUser())
                return new UserRef<SceneObject>(user, user.Sector.GetBuilding(id));
        }
    }
}
