/*
 * Decides which ambient sector sounds may play. Refresh runs when a building finishes. It turns
 * FarmSoundEnabled on when GetBuildings with the greenhouse type id and the argument 2 returns any
 * building, and off otherwise. TownSoundEnabled starts true and is not changed here.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Commands;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using Assets.Core.Views.Base.Common.Bindings;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Core.Views.Base.Common.Rendering;
using UnityEngine;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static.Data;
using System.Linq;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector
{
    public class SectorSoundContext : RefreshableContext
    {
        #region Data

        private const int GreenhouseTypeId = 106;

        /// <summary>
        /// Both flags start true, so sounds are allowed before the first refresh.
        /// </summary>
        public readonly BoolProperty FarmSoundEnabled = new BoolProperty(true);
        public readonly BoolProperty TownSoundEnabled = new BoolProperty(true);

        #endregion

        #region Initialization

        protected override void Subscribe( UserReadGuard user )
        {
            Subscriber.Enable<SceneObject>( user.Sector.OnBuildingFinished );
        }

        protected override void Refresh( UserReadGuard user )
        {
            // FirstOrDefault is used only as an existence check on the returned buildings.
            FarmSoundEnabled.Set( user.Sector.GetBuildings( GreenhouseTypeId, 2 ).FirstOrDefault() != null );
        }

        #endregion
    }
}
