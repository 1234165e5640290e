/*
 * Base component that exposes a context. Enabling and disabling are forwarded to the context only
 * when HoldsContext is true, which is the default, and a context is set, so subclasses can
 * override HoldsContext to opt out.
 */
using Assets.Core.ViewModel.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Bindings.Core
{
	public abstract class DataContext : MonoBehaviour
	{
		public IContext Context { get; protected set; }

		public bool ContextEnabled { get { return Context != null && Context.Enabled; } }

		public virtual bool HoldsContext { get { return true; } }

		protected virtual void EnableContext() {
			if (HoldsContext && Context != null) {
				Context.Enable();
			}
		}

		protected void DisableContext()
		{
			if (HoldsContext && Context != null) {
				Context.Disable();
			}
		}
	}
}
