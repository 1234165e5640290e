/*
 * Backs the sector's shortcut buttons. It shows troop totals for the command center and bunker,
 * the gate defence value, a hospital loss count, and visibility flags for the hospital and
 * research buttons. Subscribe lists the model events that trigger Refresh, and Refresh recomputes
 * every value from the user read guard. The click handlers open forms directly, or open a building
 * found by a fixed type id through GetSceneObject.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter;
using Assets.Mobile.ViewModel.Base.Forms.ScientificCenter;
using System.Linq;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector
{
    public class SectorClickersContext : RefreshableContext
    {
        /// <summary>
        /// Building type ids passed to GetSceneObject by the bunker, gates and embassy click
        /// handlers.
        /// </summary>
        private const int BunkerTypeId = 150;
        private const int GatesTypeId = 202;
        private const int EmbassyTypeId = 101;

        public readonly StringProperty BunkerValue = new StringProperty();
        public readonly StringProperty GatesValue = new StringProperty();
        public readonly StringProperty CommandCenterValue = new StringProperty();
        public readonly StringProperty HospitalValue = new StringProperty();
        public readonly BoolProperty HospitalIndicator = new BoolProperty();
        public readonly BoolProperty ResearchClickerVisible = new BoolProperty();
        public readonly BoolProperty HospitalClickerVisibility = new BoolProperty();
        protected override void Subscribe( UserReadGuard user )
        {
            Subscriber.Enable<Unit>( user.Units.OnUnitAdded );
            Subscriber.Enable<Unit>( user.Units.OnUnitRemoved );
            Subscriber.Enable<Unit>( user.Units.OnUnitStateChanged );
            Subscriber.Enable( user.Troops.OnLossesChanged );
            Subscriber.Enable<SceneObject>( user.Technologies.OnChanged );
            // Added or removed buildings trigger a refresh only if they have a level above zero
            // and that level's info carries DefenceBonusPoints, since only these can change
            // GatesValue.
            Subscriber.Enable<SceneObject>( user.Sector.OnBuildingsAdded, so => so.Level > 0 && so.Type.BuildingInfo.GetLevelInfo( so.Level ).DefenceBonusPoints != null);
            Subscriber.Enable<SceneObject>( user.Sector.OnBuildingsRemoved, so => so.Level > 0 && so.Type.BuildingInfo.GetLevelInfo( so.Level ).DefenceBonusPoints != null );
        }

        protected override void Refresh(UserReadGuard user)
        {
            // The command center shows the sum of allied troops in the sector and the capacity of
            // the user's own troops.
            CommandCenterValue.Set(user.Units.GetAllyTroopsInSectorAmount() + user.Troops.Get().Capacity());
            BunkerValue.Set(user.Units.GetTroopsInBunkerAmount());
            
            GatesValue.Set( user.Sector.GetSectorDefence() );

            long losses = user.Troops.GetTotalTroopsLossesCount();
            // A count of zero is shown as null, so the view can show nothing instead of "0".
            if (losses > 0)
                HospitalValue.Set(losses);
            else
                HospitalValue.Set(null);

            // A null FreeLosses means no hospital slot. The && below short-circuits, so Count is
            // never read on null, and both flags end up false.
            var isHospitalSlotAvailable = user.Troops.FreeLosses != null;
            HospitalIndicator.Set(isHospitalSlotAvailable);
            HospitalClickerVisibility.Set( isHospitalSlotAvailable &&  user.Troops.FreeLosses.Count > 0);
            // The research button shows only when nothing is being researched and something is
            // still left to research.
            ResearchClickerVisible.Set(!user.Technologies.IsTechnologyInProgress()
                                       && !user.Technologies.AllTechnologiesResearched);
        }
        
        public void OnBunkerClick()
        {
            AppViewModel.Forms.OpenBuilding(GetSceneObject(BunkerTypeId));
        }

        public void OnGatesClick()
        {
            AppViewModel.Forms.OpenBuilding(GetSceneObject(GatesTypeId));
        }

        public void OnCommandCenterClick()
        {
            AppViewModel.Forms.Open(FormType.CommandCenter, new CommandCenterContext.State { TabToOpen = CommandCenterContext.Tab.TroopsInSector });
        }

        public void OnHospitalClick()
        {
            AppViewModel.Forms.Open(FormType.HospitalForm, null);
        }

        public void OnResearchCenterClick()
        {
            AppViewModel.Forms.Open(FormType.ScientificCenterForm, new ScientificCenterContext.State { TabToOpen = ScientificCenterContext.Tab.TechTree1 });
        }

        public void OnEmbassyClick()
        {
            AppViewModel.Forms.OpenBuilding(GetSceneObject( EmbassyTypeId));
        }

        /// <summary>
        /// Opens its own read guard because it is called from click handlers outside Refresh. It
        /// takes the first building of the type that GetSceneObject returns for the argument 1, and
        /// First throws if there is none. The guard is disposed before the reference is returned.
        /// </summary>
        private UserRef<SceneObject> GetSceneObject( int typeId)
        {
            var result = new UserRef<SceneObject>();
            using ( var user = AppModel.ReadUser())
            {
                result.Set(user, user.Sector.GetBuildings(typeId, 1).First());
            }
            return result;
        }

    }
}
