/*
 * Declares a view bound to QuestButtonContext that adds nothing to the BaseView behaviour it
 * inherits.
 */
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Buttons;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Animations;
using Assets.Core.Views.Base.Common.Buttons;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.MainScene
{
  public class QuestsButtonView : BaseView<QuestButtonContext>
  {
  }
}
