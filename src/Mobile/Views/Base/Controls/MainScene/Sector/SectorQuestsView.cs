/*
 * Declares a view bound to SectorQuestsContext that adds nothing to the BaseView behaviour it
 * inherits.
 */
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Animations;
using Assets.Core.Views.Base.Common.Buttons;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.MainScene.Sector {
  public class SectorQuestsView : BaseView<SectorQuestsContext>
  {
  }
}
