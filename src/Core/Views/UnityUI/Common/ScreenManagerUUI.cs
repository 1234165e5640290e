/*
 * Screen manager that installs the Unity UI view helper after the base constructor runs.
 */
using Assets.Core.Views.Base.Common;

namespace Assets.Core.Views.UnityUI.Common
{
    public class ScreenManagerUUI : ScreenManager
    {
        public ScreenManagerUUI() :base()
        {
            ViewHelper = new ScreenManagerHelperUUI();
        }

    }
}
