/*
 * Abstract base for sector scene view models. It owns the sound and clickers child contexts and an
 * AnimationEnabled flag. It declares what each concrete sector must supply: finding a building
 * context by scene object id or slot id, listing all building contexts, moving to a building or
 * slot, hiding selectors, and reacting when a sector move starts or finishes.
 */
using System.Collections.Generic;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Commands;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Views.Base.Common.Bindings;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Core.Views.Base.Common.Rendering;
using UnityEngine;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector
{
    public abstract class SectorContext : RefreshableContext
    {
        public readonly SectorSoundContext SectorSound = new SectorSoundContext();
        public readonly SectorClickersContext Clickers = new SectorClickersContext();

        public readonly BoolProperty AnimationEnabled = new BoolProperty();
        protected abstract SectorBuildingContext GetTargetBuildingBySceneObject(long soId);
        protected abstract SectorBuildingContext GetTargetBuildingBySlot(int slotId);
        protected abstract IEnumerable<SectorBuildingContext> GetBuildings();

		public abstract void MoveToBuilding( long soId );
        public abstract void MoveToSlot( int slotId );
        public abstract void OnSectorMoveFinished();
        public abstract void OnSectorMoveStarted();
        public abstract void HideAllSelectors();
        
        protected override void Initialize( UserReadGuard user )
        {            
            // AnimationEnabled is set from settings here in Initialize only.
            AnimationEnabled.Set( GetAnimationState() );
        }

       protected bool GetAnimationState()
       {
            // Any setting other than Disabled counts as enabled.
            return AppModel.Settings.AnimationEnabled != SettingState.Disabled;
       }
     
    }
}
