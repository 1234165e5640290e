using Assets.Core.Model.Gameplay;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Military.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Military.Controls.MainScene.Sector;

namespace Assets.Mobile.ViewModel.Military.Controls.MainScene
{
    /// <summary>
    /// Builds the military main scene by giving the base a military sector and an auto-report
    /// opening context. It supplies the military global map and adds an academy invite context as a
    /// public field.
    /// </summary>
    public class MilitaryMainSceneContext : MainSceneContext
    {
	    public readonly MilitaryAutoAcademyInviteContext MilitaryAutoAcademyInvite = new MilitaryAutoAcademyInviteContext();
	    
        public MilitaryMainSceneContext()
            : base(new MilitarySectorContext(),autoReportOpeningContext:new AutoReportOpeningContext())
        {
        }

		/// <summary>
		/// Called by the base to obtain the map context, so the scene uses the military map.
		/// </summary>
		protected override BaseGlobalMapContext GetGlobalMapContext()
		{
			return new MilitaryGlobalMapContext();
		}
	}
}
