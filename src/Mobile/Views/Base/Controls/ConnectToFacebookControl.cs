/*
 * A view bound to a ConnectToFacebookControlContext, with no behaviour of its own.
 */
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.Virality;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls
{
    public class ConnectToFacebookControl:BaseView<ConnectToFacebookControlContext>
    {
    }
}
