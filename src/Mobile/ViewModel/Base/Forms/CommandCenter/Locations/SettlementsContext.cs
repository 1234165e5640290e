/*
 * Hosts the mines and dynamic mines tabs and picks which tab to show. The feature-flag state is
 * computed once in the constructor, and each Refresh maps it to a tab index, inspecting occupied
 * locations when both features are on. SetTabIndex lets callers switch tabs directly.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;

namespace Assets.Mobile.ViewModel.Base.Forms.CommandCenter.Locations
{
    public class SettlementsContext : Assets.Core.ViewModel.Common.Contextes.RefreshableContext
    {
        public enum States
        {
            BothDisabled,
            BothEnabled,
            LocationOnly,
            DynamicMineOnly
        }

        /// <summary>
        /// Values double as tab indices and match the order the tabs are created in the
        /// constructor: Mines is 0, DynamicMines is 1.
        /// </summary>
        public enum Tab
        {
            Mines,
            DynamicMines
        }

        public readonly TabsContext Tabs;

        public readonly IntProperty State = new IntProperty();

        public SettlementsContext()
        {
            Tabs = new TabsContext(
                new MinesContext(),
                new DynamicMinesContext());

            State.Set((int) GetState());
        }

        private static States GetState()
        {
            var result = States.BothDisabled;

            if (AppModel.Settings.Features.ResourceMinesEnabled) {
                result = States.LocationOnly;
            }

            if (AppModel.Settings.Features.DynamicMines.Enabled) {
                // Dynamic mines on after resource mines on gives BothEnabled; dynamic mines alone
                // give DynamicMineOnly.
                result = result == States.LocationOnly ? States.BothEnabled : States.DynamicMineOnly;
            }

            return result;
        }

        protected override void Refresh(UserReadGuard user)
        {
            Tabs.Index = (int)GetTabToOpen(user);
        }

        private Tab GetTabToOpen(UserReadGuard user)
        {
            var state = (States)State.Value;

            switch (state)
            {
                case States.DynamicMineOnly:
                    return Tab.DynamicMines;

                case States.LocationOnly:
                    return Tab.Mines;
                
                // The default is DynamicMines; the first occupied dynamic mine returns it at once,
                // otherwise any occupied plain mine switches to Mines. Example: units on a plain
                // mine and a dynamic mine open DynamicMines; units only on plain mines open Mines;
                // units on no mine open DynamicMines.
                case States.BothEnabled:
                    var defaultTab = Tab.DynamicMines;
                    var occupiedLocations = user.Units.FindInOccupatedLocationUnits();
                    foreach (var pair in occupiedLocations)
                    {
                        if (!pair.Value.TargetIsLocation) 
                            continue;

                        var location = user.Locations[pair.Key];
                        if (location == null || !location.IsMine) 
                            continue;

                        if (location.IsDinamicMine)
                            return Tab.DynamicMines;
                        
                        defaultTab = Tab.Mines;
                    }
                    return defaultTab;
                
                default:
                    return Tab.Mines;
            }
        }

        public void SetTabIndex(int index)
        {
            Tabs.Index = index;
        }
    }
}
