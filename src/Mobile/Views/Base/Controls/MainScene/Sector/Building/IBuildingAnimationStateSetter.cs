using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings;

namespace Assets.Mobile.Views.Base.Controls.MainScene.Sector.Building
{
    public interface IBuildingAnimationStateSetter
    {
        /// <summary>
        /// SetState is the immediate counterpart of SetStateDeferred below.
        /// </summary>
        void SetState(SectorBuildingInfoContext.BuildingState state);
        void SetStateDeferred(SectorBuildingInfoContext.BuildingState state); //some behavior requires as to run delayed, call it on show\hide and so on...
    }
}
