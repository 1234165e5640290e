/*
 * Drives a tabbed emitter info form for one location. The constructor builds the five tabs in the
 * order of the Tab enum and writes every tab change back into the state. OnEnabled hooks the info
 * tab's change event and gives the antigen tab its location. Refresh checks static data, selects
 * the saved tab, sets the title from the location name and tower level, then calls Initialize to
 * hand the location to the other tabs. When the info tab reports a change, the title is rebuilt
 * from freshly read user data.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Mobile.ViewModel.Base.Forms.Emitters;
using Assets.Mobile.ViewModel.Base.Forms.Emitters.EmitterConversion;
using Assets.Mobile.ViewModel.Base.Forms.Emitters.EmitterUnits;
using Assets.Core.Model.Common.Localization;

namespace Assets.Mobile.ViewModel.Military.Forms.Emitters
{
    public class MilitaryEmitterInfoContext : FormContext<MilitaryEmitterInfoContext.State>
    {
        public class State
        {
            public Tab TabToOpen;
            public UserRef<Location> LocationRef;
        }
        /// <summary>
        /// The values are indexes into the tab array built in the constructor, so reordering either
        /// one breaks the mapping. Elixir selects the SendAntigen tab.
        /// </summary>
        public enum Tab
        {
            Info = 0,
            Units = 1,
            Conversion = 2,
            Elixir = 3,
            History = 4
        }

        public readonly TabsContext Tabs;
        public readonly MilitaryEmitterInfoTabContext EmitterInfo = new MilitaryEmitterInfoTabContext();
        public readonly EmitterGarrisonNoLimitsContext EmitterGarrison = new EmitterGarrisonNoLimitsContext();
        public readonly EmitterConversionTabContext EmitterConversion = new EmitterConversionTabContext();
        public readonly SendAntigenContext SendAntigen = new SendAntigenContext();
        public readonly EmitterHistoryTabContext EmitterHistory = new EmitterHistoryTabContext();
        public readonly BoolProperty DefenderLimitEnabled = new BoolProperty();
        public MilitaryEmitterInfoContext()
        {
            Tabs = new TabsContext(new IContext[] { EmitterInfo, EmitterGarrison, EmitterConversion, SendAntigen, EmitterHistory });
            // Every index change is stored in the state, so the next Refresh restores the tab the
            // user last chose.
            Tabs.OnTabIndexChange += SaveCurrentTabIndex;
        }

        protected override void Initialize(UserReadGuard user)
        {
            EmitterInfo.Set(CurrentState.LocationRef);
            EmitterGarrison.Set(CurrentState.LocationRef);
            EmitterConversion.Set(CurrentState.LocationRef);
            EmitterHistory.Set(CurrentState.LocationRef, EmitterHistoryTabContext.Tab.ResourcesTransfering);
        }
        protected override void OnEnabled()
        {
            // Paired with the unsubscribe in OnDisabled, so a disabled form does not rebuild its
            // title.
            EmitterInfo.OnEmmiterInfoChanged += OnUpdateEmmiterInfo;
            // The antigen tab is enabled and refreshed ahead of Initialize: it gets its tower here.
            SendAntigen.CurrentState = new SendAntigenContext.State()
            {
                LocationRef = CurrentState.LocationRef
            };
        }
        protected override void OnDisabled()
        {
            EmitterInfo.OnEmmiterInfoChanged -= OnUpdateEmmiterInfo;
        }

        protected override void Refresh(UserReadGuard user)
        {
            // The check applies only while the app is active. Otherwise a missing StaticData is
            // tolerated.
            if (AppModel.IsActive && StaticData.Current == null)
            {
                throw new System.InvalidOperationException("Cannot init UntiShop without StaticData");
            }

            // Without a location, the tab, title and tab states are all left untouched.
            if (CurrentState.LocationRef.IsNull)
            {
                return;
            }

            CheckEmptyState();
            // The saved tab is reapplied on every refresh.
            Tabs.Index = (int)CurrentState.TabToOpen;
            UpdateEmmiterInfo(user);

            DefenderLimitEnabled.Set(AppModel.Settings.Features.Towers.DefenderLimitEnabled);
            // Initialize runs at the end of each refresh, so every tab receives the current
            // location again after the title is set.
            Initialize(user);
        }

        private void SaveCurrentTabIndex()
        {
            if (Tabs == null)
            {
                return;
            }
            CurrentState.TabToOpen = (Tab)Tabs.Index;
        }

        private void UpdateEmmiterInfo(UserReadGuard user)
        {
            // The location is assumed to resolve and to have tower data. The title is the location
            // name, a space, then the localized level header filled with the tower level.
            LocationGameData gameData = CurrentState.LocationRef.Get(user).GameData;
            TitleText.Set(string.Format("{0} {1}",
                gameData.Name,
                Localizer.Instance.Localize("forms-emitterInfo-header-level", gameData.TowerData.Level)));
        }

        private void OnUpdateEmmiterInfo()
        {
            // The event carries no user, so the handler opens its own read guard and disposes it
            // after updating the title.
            using (UserReadGuard user = AppModel.ReadUserOrUseCurrent())
            {
                UpdateEmmiterInfo(user);
            }
        }
    }
}
