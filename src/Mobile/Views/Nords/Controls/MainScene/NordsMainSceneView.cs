using Assets.Core.Model.Base.Interfaces;
using Assets.Core.Model.Data.ClassesInfo;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Controls;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;
using Assets.Mobile.ViewModel.Nords.Controls.MainScene;
using Assets.Mobile.Views.Base.Common.Enums;
using Assets.Mobile.Views.Base.Controls.MainScene;
using Assets.Mobile.Views.NGUI.Controls.Tooltips;
using Assets.Mobile.Views.NGUI.Controls.Trainings;
using UnityEngine;

namespace Assets.Mobile.Views.Nords.Controls.MainScene
{
    /// <summary>
    /// Main scene view that gives the scene its own NordsMainSceneContext instead of the base
    /// context.
    /// </summary>
    public class NordsMainSceneView : MainSceneView
    {
        protected override MainSceneContext GetContext()
        {
            return new NordsMainSceneContext();
        }
    }
}
