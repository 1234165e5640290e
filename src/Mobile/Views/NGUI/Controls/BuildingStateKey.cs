/*
 * A serializable state key for building states, used as the key type of the building animation
 * state setter.
 */
namespace Assets.Mobile.Views.NGUI.Controls
{
    using System;

    using Assets.Core.Views.Base.Common.Animations;
    using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings;

    using UnityEngine;

    [Serializable]
    public class BuildingStateKey : StateKey<SectorBuildingInfoContext.BuildingState>
    {
    }
}
