/*
 * Animation state setter for building states keyed by BuildingStateKey; it adds no members and
 * offers the generic setter through IBuildingAnimationStateSetter.
 */
namespace Assets.Mobile.Views.NGUI.Controls
{
    using Assets.Core.Views.Base.Common.Animations;
    using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings;
    using Assets.Mobile.Views.Base.Controls.MainScene.Sector.Building;

    using UnityEngine;

    using BuildingState = Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings.SectorBuildingInfoContext.BuildingState;

    public class BuildingStateSetter : AnimationStateSetter<BuildingState, BuildingStateKey>, IBuildingAnimationStateSetter
    {
        
    }
}
