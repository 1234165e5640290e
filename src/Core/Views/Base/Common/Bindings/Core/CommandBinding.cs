/*
 * On Bind, FindCommand resolves Path to a delegate, and Unbind drops it. Invocation is late-bound
 * through DynamicInvoke, and calls made while unbound do nothing.
 */
using System;

namespace Assets.Core.Views.Base.Common.Bindings.Core
{
	public class CommandBinding : Binding
	{
		private Delegate _command;

		protected bool Binded { get { return _command != null; } }

		protected override void Unbind()
		{
			_command = null;
		}

		protected override void Bind()
		{
			_command = FindCommand(Path);
		}

		public void InvokeCommand() {
			if (_command != null) {
				_command.DynamicInvoke();
			}
		}

		public void InvokeCommandWithArgs(params object[] values) {
			if (_command != null) {
				_command.DynamicInvoke(values);
			}
		}
	}
}
