namespace Assets.Core.ViewModel.Common.Navigation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    using Assets.Core.Dependencies.Build;
    using Assets.Core.Dependencies.Logging;
    using Assets.Core.Views.Base;
    using Assets.Core.Views.Base.Common.Managing.ResourceManaging;
    using Assets.Core.ViewModel.Common.Contextes.Core;

    using UnityEngine;

    /// <summary>
    /// The form manager.
    /// </summary>
    public class FormManager
    {
        #region Constants

        /// <summary>
        /// The log.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion

        #region Static Fields

        /// <summary>
        /// The disable cache.
        /// </summary>
        public static bool DisableCache = true;

        /// <summary>
        /// The _opening validator.
        /// </summary>
        private static Func<FormType, object, bool> _openingValidator;

        #endregion

        #region Fields

        /// <summary>
        /// The _form controller.
        /// </summary>
        private readonly FormControllerImpl _formController;

        /// <summary>
        /// The layers.
        /// </summary>
        private readonly LayerManager _layers;

        /// <summary>
        /// The secondary forms.
        /// </summary>
        private readonly Dictionary<int, FormState> _secondaryForms = new Dictionary<int, FormState>();

        /// <summary>
        /// The forms.
        /// </summary>
        private readonly Dictionary<int, FormState> _forms = new Dictionary<int, FormState>();

        /// <summary>
        /// The opened forms.
        /// </summary>
        private readonly List<FormState> _openedForms = new List<FormState>();

        /// <summary>
        /// The forms queue.
        /// </summary>
        private readonly Dictionary<int, object> _formsQueue = new Dictionary<int, object>();

        /// <summary>
        /// The forms chain opened.
        /// </summary>
        public readonly BoolProperty FormsChainOpened = new BoolProperty();

        /// <summary>
        /// The forms adding disabled.
        /// </summary>
        private bool _formsAddingDisabled;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FormManager"/> class.
        /// </summary>
        /// <param name="layers">
        /// The layers.
        /// </param>
        public FormManager(LayerManager layers)
        {
            // The shown code never unsubscribes these handlers, so each instance keeps reacting to
            // scene and memory events.
            _layers = layers;
            _formController = new FormControllerImpl(layers);
            AppViewModel.OnSceneLoaded += OnSceneLoaded;
            AppViewModel.OnSceneUnloading += OnSceneUnloading;
            AppViewModel.OnMemoryWarning += OnMemoryWarning;
        }

        #endregion

        #region Public Events

        /// <summary>
        /// The on form state changed.
        /// </summary>
        public event Action<IFormState> OnFormStateChanged;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the opening validator.
        /// </summary>
        public static Func<FormType, object, bool> OpeningValidator
        {
            get
            {
                return _openingValidator;
            }

            set
            {
                // The validator is static and applies to every FormManager. Replacing a non-null
                // validator with another only logs a warning; assigning null clears it silently.
                if (null != _openingValidator && null != value)
                {
                    Log.Warn("OpeningValidator already exists!");
                }

                _openingValidator = value;
            }
        }

        /// <summary>
        /// Gets the current chain.
        /// </summary>
        public IEnumerable<IFormState> CurrentChain
        {
            get
            {
                return _openedForms.Select(f => (IFormState)f.Form);
            }
        }

        /// <summary>
        /// Gets the current form.
        /// </summary>
        public IFormState CurrentForm
        {
            get
            {
                // _openedForms is used as a stack, with the last entry being the visible form.
                return _openedForms.Count == 0 ? null : _openedForms[_openedForms.Count - 1].Form;
            }
        }

        /// <summary>
        /// Gets the previous form.
        /// </summary>
        public IFormState PreviousForm
        {
            get
            {
                return _openedForms.Count <= 1 ? null : _openedForms[_openedForms.Count - 2].Form;
            }
        }

        /// <summary>
        /// Gets the controller.
        /// </summary>
        public FormsController Controller
        {
            get
            {
                return _formController;
            }
        }

        /// <summary>
        /// Gets FormsCount.
        /// </summary>
        public int FormsCount
        {
            get
            {
                return _openedForms.Count;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The open.
        /// </summary>
        /// <param name="type">
        /// The type.
        /// </param>
        /// <param name="state">
        /// The state.
        /// </param>
        public void Open(FormType type, object state = null)
        {
            if (_formsAddingDisabled)
            {
                // While a scene change is in progress, requests are stored by type. A later
                // request for the same type replaces the earlier state. Replay follows dictionary
                // enumeration order, not the order of the requests.
                _formsQueue[(int)type] = state;
                return;
            }

            // The open is deferred to the next frame. OpenSync checks _formsAddingDisabled again
            // because a scene unload may start in between.
            AppViewModel.CallOnNextFrame(() => OpenSync(type, state), "Forms.Open");
        }

        /// <summary>
        /// The remove previous.
        /// </summary>
        public void RemovePrevious()
        {
            AppViewModel.CallOnNextFrame(RemovePreviousSync, "Forms.RemovePrevious");
        }

        /// <summary>
        /// The open previous.
        /// </summary>
        public void OpenPrevious()
        {
            AppViewModel.CallOnNextFrame(OpenPreviousSync, "Forms.OpenPrevious");
        }

        /// <summary>
        /// The close.
        /// </summary>
        public void Close()
        {
            AppViewModel.CallOnNextFrame(CloseSync, "Forms.Close");
        }

        /// <summary>
        /// The open sync.
        /// </summary>
        /// <param name="type">
        /// The type.
        /// </param>
        /// <param name="state">
        /// The state.
        /// </param>
        public void OpenSync(FormType type, object state = null)
        {
            if (_formsAddingDisabled)
            {
                _formsQueue[(int)type] = state;
                return;
            }

            // A rejected request is dropped, not queued.
            if (null != _openingValidator && !_openingValidator(type, state))
            {
                return;
            }

            // When the cached instance still reports IsOpened, a second instance is returned. This
            // lets the same type appear twice in the chain.
            var form = FetchForm(type);

            if (null == form)
            {
                return;
            }

            form.State = state;

            // With an empty chain the form opens with Clean and nothing needs to be disabled.
            if (_openedForms.Count == 0)
            {
                _openedForms.Add(form);

                _formController.OpenForm(form.Form, FormOpenMethod.Clean, state, () => RaiseFormStateChanged(form));
                _layers.AttachElementToLayer(LayerId.Forms);
            }
            else
            {
                var prevIndex = _openedForms.Count - 1;

                var last = _openedForms[prevIndex];
                // The previous entry is replaced with a snapshot of its CurrentContextState. Going
                // back then restores the form as it was left, not with its original open argument.
                _openedForms[prevIndex] = new FormState
                {
                    Form = last.Form,
                    State = last.Form.CurrentContextState,
                    Instance = last.Instance
                };

                // The form is disabled, not closed, so the instance stays alive for
                // OpenPreviousSync.
                _formController.DisableForm(last.Form, FormOpenMethod.NextPage, () => RaiseFormStateChanged(last));
                _layers.DetachElementFromLayer(LayerId.Forms);
                
                _openedForms.Add(form);
                _formController.OpenForm(form.Form, FormOpenMethod.NextPage, state, () => RaiseFormStateChanged(form));
                _layers.AttachElementToLayer(LayerId.Forms);
            }

            UpdateFormChainOpened();
        }

        /// <summary>
        /// The remove previous sync.
        /// </summary>
        public void RemovePreviousSync()
        {
            if (_openedForms.Count == 0)
            {
                return;
            }

            if (_openedForms.Count <= 1)
            {
                CloseSync();
                return;
            }

            // This removes the entry under the top, so going back skips it. That form is neither
            // disabled nor closed here. Example: [A, B, C] becomes [A, C].
            var prevIndex = _openedForms.Count - 2;

            _openedForms.RemoveAt(prevIndex);

            UpdateFormChainOpened();
        }

        /// <summary>
        /// The open previous sync.
        /// </summary>
        public void OpenPreviousSync()
        {
            // The request is ignored while animating, not queued. With a single entry, going back
            // closes the whole chain.
            if (_openedForms.Count == 0 || _formController.Animating)
            {
                return;
            }

            if (_openedForms.Count <= 1)
            {
                CloseSync();
                return;
            }

            var lastIndex = _openedForms.Count - 1;

            var last = _openedForms[lastIndex];

            _formController.DisableForm(last.Form, FormOpenMethod.PrevPage, () => RaiseFormStateChanged(last));
            _layers.DetachElementFromLayer(LayerId.Forms);
            // The top entry is removed before the new top is read, so prevIndex points at the form
            // being returned to.
            _openedForms.RemoveAt(lastIndex);

            var prevIndex = _openedForms.Count - 1;

            var prev = _openedForms[prevIndex];
            // The form reopens with the snapshot saved when it was covered in OpenSync.
            _formController.OpenForm(prev.Form, FormOpenMethod.PrevPage, prev.State, () => RaiseFormStateChanged(prev));
            
            _layers.AttachElementToLayer(LayerId.Forms);

            UpdateFormChainOpened();
        }

        /// <summary>
        /// The close sync.
        /// </summary>
        public void CloseSync()
        {
            // The request is ignored while animating; nothing is retried later.
            if (_formController.Animating)
            {
                return;
            }

            CloseChain();

            UpdateFormChainOpened();
        }
        
        #endregion

        #region Methods

        /// <summary>
        /// The raise form state changed.
        /// </summary>
        /// <param name="state">
        /// The state.
        /// </param>
        private void RaiseFormStateChanged(FormState state)
        {
            if (null != OnFormStateChanged)
            {
                OnFormStateChanged(state.Form);
            }
        }

        /// <summary>
        /// The close chain.
        /// </summary>
        private void CloseChain()
        {
            // Lower layers are shown again even when the chain is already empty.
            _layers.ShowLower(LayerId.Forms);

            if (_openedForms.Count == 0)
            {
                return;
            }

            for (var i = 0; i < _openedForms.Count; i++)
            {
                var form = _openedForms[i];

                // Copying the entry into a per-iteration local gives each callback its own form,
                // even if the close completes after the list is cleared below.
                _formController.CloseForm(_openedForms[i].Form, FormOpenMethod.Clean, () => RaiseFormStateChanged(form));
            }

            // Every cached instance, primary and secondary, is destroyed, and the chain is
            // emptied. While a close animation still runs on them they are kept in the cache,
            // until a later close or the next scene load.
            if (!_formController.Animating)
            {
                ClearCache();
            }

            ResetFormsChain();
        }

        /// <summary>
        /// The clear cache.
        /// </summary>
        private void ClearCache()
        {
            foreach (var form in _secondaryForms)
            {
                DestroyForm(form.Value);
            }

            _secondaryForms.Clear();

            foreach (var form in _forms)
            {
                DestroyForm(form.Value);
            }

            _forms.Clear();
        }

        /// <summary>
        /// The open from queue.
        /// </summary>
        private void OpenFromQueue()
        {
            // Open, not OpenSync, is used here, so each replayed request runs on the next frame
            // and passes the validator at that point.
            foreach (var q in _formsQueue)
            {
                Open((FormType)q.Key, q.Value);
            }

            // The queue is cleared after the loop, because changing a dictionary while enumerating
            // it throws. Open does not write to the queue here, since adding was re-enabled before
            // this call.
            _formsQueue.Clear();
        }

        /// <summary>
        /// The fetch form.
        /// </summary>
        /// <param name="type">
        /// The type.
        /// </param>
        /// <returns>
        /// </returns>
        private FormState FetchForm(FormType type)
        {
            FormState form;
            // _forms holds the first instance per type and _secondaryForms a second. At most two
            // instances exist per type: if the primary is open, the secondary is returned whether
            // or not it is open too.
            if (_forms.TryGetValue((int)type, out form))
            {
                if (form.Form.IsOpened)
                {
                    if (!_secondaryForms.TryGetValue((int)type, out form))
                    {
                        form = Create(type);
                        if (null != form)
                        {
                            _secondaryForms[(int)type] = form;
                        }
                    }
                }
            }
            else
            {
                form = Create(type);
                if (null != form)
                {
                    _forms[(int)type] = form;
                }
            }

            return form;
        }

        /// <summary>
        /// The create.
        /// </summary>
        /// <param name="type">
        /// The type.
        /// </param>
        /// <returns>
        /// </returns>
        private FormState Create(FormType type)
        {
            var pathBuilder = AppView.PathBuilderFactory;
            if (null == pathBuilder)
            {
                Log.Error("Path builder factory is not created!");
                // Missing services return null, but a failed instantiation or a missing IForm
                // throws.
                return null;
            }
            
            var builder = AppView.PathBuilderFactory.GetbPathBuilder();
            
            var path = builder.GetFormPath(type);

            var resourceManager = AppView.ResourceManager;
            if (null == resourceManager)
            {
                Log.Error("Resource manager is not available!");
                return null;
            }

            var resource = resourceManager.GetResource<GameObject>(path, true, false);
            var instance = _layers.AddObject(LayerId.Forms, resource, false);

            if (instance == null)
            {
                throw new InvalidOperationException("Cannot instantiate Form " + type);
            }

            var formComponent = instance.GetComponent(typeof(IForm)) as IForm;

            if (formComponent == null)
            {
                throw new InvalidOperationException("Cannot find IForm component for " + type);
            }

            var formState = new FormState { Form = formComponent, Instance = instance };

            return formState;
        }

        /// <summary>
        /// The destroy form.
        /// </summary>
        /// <param name="form">
        /// The form.
        /// </param>
        private void DestroyForm(FormState form)
        {
            var instance = form.Instance;

            // Unity's bool conversion is false for both null and destroyed objects, so an instance
            // that is already gone is skipped.
            if (!instance)
            {
                return;
            }

            var resourceManager = AppView.ResourceManager;
            if (null == resourceManager)
            {
                Log.Error("Resource manager is not available!");
                return;
            }

            resourceManager.Destroy(instance);
        }

        /// <summary>
        /// The reset forms chain.
        /// </summary>
        private void ResetFormsChain()
        {
            _openedForms.Clear();
        }

        /// <summary>
        /// The on scene loaded.
        /// </summary>
        private void OnSceneLoaded()
        {
            // Adding is re-enabled before the queue is replayed. Otherwise Open would write back
            // into the dictionary being enumerated.
            _formsAddingDisabled = false;

            // Both caches start empty in the new scene, so the first open of each type creates a
            // new instance.
            _forms.Clear();
            _secondaryForms.Clear();

            OpenFromQueue();

            UpdateFormChainOpened();
        }

        /// <summary>
        /// The on scene unloading.
        /// </summary>
        private void OnSceneUnloading()
        {
            // Adding is disabled first so that requests made during the unload are queued. The
            // chain is dropped without closing or destroying the forms.
            _formsAddingDisabled = true;

            ClearForms(false);
        }

        /// <summary>
        /// The on memory warning.
        /// </summary>
        private void OnMemoryWarning()
        {
            // The chain is kept. Cached instances are destroyed only when DisableCache is false,
            // and with its default of true this only refreshes FormsChainOpened.
            ClearForms(true, false);
        }

        /// <summary>
        /// The clear forms.
        /// </summary>
        /// <param name="destroy">
        /// The destroy.
        /// </param>
        /// <param name="resetOpenedForms">
        /// The reset opened forms.
        /// </param>
        private void ClearForms(bool destroy, bool resetOpenedForms = true)
        {
            if (resetOpenedForms)
            {
                ResetFormsChain();
            }

            UpdateFormChainOpened();

            if (DisableCache || !destroy)
            {
                return;
            }

            // Only primary instances that are closed, not in the chain, and still present are
            // destroyed.
            foreach (var pair in _forms.Where(kvp => 
                !kvp.Value.Form.IsOpened 
                && _openedForms.All(state => state.Form.Type != (FormType)kvp.Key)
                && kvp.Value.Instance != null).ToList())
            {
                DestroyForm(pair.Value);
                _forms.Remove(pair.Key);
            }
        }

        /// <summary>
        /// The update form chain opened.
        /// </summary>
        private void UpdateFormChainOpened()
        {
            FormsChainOpened.Set(_openedForms != null && _openedForms.Count > 0);
        }
        
        #endregion

        /// <summary>
        /// The form state.
        /// </summary>
        private class FormState
        {
            #region Fields

            /// <summary>
            /// The form.
            /// </summary>
            public IForm Form;

            /// <summary>
            /// The state.
            /// </summary>
            public object State;

            /// <summary>
            /// The instance.
            /// </summary>
            public GameObject Instance;

            #endregion
        }
    }
}
