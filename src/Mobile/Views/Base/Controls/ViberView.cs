/*
 * A BaseView bound to ViberContext with no added behaviour; with no access modifier it is internal
 * to its assembly.
 */
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Controls;
using UnityEngine;
using Assets.Mobile.ViewModel.Base.Forms.Virality;

namespace Assets.Mobile.Views.Base.Controls
{
    class ViberView : BaseView<ViberContext>
    {
    }
}
