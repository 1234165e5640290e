namespace Assets.Core.ViewModel.Common.Navigation
{
    using System;

    using Assets.Core.Dependencies.Build;
    using Assets.Core.Dependencies.Logging;
    using Assets.Core.ViewModel.Common.Contextes;
    using Assets.Core.ViewModel.Common.Contextes.Core;
    using Assets.Core.Views.Base.Common.Managing.ResourceManaging;

    using UnityEngine;

    using Object = UnityEngine.Object;

    /// <summary>
    /// Класс для открытия/закрытия форм.
    /// </summary>
    public abstract class FormsController
    {
        #region Fields

        /// <summary>
        /// The enable form animation.
        /// </summary>
        public static bool EnableFormAnimation;

        /// <summary>
        /// The _animating.
        /// </summary>
        private readonly BoolProperty _animating = new BoolProperty();

        /// <summary>
        /// The layers.
        /// </summary>
        protected readonly LayerManager Layers;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FormsController"/> class.
        /// </summary>
        /// <param name="layers">
        /// The layers.
        /// </param>
        protected FormsController(LayerManager layers)
        {
            // The base class holds a single Animating flag shared by all forms and the start and
            // end bookkeeping that sets it. Click locking is left to subclasses.
            Layers = layers;
        }

        #endregion

        #region Public Events

        /// <summary>
        /// The animation started.
        /// </summary>
        public event Action<IAnimatedForm> AnimationStarted;

        /// <summary>
        /// The animation ended.
        /// </summary>
        public event Action<IAnimatedForm> AnimationEnded;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets Animating.
        /// </summary>
        public ReadProperty<bool> Animating
        {
            get
            {
                // This is read-only outside; only OnStartAnimation and OnEndAnimation change it.
                // It is one flag, not a count: the first animation to end sets it false even if
                // another is still running.
                return _animating;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The on anim open started.
        /// </summary>
        /// <param name="form">
        /// The form.
        /// </param>
        protected void OnAnimOpenStarted(IAnimatedForm form)
        {
            // The state is set before OnStartAnimation so AnimationStarted subscribers already see
            // Opening.
            form.AnimatingState = FormAnimationStates.Opening;
            OnStartAnimation(form);
        }

        /// <summary>
        /// The on anim open finished.
        /// </summary>
        /// <param name="form">
        /// The form.
        /// </param>
        /// <param name="onFinished">
        /// The on finished.
        /// </param>
        protected void OnAnimOpenFinished(IAnimatedForm form, Action onFinished)
        {
            // The caller's callback runs before OnEndAnimation. Inside onFinished, Animating is
            // still true, so OpenPreviousSync and CloseSync called from there return without doing
            // anything.
            form.AnimatingState = FormAnimationStates.None;

            if (null != onFinished)
            {
                onFinished();
            }

            OnEndAnimation(form);
        }

        /// <summary>
        /// The on anim close started.
        /// </summary>
        /// <param name="form">
        /// The form.
        /// </param>
        protected void OnAnimCloseStarted(IAnimatedForm form)
        {
            form.AnimatingState = FormAnimationStates.Closing;
            OnStartAnimation(form);
        }

        /// <summary>
        /// The on anim close finished.
        /// </summary>
        /// <param name="form">
        /// The form.
        /// </param>
        /// <param name="onFinished">
        /// The on finished.
        /// </param>
        protected void OnAnimCloseFinished(IAnimatedForm form, Action onFinished)
        {
            if (null != form)
            {
                form.AnimatingState = FormAnimationStates.None;
            }

            if (null != onFinished)
            {
                onFinished();
            }

            OnEndAnimation(form);
        }

        /// <summary>
        /// The on start animation.
        /// </summary>
        /// <param name="form">
        /// The form.
        /// </param>
        protected void OnStartAnimation(IAnimatedForm form)
        {
            // This flag is set for every animated open or close. FormManager uses it to ignore
            // back and close requests while it is true.
            _animating.Set(true);

            if (null != AnimationStarted)
            {
                AnimationStarted(form);
            }
        }

        /// <summary>
        /// The on end animation.
        /// </summary>
        /// <param name="form">
        /// The form.
        /// </param>
        protected void OnEndAnimation(IAnimatedForm form)
        {
            _animating.Set(false);

            if (null != AnimationEnded)
            {
                AnimationEnded(form);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The set lock click.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        protected abstract void SetLockClick(bool value);

        #endregion
    }

    /// <summary>
    /// The form controller impl.
    /// </summary>
    public class FormControllerImpl : FormsController
    {
        #region Fields

        /// <summary>
        /// The _fac.
        /// </summary>
        private IAnimationFormController _fac;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FormControllerImpl"/> class.
        /// </summary>
        /// <param name="layers">
        /// The layers.
        /// </param>
        public FormControllerImpl(LayerManager layers)
            : base(layers)
        {
            // The cached animation controller belongs to the loaded scene's forms layer. Dropping
            // it on unload makes Controller look it up again in the next scene.
            AppViewModel.OnSceneUnloading += () => _fac = null;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the controller.
        /// </summary>
        private IAnimationFormController Controller
        {
            get
            {
                // A null lookup result is not cached, so every access repeats the lookup until a
                // controller exists.
                return _fac ?? (_fac = FetchFAC());
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The open form.
        /// </summary>
        /// <param name="form">
        /// The form.
        /// </param>
        /// <param name="method">
        /// The method.
        /// </param>
        /// <param name="state">
        /// The state.
        /// </param>
        /// <param name="onFinished">
        /// The on finished.
        /// </param>
        public void OpenForm(IForm form, FormOpenMethod method, object state, Action onFinished = null)
        {
            // Clicks are locked before Open and unlocked in OnOpenFinished, which runs either
            // inside this call or when the animation ends. Both lock and unlock do nothing while
            // animation is off or no controller exists.
            SetLockClick(true);
            form.Open(state);
            Action action = () => OnOpenFinished(onFinished);
            // False means no animation was started. The finish action then runs synchronously
            // before this method returns.
            if (!OpenAnimation(form, method, action))
            {
                action();
            }
        }

        /// <summary>
        /// The disable form.
        /// </summary>
        /// <param name="form">
        /// The form.
        /// </param>
        /// <param name="method">
        /// The method.
        /// </param>
        /// <param name="onFinished">
        /// The on finished.
        /// </param>
        public void DisableForm(IForm form, FormOpenMethod method, Action onFinished = null)
        {
            SetLockClick(true);
            // Disable only deactivates the form and keeps its instance for a later return.
            // CloseForm also calls Close afterwards.
            Action action = () => OnDisableFinished(form, onFinished);
            if (!CloseAnimation(form, method, action))
            {
                action();
            }
        }

        /// <summary>
        /// The close form.
        /// </summary>
        /// <param name="form">
        /// The form.
        /// </param>
        /// <param name="method">
        /// The method.
        /// </param>
        /// <param name="onFinished">
        /// The on finished.
        /// </param>
        public void CloseForm(IForm form, FormOpenMethod method, Action onFinished = null)
        {
            SetLockClick(true);
            Action action = () => OnCloseFinished(form, onFinished);
            if (!CloseAnimation(form, method, action))
            {
                action();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The open animation.
        /// </summary>
        /// <param name="form">
        /// The form.
        /// </param>
        /// <param name="method">
        /// The method.
        /// </param>
        /// <param name="onFinished">
        /// The on finished.
        /// </param>
        /// <returns>
        /// The open animation.
        /// </returns>
        private bool OpenAnimation(IFormState form, FormOpenMethod method, Action onFinished = null)
        {
            // The checks run in this order: the global switch, a controller in the forms layer,
            // then the form opting in through IAnimatedForm.UseAnimation.
            if (!EnableFormAnimation || null == Controller)
            {
                return false;
            }

            IAnimatedForm animatedForm = form as IAnimatedForm;
            if (null == animatedForm || !animatedForm.UseAnimation)
            {
                return false;
            }

            // Start bookkeeping runs after the animate call. The controller must therefore call
            // back later, not synchronously, or the state would end as Opening with Animating
            // true.
            Controller.AnimateOpenForm(animatedForm, method, () => OnAnimOpenFinished(animatedForm, onFinished));
            OnAnimOpenStarted(animatedForm);
            return true;
        }

        /// <summary>
        /// The close animation.
        /// </summary>
        /// <param name="form">
        /// The form.
        /// </param>
        /// <param name="method">
        /// The method.
        /// </param>
        /// <param name="onFinished">
        /// The on finished.
        /// </param>
        /// <returns>
        /// The close animation.
        /// </returns>
        private bool CloseAnimation(IFormState form, FormOpenMethod method, Action onFinished = null)
        {
            // A form that is not open never animates on close; its finish action runs at once.
            if (!form.IsOpened || !EnableFormAnimation || null == Controller)
            {
                return false;
            }

            IAnimatedForm animatedForm = form as IAnimatedForm;
            if (null == animatedForm || !animatedForm.UseAnimation)
            {
                return false;
            }

            // The same ordering rule as the open path applies: the callback must arrive after
            // OnAnimCloseStarted has run.
            Controller.AnimateCloseForm(animatedForm, method, () => OnAnimCloseFinished(animatedForm, onFinished));
            OnAnimCloseStarted(animatedForm);
            return true;
        }

        /// <summary>
        /// The on open finished.
        /// </summary>
        /// <param name="onOpened">
        /// The on opened.
        /// </param>
        private void OnOpenFinished(Action onOpened = null)
        {
            SetLockClick(false);
            // Lower layers are hidden only once opening has completed, so they stay visible during
            // the transition.
            Layers.HideLower(LayerId.Forms);

            if (null != onOpened)
            {
                onOpened();
            }
        }

        /// <summary>
        /// The on disable finished.
        /// </summary>
        /// <param name="form">
        /// The form.
        /// </param>
        /// <param name="onDisabled">
        /// The on disabled.
        /// </param>
        private void OnDisableFinished(IForm form, Action onDisabled = null)
        {
            if (null != form)
            {
                // The form is disabled before clicks are unlocked and before the caller's callback
                // runs.
                form.Disable();
            }

            SetLockClick(false);
            if (null != onDisabled)
            {
                onDisabled();
            }
        }

        /// <summary>
        /// The on close finished.
        /// </summary>
        /// <param name="form">
        /// The form.
        /// </param>
        /// <param name="onClosed">
        /// The on closed.
        /// </param>
        private void OnCloseFinished(IForm form, Action onClosed = null)
        {
            // The callback is not forwarded here, so onClosed runs only after both Disable and
            // Close.
            OnDisableFinished(form);

            if (null != form)
            {
                form.Close();
            }

            if (null != onClosed)
            {
                onClosed();
            }
        }

        /// <summary>
        /// The fetch fac.
        /// </summary>
        /// <returns>
        /// </returns>
        private IAnimationFormController FetchFAC()
        {
            // The controller is found as a component under the Forms layer. The result is null
            // when the layer has none.
            var fac = Layers.GetChildComponent(LayerId.Forms, typeof(IAnimationFormController)) as IAnimationFormController;

            return fac;
        }

        /// <summary>
        /// The set lock click.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        protected override void SetLockClick(bool value)
        {
            // The controller's click flag is the inverse of the lock value: locking means
            // SetClickActive(false).
            if (EnableFormAnimation && null != Controller)
            {
                Controller.SetClickActive(!value);
            }
        }

        #endregion
    }
}
