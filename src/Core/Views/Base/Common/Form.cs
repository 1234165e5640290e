/*
 * Base view for forms that are opened and closed by a controller. Open marks the form opened,
 * passes the state to a context that accepts one, activates the object or enables its context, and
 * then enables it gently through an IGentlyDisabler. Close goes through Disable and then OnClosed.
 * Animation start and end are relayed to the other IAnimationFormHandler components in the
 * children. A static FormViewHelperUUI handles side layout and adds disablers.
 */
using System;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.Views.Base.Common.Animations;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.Views.UnityUI.Common;

namespace Assets.Core.Views.Base.Common
{
	using System.Collections.Generic;

	using Model;

	using UnityEngine;

	public abstract class Form<TContext> : BaseView<TContext>, IAnimatedFormView where TContext : FormContext, new()
	{
		static Form()
		{
			InitHeplers();
		}

		public abstract FormType Type { get; }

		void IForm.Open(object state)
		{
			// A second Open while the form is open does nothing and keeps the earlier state.
			if (IsOpened)
			{
				return;
			}
			IsOpened = true;

			var stateContext = Context as IFormContextWithState;
			if (stateContext != null)
			{
				stateContext.RawState = state;
			}

			if (gameObject.activeSelf)
			{
				EnableContext();
			}
			else
			{
				gameObject.SetActive(true);
			}

			// Whether a missing disabler gets added follows FormsController.EnableFormAnimation;
			// without a disabler, Disable simply deactivates the object.
			var gentlyDisabler = GetGentlyDisabler(true, FormsController.EnableFormAnimation);
			if (gentlyDisabler != null)
			{
				gentlyDisabler.EnableGently();
			}

			OnOpened();
		}

		void IForm.Close()
		{
			Disable();
			OnClosed();
		}

		FormAnimationStates IAnimatedForm.AnimatingState { get; set; }

		void IAnimatedFormView.SetSides(Vector2 position, Vector2 size)
		{
			FormViewHelper.SetSides(gameObject, position, size);
		}

		private IEnumerable<IAnimationFormHandler> _animationHandlers;

		void IAnimationFormHandler.StartAnimation()
		{
			// The handlers found here are reused by EndAnimation, so EndAnimation must come after
			// StartAnimation.
			_animationHandlers = gameObject.GetComponentsInChildren<IAnimationFormHandler>();
			foreach (IAnimationFormHandler handler in _animationHandlers)
			{
				// Equals(null) catches destroyed Unity components behind the interface; skipping
				// this form avoids recursing, because the search includes the form's own
				// components.
				if (handler == null || handler.Equals(null) || handler.Equals(this))
				{
					continue;
				}
				handler.StartAnimation();
			}
			OnAnimationStarted();
		}

		void IAnimationFormHandler.EndAnimation()
		{
			foreach (IAnimationFormHandler handler in _animationHandlers)
			{
				if (handler == null || handler.Equals(null) || handler.Equals(this))
				{
					continue;
				}
				handler.EndAnimation();
			}
			OnAnimationEnded();
		}

		public bool IsOpened { get; private set; }

		public virtual bool UseAnimation { get { return true; } }

		public object CurrentContextState
		{
			get
			{
				var stateContext = Context as IFormContextWithState;
				return stateContext != null ? stateContext.RawState : null;
			}
		}

		public void Disable()
		{
			if (!IsOpened)
			{
				return;
			}
			IsOpened = false;

			// With a disabler, the context is disabled and the object is gently disabled but left
			// active; without one, the object is deactivated.
			var gentlyDisabler = GetGentlyDisabler(true, FormsController.EnableFormAnimation);
			if (gentlyDisabler != null)
			{
				DisableContext();
				gentlyDisabler.DisableGently();
			}
			else
			{
				gameObject.SetActive(false);
			}
		}

		protected virtual void OnOpened()
		{
			//do nothing
		}

		protected virtual void OnClosed()
		{
			//do nothing
		}

		protected virtual void OnAnimationStarted()
		{
			//do nothing
		}

		protected virtual void OnAnimationEnded()
		{
			//do nothing
		}

		/// <summary>
		/// Sealed and empty, so subclasses react through OnOpened and OnClosed instead.
		/// </summary>
		protected sealed override void OnEnabled()
		{

		}

		protected sealed override void OnDisabled()
		{

		}

		protected sealed override void EnableContext()
		{
			// The context is enabled only for an opened form, or whenever AppModel.IsActive is
			// false.
			if (IsOpened || !AppModel.IsActive)
			{
				base.EnableContext();
			}
		}

		private IGentlyDisabler _gentlyDisabler;

		private IGentlyDisabler GetGentlyDisabler(bool cached, bool addIfMissing = false)
		{
			// With cached set, the stored disabler is reused; otherwise GetComponent is queried
			// again.
			if (cached && _gentlyDisabler != null)
			{
				return _gentlyDisabler;
			}

			_gentlyDisabler = GetComponent<IGentlyDisabler>();

			if (_gentlyDisabler == null)
			{
				if (addIfMissing)
				{
					_gentlyDisabler = FormViewHelper.AddGentlyDisabler(gameObject);
				}
			}

			return _gentlyDisabler;
		}

		/// <summary>
		/// Static members exist per closed generic type, so each Form&lt;TContext&gt; gets its own
		/// helper from its static constructor.
		/// </summary>
		private static IFormViewHelper FormViewHelper { get; set; }

		private static void InitHeplers()
		{
			FormViewHelper = new FormViewHelperUUI();
		}
	}
}
