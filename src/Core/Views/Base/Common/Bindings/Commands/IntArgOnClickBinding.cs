/*
 * A click binding that passes its serialized int Argument to the command on every click.
 */
using UnityEngine;
using Assets.Core.Dependencies.Utility;

namespace Assets.Core.Views.Base.Common.Bindings.Commands
{
    public class IntArgOnClickBinding : OnClickBinding
    {
        public int Argument;

        protected override void OnClick()
        {
            InvokeCommandWithArgs(Argument);
        }
    }
}
