/*
 * Runs the open, disable and close steps for single forms, with optional animation. Each operation
 * locks clicks and then asks OpenAnimation or CloseAnimation to animate. The operation's finish
 * handler runs either from the animation callback or at once when no animation applies. The finish
 * handler unlocks clicks, does the form work and then calls the caller's callback. The animation
 * controller is looked up lazily on the Forms layer and dropped when a scene unloads.
 */
using System;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;

namespace Assets.Core.Views.Base.Common.Navigation
{
    public class FormControllerImpl : FormsController
    {
        /// <summary>
        /// Cached animation controller. It is null until first use and again after each scene
        /// unload, so a new scene's controller is fetched.
        /// </summary>
        private IAnimationFormController _fac;

        public FormControllerImpl(LayerManager layers) : base(layers)
        {
            AppViewModel.OnSceneUnloading += () => _fac = null;
        }

        /// <summary>
        /// When FetchFAC finds nothing, the field stays null and the layer is searched again on
        /// every access.
        /// </summary>
        private IAnimationFormController Controller { get { return _fac ?? (_fac = FetchFAC()); } }

        protected override void SetLockClick(bool value)
        {
            if (EnableFormAnimation && Controller != null)
            {
                // Locking is passed on as inverted click activity: true deactivates clicks.
                // Without animation enabled or a controller, the call does nothing.
                Controller.SetClickActive(!value);
            }
        }

        public void OpenForm(IForm form, FormOpenMethod method, object state, Action onFinished = null)
        {
            SetLockClick(true);
            // The form receives its state before any animation starts, so it is already filled
            // when it appears.
            form.Open(state);
            var mOnFinished = new Action(() => OnOpenFinished(onFinished));

            // False means no animation took the callback, so it runs here; otherwise clicks would
            // stay locked and onFinished would never fire.
            var hasAnimation = OpenAnimation(form, method, mOnFinished);
            if (!hasAnimation)
            {
                mOnFinished();
            }
        }

        public void DisableForm(IForm form, FormOpenMethod method, Action onFinished = null)
        {
            SetLockClick(true);
            // Disabling leaves the form instance in place; only CloseForm also calls form.Close.
            var mOnFinished = new Action(() => OnDisableFinished(form, onFinished));

            var hasAnimation = CloseAnimation(form, method, mOnFinished);
            if (!hasAnimation)
            {
                mOnFinished();
            }
        }

        public void CloseForm(IForm form, FormOpenMethod method, Action onFinished = null)
        {
            SetLockClick(true);
            var mOnFinished = new Action(() => OnCloseFinished(form, onFinished));

            var hasAnimation = CloseAnimation(form, method, mOnFinished);
            if (!hasAnimation)
            {
                mOnFinished();
            }
        }

        /// <summary>
        /// Returns true only when animation is enabled, a controller exists and the form is an
        /// IAnimatedForm with UseAnimation set. In that case the controller owns onFinished,
        /// wrapped so the form's animating state is reset first.
        /// </summary>
        private bool OpenAnimation(IFormState form, FormOpenMethod method, Action onFinished = null)
        {
            if (!EnableFormAnimation || Controller == null)
            {
                return false;
            }
            var animatedForm = form as IAnimatedForm;
            if (animatedForm == null || !animatedForm.UseAnimation)
            {
                return false;
            }
            Controller.AnimateOpenForm(animatedForm, method, () => OnAnimOpenFinished(animatedForm, onFinished));
            OnAnimOpenStarted(animatedForm);
            return true;
        }

        private bool CloseAnimation(IFormState form, FormOpenMethod method, Action onFinished = null)
        {
            // A form that is not opened is never animated out, so closing or disabling it finishes
            // at once.
            if (!form.IsOpened || !EnableFormAnimation || Controller == null)
            {
                return false;
            }
            var animatedForm = form as IAnimatedForm;
            if (animatedForm == null || !animatedForm.UseAnimation)
            {
                return false;
            }
            Controller.AnimateCloseForm(animatedForm, method, () => OnAnimCloseFinished(animatedForm, onFinished));
            OnAnimCloseStarted(animatedForm);
            return true;
        }

        private void OnOpenFinished(Action onOpened = null)
        {
            SetLockClick(false);
            // Once a form is open, the layers below Forms are hidden. FormManager.CloseChain shows
            // them again.
            Layers.HideLower(LayerId.Forms);

            if (onOpened != null)
            {
                onOpened();
            }
        }

        private void OnDisableFinished(IForm form, Action onDisabled = null)
        {
            if (form != null)
            {
                form.Disable();
            }
            SetLockClick(false);

            if (onDisabled != null)
            {
                onDisabled();
            }
        }

        private void OnCloseFinished(IForm form, Action onClosed = null)
        {
            // The inner call gets no callback, so onClosed runs only once, after Close.
            OnDisableFinished(form);

            if (form != null)
            {
                form.Close();
            }

            if (onClosed != null)
            {
                onClosed();
            }
        }

        private IAnimationFormController FetchFAC()
        {
            var result = Layers.GetChildComponent(LayerId.Forms, typeof(IAnimationFormController)) as IAnimationFormController;
            return result;
        }
    }
}
