/*
 * Represents an empty spot on the global map where an alliance city can be placed. The spot gets
 * its position and key only through Set with a State and has nothing to refresh. Opening its menu
 * shows the placement popup for that position, but only for an alliance leader or for a user whose
 * alliance has a city and who holds city permissions.
 */
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;


namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Map
{
    public class GlobalMapAllianceCityPlaceContext : GlobalMapItemContext, IKeyAdapter, ISettableContext<GlobalMapAllianceCityPlaceContext.State>
    {
        public class State
        {
            public MapPos Position;
            public MapId UniqueKey;

            public State(MapPos position)
            {
                Position = position;
                // The key comes from the position's hash, so places at positions with equal hashes
                // share a key.
                UniqueKey = new MapId(position.GetHashCode());
            }
        }

        public GlobalMapAllianceCityPlaceContext()
        {
        }

        #region Implementation of IKeyAdapter

        public MapId Key { get; private set; }

        #endregion

        #region Implementation of ISettableContext<in State>

        public void Set(State state)
        {
            Position.Set(state.Position);
            Key = state.UniqueKey;
        }

        #endregion

        public override void OpenMenu()
        {
            if (HasPermissionsForOpen())
            {
                // The popup receives the position itself, because an empty place has no note to
                // pass.
                AppViewModel.Popups.Open(PopupType.GlobalMapAllianceCityPlacePopup, Position.GetPos());
            }
        }

        #region Implementation

        protected override void OnRefresh(UserReadGuard user)
        {
        }

        private static bool HasPermissionsForOpen()
        {
            // The using block disposes the user guard on both return paths.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (user.Alliance.IsAllianceLead)
                {
                    return true;
                }

                // Leaders pass without further checks. Everyone else needs both an existing
                // alliance city and city permissions.
                return user.Alliance.City.HasAllianceCity && user.Alliance.City.HasCityPermissions();
            }
        }

        #endregion
    }
}
