/*
 * Routes IClick.Click to a virtual OnClick that invokes the command with no arguments; subclasses
 * override OnClick to pass an argument.
 */
using UnityEngine;
using Assets.Core.Dependencies.Utility;

namespace Assets.Core.Views.Base.Common.Bindings.Commands
{
    [AddComponentMenu("Bindings/OnClick Binding")]
    public class OnClickBinding : Core.CommandBinding, IClick
    {
        void IClick.Click()
        {
            OnClick();
        }

        protected virtual void OnClick()
        {
            InvokeCommand();
        }
    }
}
