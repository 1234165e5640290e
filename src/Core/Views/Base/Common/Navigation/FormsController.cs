/*
 * Base for form controllers that tracks form animation. Subclasses call the OnAnim*Started and
 * OnAnim*Finished pairs. These set each form's AnimatingState, switch the shared Animating flag
 * and raise AnimationStarted or AnimationEnded. FormManager reads Animating to drop back and close
 * requests while a form animates.
 */
using System;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;

namespace Assets.Core.Views.Base.Common.Navigation
{
    public abstract class FormsController
    {
        /// <summary>
        /// Static and off by default. While it is false, FormControllerImpl skips both animation
        /// and click locking, so Animating stays false.
        /// </summary>
        public static bool EnableFormAnimation = false;

        public event Action<IAnimatedForm> AnimationStarted;
        public event Action<IAnimatedForm> AnimationEnded;
        protected readonly LayerManager Layers;

        protected abstract void SetLockClick(bool value);

        private readonly BoolProperty _animating = new BoolProperty();

        public ReadProperty<bool> Animating { get { return _animating; } }

        protected FormsController(LayerManager layers)
        {
            Layers = layers;
        }

        protected void OnAnimOpenStarted(IAnimatedForm form)
        {
            form.AnimatingState = FormAnimationStates.Opening;
            OnStartAnimation(form);
        }

        /// <summary>
        /// The caller's callback runs before OnEndAnimation. Code inside it still sees Animating as
        /// true, and AnimationEnded fires after it.
        /// </summary>
        protected void OnAnimOpenFinished(IAnimatedForm form, Action onFinished)
        {
            form.AnimatingState = FormAnimationStates.None;
            if (onFinished != null)
            {
                onFinished();
            }
            OnEndAnimation(form);
        }

        protected void OnAnimCloseStarted(IAnimatedForm form)
        {
            form.AnimatingState = FormAnimationStates.Closing;
            OnStartAnimation(form);
        }

        protected void OnAnimCloseFinished(IAnimatedForm form, Action onFinished)
        {
            if (form != null)
            {
                form.AnimatingState = FormAnimationStates.None;
            }
            if (onFinished != null)
            {
                onFinished();
            }
            OnEndAnimation(form);
        }

        protected void OnStartAnimation(IAnimatedForm form)
        {
            // A single flag: any start sets it and any end clears it.
            _animating.Set(true);
            var started = AnimationStarted;
            if (started != null)
            {
                started(form);
            }
        }

        protected void OnEndAnimation(IAnimatedForm form)
        {
            _animating.Set(false);
            var ended = AnimationEnded;
            if (ended != null)
            {
                ended(form);
            }
        }
    }
}
