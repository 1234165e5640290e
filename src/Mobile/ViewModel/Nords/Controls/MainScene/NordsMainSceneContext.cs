/*
 * Main scene context built with the Nords sector and auto-report contexts. The second base
 * argument is passed as null.
 */
using Assets.Mobile.ViewModel.Base.Controls.MainScene;
using Assets.Mobile.ViewModel.Nords.Controls.MainScene.Sector;

namespace Assets.Mobile.ViewModel.Nords.Controls.MainScene
{
    public class NordsMainSceneContext : MainSceneContext
    {
        public NordsMainSceneContext() : base(new NordsSectorContext(), null, new NordsAutoReportOpeningContext())
        {
        }
    }
}
