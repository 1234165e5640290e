/*
 * Main scene view whose context is a NordsMainSceneContext.
 */
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;
using Assets.Mobile.ViewModel.Nords.Controls.MainScene;
using Assets.Mobile.Views.Base.Controls.MainScene;
using UnityEngine;

namespace Assets.Mobile.Views.Nords.Controls.MainScene
{
    public class NordsMainSceneView : MainSceneView
    {
        protected override MainSceneContext GetContext()
        {
            // A new context object is made on every call.
            return new NordsMainSceneContext();
        }
    }
}
