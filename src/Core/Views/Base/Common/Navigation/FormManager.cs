/*
 * Keeps the chain of open forms as a stack, and the instantiated form objects as a cache per form
 * type. Open, Close, OpenPrevious and RemovePrevious only schedule their Sync counterparts for the
 * next frame. The Sync methods change _openedForms and drive FormControllerImpl to disable, open
 * or close forms. While a scene unloads, open requests are queued and then replayed after the next
 * scene load, which also empties the cache. FormsChainOpened follows whether the chain is
 * non-empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Navigation
{
    public class FormManager : IFormManager
    {
        /// <summary>
        /// One chain or cache entry: the form component, the context state to open it with, and the
        /// scene object used for destruction.
        /// </summary>
        private class FormState
        {
            public IForm Form;
            public object State;
            public GameObject Instance;
        }

        /// <summary>
        /// Static, so one validator applies to every FormManager instance.
        /// </summary>
        private static Func<FormType, object, bool> _openingValidator;

        protected static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// While true, memory warnings never destroy cached forms; ClearCache on close (when no
        /// close animation runs) or scene load still does.
        /// </summary>
        public static bool DisableCache = true;

        /// <summary>
        /// Raised with the form when its open, disable or close step finishes, animated or not.
        /// </summary>
        public event Action<IFormState> OnFormStateChanged;

        /// <summary>
        /// A validator that returns false makes OpenSync drop the request without any message.
        /// Setting a second non-null validator logs a warning and still replaces the first.
        /// </summary>
        public static Func<FormType, object, bool> OpeningValidator
        {
            get
            {
                return _openingValidator;
            }
            set
            {
                if (_openingValidator != null && value != null)
                {
                    Log.Warn("OpeningValidator already exists!");
                }
                _openingValidator = value;
            }
        }

        private readonly LayerManager _layers;
        private readonly FormControllerImpl _formController;
        /// <summary>
        /// The open chain, bottom first; the last entry is the current form.
        /// </summary>
        private readonly List<FormState> _openedForms = new List<FormState>();
        /// <summary>
        /// Primary cached instance per form type, keyed by the FormType's int value.
        /// </summary>
        private readonly Dictionary<int, FormState> _forms = new Dictionary<int, FormState>();
        /// <summary>
        /// Second instance per type, used when the primary one is already open, such as the same
        /// form type appearing twice in the chain.
        /// </summary>
        private readonly Dictionary<int, FormState> _secondaryForms = new Dictionary<int, FormState>();
        private readonly Dictionary<int, object> _formsQueue = new Dictionary<int, object>();  // Type -> Params

        public BoolProperty FormsChainOpened { get; private set; }

        public int FormsCount
        {
            get { return _openedForms.Count; }
        }

        public IEnumerable<IFormState> CurrentChain
        {
            get { return _openedForms.Select(f => f.Form); }
        }

        public IFormState CurrentForm
        {
            get { return _openedForms.Count == 0 ? null : _openedForms[_openedForms.Count - 1].Form; }
        }

        public IFormState PreviousForm
        {
            get { return _openedForms.Count <= 1 ? null : _openedForms[_openedForms.Count - 2].Form; }
        }

        public FormsController Controller
        {
            get { return _formController; }
        }

        /// <summary>
        /// Set from scene unloading until scene loaded. While it is set, open requests go to
        /// _formsQueue.
        /// </summary>
        private bool _formsAddingDisabled;

        public FormManager(LayerManager layers)
        {
            _layers = layers;
            _formController = new FormControllerImpl(layers);
            FormsChainOpened = new BoolProperty();

            AppViewModel.OnSceneLoaded += OnSceneLoaded;
            AppViewModel.OnSceneUnloading += OnSceneUnloading;
            AppViewModel.OnMemoryWarning += OnMemoryWarning;
        }

        public void Open(FormType type, object state = null)
        {
            if (_formsAddingDisabled)
            {
                // Only one pending state is kept per form type, so a second request for the same
                // type replaces the earlier state.
                _formsQueue[(int) type] = state;
            }
            else
            {
                AppViewModel.CallOnNextFrame(OpenSync, type, state, "Forms.Open");
            }
        }

        public void RemovePrevious()
        {
            AppViewModel.CallOnNextFrame(RemovePreviousSync, "Forms.RemovePrevious");
        }

        public void OpenPrevious()
        {
            AppViewModel.CallOnNextFrame(OpenPreviousSync, "Forms.OpenPrevious");
        }

        public void Close()
        {
            AppViewModel.CallOnNextFrame(CloseSync, "Forms.Close");
        }

        public void OpenSync(FormType type, object state = null)
        {
            if (_formsAddingDisabled)
            {
                _formsQueue[(int)type] = state;
                return;
            }
            if (OpeningValidator != null && !OpeningValidator(type, state))
            {
                return;
            }

            var form = FetchForm(type);
            if (form == null)
            {
                return;
            }
            // The cached entry is reused, so its State is overwritten with this request's state.
            form.State = state;

            if (_openedForms.Count == 0)
            {
                _openedForms.Add(form);
                _formController.OpenForm(form.Form, FormOpenMethod.Clean, state, () => RaiseFormStateChanged(form));
                _layers.AttachElementToLayer(LayerId.Forms);
            }
            else
            {
                // The current entry is replaced by a copy holding the form's live
                // CurrentContextState, so OpenPreviousSync can reopen it as it was left. Example:
                // with chain [A], OpenSync(B) snapshots and disables A with NextPage, detaches its
                // layer element, then appends and opens B, giving [A, B].
                var index = _openedForms.Count - 1;
                var last = _openedForms[index];
                _openedForms[index] = new FormState
                {
                    Form = last.Form,
                    State = last.Form.CurrentContextState,
                    Instance = last.Instance
                };
                _formController.DisableForm(last.Form, FormOpenMethod.NextPage, () => RaiseFormStateChanged(last));
                // Each disable is paired with a detach, and each open with an attach, on the Forms
                // layer.
                _layers.DetachElementFromLayer(LayerId.Forms);
                _openedForms.Add(form);
                _formController.OpenForm(form.Form, FormOpenMethod.NextPage, state, () => RaiseFormStateChanged(form));
                _layers.AttachElementToLayer(LayerId.Forms);
            }

            UpdateFormChainOpened();
        }

        /// <summary>
        /// Removes the entry just below the current form, without animating or closing it; the
        /// current form stays shown. Example: [A, B, C] becomes [A, C]. With only one entry, the
        /// whole chain is closed instead.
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
            var index = _openedForms.Count - 2;
            _openedForms.RemoveAt(index);
            UpdateFormChainOpened();
        }

        public void OpenPreviousSync()
        {
            // Requests made during an animation are dropped, not queued.
            if (_openedForms.Count == 0 || _formController.Animating)
            {
                return;
            }
            if (_openedForms.Count <= 1)
            {
                CloseSync();
                return;
            }

            var index = _openedForms.Count - 1;
            var last = _openedForms[index];
            // The current form is only disabled, not closed, and its instance stays cached.
            // Example: [A, B] becomes [A], and A reopens with the state snapshotted when B was
            // opened.
            _formController.DisableForm(last.Form, FormOpenMethod.PrevPage, () => RaiseFormStateChanged(last));
            _layers.DetachElementFromLayer(LayerId.Forms);

            _openedForms.RemoveAt(index);

            var prevIndex = _openedForms.Count - 1;
            var prev = _openedForms[prevIndex];
            _formController.OpenForm(prev.Form, FormOpenMethod.PrevPage, prev.State, () => RaiseFormStateChanged(prev));
            _layers.AttachElementToLayer(LayerId.Forms);

            UpdateFormChainOpened();
        }

        public void CloseSync()
        {
            // As in OpenPreviousSync, a close during an animation is dropped.
            if (_formController.Animating)
            {
                return;
            }
            CloseChain();
            UpdateFormChainOpened();
        }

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
                // Copied into a local variable so each callback reports its own form rather than
                // reading the shared loop index later.
                var form = _openedForms[i];
                _formController.CloseForm(_openedForms[i].Form, FormOpenMethod.Clean, () => RaiseFormStateChanged(form));
            }
            // Instances still running their close animation are kept in the cache, until a later
            // close or the next scene load.
            if (!_formController.Animating)
            {
                ClearCache();
            }
            // The chain is emptied at once, even while close animations may still be running on
            // its forms.
            ResetFormsChain();
        }

        /// <summary>
        /// Destroys every cached instance, secondary and primary, and empties both maps. It leaves
        /// _openedForms unchanged.
        /// </summary>
        private void ClearCache()
        {
            foreach (var state in _secondaryForms)
            {
                DestroyForm(state.Value);
            }
            _secondaryForms.Clear();

            foreach (var state in _forms)
            {
                DestroyForm(state.Value);
            }
            _forms.Clear();
        }

        private void OpenFromQueue()
        {
            // When this runs from OnSceneLoaded, _formsAddingDisabled is already false. Each Open
            // therefore schedules its form for the next frame and does not write back into the
            // queue being iterated.
            foreach (var p in _formsQueue)
            {
                Open((FormType)p.Key, p.Value);
            }
            _formsQueue.Clear();
        }

        /// <summary>
        /// Returns the primary cached instance unless it is already open. In that case it returns
        /// the secondary instance, creating it on first need. An existing secondary is returned
        /// whether or not it is open itself, and a null from Create is never cached.
        /// </summary>
        private FormState FetchForm(FormType type)
        {
            FormState result;
            if (!_forms.TryGetValue((int) type, out result))
            {
                result = Create(type);
                if (result != null)
                {
                    _forms[(int) type] = result;
                }
                return result;
            }
            if (result.Form.IsOpened && !_secondaryForms.TryGetValue((int) type, out result))
            {
                result = Create(type);
                if (result != null)
                {
                    _secondaryForms[(int) type] = result;
                }
                return result;
            }
            return result;
        }

        private FormState Create(FormType type)
        {
            // A missing path factory or resource manager logs an error and returns null. A failed
            // instantiation, or a prefab without an IForm component, throws instead.
            var pathFactory = AppView.PathBuilderFactory;
            if (pathFactory == null)
            {
                Log.Error("Path builder factory is not created!");
                // A null result is not cached, and OpenSync then skips the open.
                return null;
            }
            var pathBuilder = AppView.PathBuilderFactory.GetbPathBuilder();
            var path = pathBuilder.GetFormPath(type);
            var resourceManager = AppView.ResourceManager;
            if (resourceManager == null)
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

            var form = (IForm)instance.GetComponent(typeof(IForm));

            if (form == null)
            {
                throw new InvalidOperationException("Cannot find IForm component for " + type);
            }

            return new FormState { Form = form, Instance = instance };
        }

        private void DestroyForm(FormState form)
        {
            var instance = form.Instance;
            if (!instance)
            {
                return;
            }
            var resourceManager = AppView.ResourceManager;
            if (resourceManager == null)
            {
                Log.Error("Resource manager is not available!");
                return;
            }
            // The instance is destroyed through the resource manager, the same accessor Create
            // loads prefabs from.
            resourceManager.Destroy(instance);
        }

        private void ResetFormsChain()
        {
            _openedForms.Clear();
        }

        #region App events handling

        private void OnSceneLoaded()
        {
            // Adding is re-enabled before the queue is replayed. The cache is cleared first, so
            // queued forms are created fresh in the new scene.
            _formsAddingDisabled = false;
            ClearCache();
            OpenFromQueue();
            UpdateFormChainOpened();
        }

        private void OnSceneUnloading()
        {
            _formsAddingDisabled = true;
            // The chain is dropped, but nothing is destroyed here; the cache is emptied on the
            // next scene load.
            ClearForms(false, true);
        }

        private void OnMemoryWarning()
        {
            // Keeps the chain, and destroys cached forms only when DisableCache is false.
            ClearForms(true, false);
        }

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
            // Only cached forms that are closed and not in the chain are destroyed, and they are
            // removed from _forms; DestroyForm skips destroyed instances through its bool check.
            foreach (var pair in _forms.Where(kvp => !kvp.Value.Form.IsOpened && _openedForms.All(state => (int)state.Form.Type != kvp.Key) && kvp.Value.Instance != null).ToList())
            {
                DestroyForm(pair.Value);
                _forms.Remove(pair.Key);
            }
        }

        #endregion

        #region Events

        private void UpdateFormChainOpened()
        {
            // True exactly when at least one form is in the chain.
            FormsChainOpened.Set(_openedForms != null && _openedForms.Count > 0);
        }

        /// <summary>
        /// Passes the form component, not the FormState, so subscribers never see the stored
        /// context state.
        /// </summary>
        private void RaiseFormStateChanged(FormState state)
        {
            if (OnFormStateChanged != null)
            {
                OnFormStateChanged(state.Form);
            }
        }

        #endregion
    }
}
