/*
 * Runs the command center form: a tab strip over the command center building plus troop and
 * garrison counters. The constructor builds one tab item per Tab value through CreateTabItem,
 * whose virtual factory methods a subclass can override. Changing tabs writes the index back into
 * the state, so the next Refresh reopens the same tab. Initialize requires a command center in the
 * user's sector and keeps a reference to it for the info tab. Refresh picks the tab to show and
 * recomputes the counters, and OnBackClick first steps past certain forms left behind this one.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Forms.BuildingInfo;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter.Locations;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter.MovingUnits;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter.TroopsInSector;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter.UnitsAtFront;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;

namespace Assets.Mobile.ViewModel.Base.Forms.CommandCenter
{
    public class CommandCenterContext : FormContext<CommandCenterContext.State>
    {
        public class State
        {
            public CommandCenterContext.Tab TabToOpen;

            /// <summary>
            /// A state built without arguments opens the Info tab.
            /// </summary>
            public State() : this(Tab.Info) { }
            public State(CommandCenterContext.Tab tabToOpen)
            {
                TabToOpen = tabToOpen;
            }
        }

        /// <summary>
        /// Set in Initialize and handed to the info tab, together with TitleText, whenever that tab
        /// activates.
        /// </summary>
        private UserRef<SceneObject> _objectRef;

        public readonly TabsContext Tabs;

        public readonly StringProperty CastleGarrisonCount = new StringProperty();
        public readonly StringProperty FrontGarrisonCount = new StringProperty();
        public readonly StringProperty MovingUnitsCount = new StringProperty();
        public readonly StringProperty LocationsGarrisonCount = new StringProperty();
        public readonly BoolProperty ShowSettlements = new BoolProperty();

        public CommandCenterContext()
        {
            // The items follow the enum's value order, so a tab's position equals its numeric Tab
            // value; Refresh relies on this when it sets Tabs.Index from a Tab.
            int[] all = (int[])System.Enum.GetValues(typeof(Tab));
            TabItem[] tabItems = new TabItem[all.Length];
            // An entry can be null; ProtectionAndResources gives null in this class.
            for (int i = 0; i < all.Length; i++)
                tabItems[i] = CreateTabItem(all[i]);
            Tabs = new TabsContext(tabItems);
            Tabs.OnTabIndexChange += OnTabIndexChange;
        }

        protected void OnTabIndexChange()
        {
            // Saving the choice lets the next Refresh restore the tab the user last picked.
            CurrentState.TabToOpen = (Tab)Tabs.Index;
        }

        protected override void Initialize(UserReadGuard user)
        {
            CheckEmptyState();
            SceneObject commandCenter = user.Sector.GetBuildingByType(SceneObjectTypeId.CommandCenter);

            // Without a command center in the sector, the form fails here rather than showing an
            // empty info tab.
            if (commandCenter == null)
                throw new NullReferenceException("commandCenter SceneObject not found");

            TitleText.Set(commandCenter.Type.Name);
            _objectRef = new UserRef<SceneObject>(user, commandCenter);
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Units.OnUnitStateChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            // The check applies only while the app model is active.
            if (AppModel.IsActive && StaticData.Current == null)
                throw new InvalidOperationException("Cannot init CommandCenter without StaticData");

            // When a quest targets the command center, the Info tab is forced and the saved tab is
            // ignored.
            Tab tabToOpen = QuestsUtils.CheckTargetBuilding(SceneObjectTypeId.CommandCenter)
                ? Tab.Info
                : CurrentState.TabToOpen;

            Tabs.Index = (int)tabToOpen;

            SetGarrisonsCount(user);
        }

        protected virtual TabItem GetInfoTab()
        {
            BuildingInfoTabContext context = new BuildingInfoTabContext(false);
            return new TabItem(context, () =>
            {
                context.Set(_objectRef, TitleText);
            });
        }

        protected virtual TabItem GetTroopsInSectorTab()
        {
            TroopsInSectorContext context = new TroopsInSectorContext();
            return new TabItem(context);
        }

        protected virtual TabItem GetUnitsAtFrontTab()
        {
            UnitsAtFrontContext context = new UnitsAtFrontContext();
            return new TabItem(context);
        }

        protected virtual TabItem GetMovingUnitsTab()
        {
            MovingUnitsContext context = new MovingUnitsContext();
            return new TabItem(context);
        }

        protected virtual TabItem GetSettlementsTab()
        {
            SettlementsContext context = new SettlementsContext();
            // Visibility is decided once, when the tab item is built, from the context's State
            // being non-zero. When it is false, activating the tab sends the user back to Info.
            ShowSettlements.Set(context.State != 0);

            return new TabItem(context, () =>
            {
                if (!ShowSettlements)
                    Tabs.Index = (int)Tab.Info;
            });
        }

        protected virtual TabItem GetProtectionAndResources()
        {
            // This class has no content for this tab, so its slot in the tab array is null.
            return null;
        }

        private static long GetGarrisonCount(UserReadGuard user, UnitFilterStateId state)
        {
            long count = 0;
            foreach (Unit unit in user.Units.GetUnits(UnitFilterTypeId.Troops, state, UnitFilterOwnerId.ThisUser, TroopsOrderId.All))
                count += unit.TroopsPayload.Troops.Capacity();
            return count;
        }

        private static long GetTradeCount(UserReadGuard user, UnitFilterStateId state)
        {
            return user.Units.GetUnits(UnitFilterTypeId.Trading, state, UnitFilterOwnerId.ThisUser, TroopsOrderId.All).Count;
        }

        private void SetGarrisonsCount(UserReadGuard user)
        {
            // Counts troops held in occupied locations, excluding alliance towers, by summing the
            // troop capacity of the unit stationed at each location.
            var foundLocations = user.Units.FindInOccupatedLocationUnits();
            var locations = foundLocations.Select(loc => loc.Key);
            if (user.Alliance.HasAlliance)
            {
                var towerIds = user.Alliance.Towers.OccupiedTowerIds;
                // A null tower list means nothing is excluded.
                if (towerIds != null)
                    locations = locations.Where(location => !towerIds.Contains(location));
            }
            long count = locations.Sum(locId => user.Units.FindInLocationUnit(locId).TroopsPayload.Troops.Capacity());
            // Unlike the other counters, this value is not passed through FormatHelper.
            LocationsGarrisonCount.Set(count);

            FrontGarrisonCount.Set(FormatHelper.FormatNumber(GetGarrisonCount(user, UnitFilterStateId.InOtherSector), 1000));

            // The castle figure adds the user's own troops, allied troops in the sector and troops
            // in the bunker.
            CastleGarrisonCount.Set(FormatHelper.FormatNumber(user.Troops.Get().Capacity() + user.Units.GetAllyTroopsInSectorAmount() + user.Units.GetTroopsInBunkerAmount(), 1000));

            // Counts moving units of any type and owner; a count of zero leaves the text empty.
            int movingCount = user.Units.GetUnits(UnitFilterTypeId.Any, UnitFilterStateId.Moving, UnitFilterOwnerId.Any, TroopsOrderId.All).Count;
            MovingUnitsCount.Set(movingCount <= 0 ? string.Empty : FormatHelper.FormatNumber(movingCount, 1000));
        }

        private static readonly FormType[] FormsToSkipOnBackClick = new[] { FormType.TroopsSendingForm, FormType.TroopsInfo };

        public override void OnBackClick()
        {
            // When the previous form is one of the listed types, it is removed and the back click
            // is retried on the next frame. A run of such forms is therefore cleared one per frame
            // before the normal back behaviour runs.
            foreach (FormType formType in FormsToSkipOnBackClick)
                if (AppViewModel.Forms.PreviousForm != null && AppViewModel.Forms.PreviousForm.Type == formType)
                {
                    AppViewModel.Forms.RemovePrevious();
                    AppViewModel.CallOnNextFrame(OnBackClick);
                    return;
                }
            base.OnBackClick();
        }

        protected TabItem CreateTabItem(int tab)
        {
            switch ((Tab)tab)
            {
                case Tab.Info:
                    return GetInfoTab();
                case Tab.TroopsInSector:
                    return GetTroopsInSectorTab();
                case Tab.UnitsAtFront:
                    return GetUnitsAtFrontTab();
                case Tab.MovingUnits:
                    return GetMovingUnitsTab();
                case Tab.Settlements:
                    return GetSettlementsTab();
                case Tab.ProtectionAndResources:
                    return GetProtectionAndResources();
            }
            // A value outside the enum gives a null item.
            return null;
        }

        public enum Tab
        {
            Info,
            TroopsInSector,
            UnitsAtFront,
            MovingUnits,
            Settlements,
            ProtectionAndResources
        }
    }
}
