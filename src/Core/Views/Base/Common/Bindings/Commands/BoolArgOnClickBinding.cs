/*
 * A click binding that sends its serialized bool Argument with the command.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Bindings.Commands
{
    public class BoolArgOnClickBinding : OnClickBinding
    {
        public bool Argument;

        protected override void OnClick ()
        {
            InvokeCommandWithArgs(Argument);
        }
    }
}
