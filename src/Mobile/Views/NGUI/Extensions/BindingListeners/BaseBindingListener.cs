/*
 * Base for components that call OnChange when one of four sources reports a change: a binding's
 * processed value, a localizer finishing, a layout repositioning, or a widget changing size or
 * position. Start resolves and subscribes the sources that a subclass enables through the
 * Enable...Processing overrides. If any enabled source exists, Start then runs OnStart and one
 * initial OnChange. After Start, widget handlers are added on each enable and removed on disable.
 * This class never unsubscribes the other sources.
 */
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Mobile.Views.NGUI.Extensions.Layouts;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.BindingListeners {
    public abstract class BaseBindingListener : MonoBehaviour {
        public BaseBinding Binding;
        public UILocalize Localizer;
        public BaseLayout Layout;
        public UIRect Widget;

        /// <summary>
        /// When set, every enable calls OnChange, separately from the call Start makes.
        /// </summary>
        public bool RaiseOnEnable;

        /// <summary>
        /// Stays false until the end of Start. The first OnEnable, which Unity runs before Start,
        /// therefore does not subscribe the widget twice.
        /// </summary>
        private bool _widgetSubscribed;

        protected virtual bool EnableBindingProcessing {
            get { return true; }
        }

        protected virtual bool EnableLocalizerProcessing {
            get { return true; }
        }

        protected virtual bool EnableLayoutProcessing {
            get { return true; }
        }

        protected virtual bool EnableWidgetProcessing {
            get { return true; }
        }


        protected void Start() {
            // With nothing assigned, enabled source kinds are looked up on this object in
            // order; later kinds are skipped once one has been found.
            var symbolFound = true;
            if (EnableBindingProcessing) {
                if (!Binding && !Layout && !Localizer && !Widget) {
                    Binding = GetComponent<BaseBinding>();
                }

                // A Binding, whether assigned or just found, clears symbolFound, which stops the
                // automatic lookup of the other kinds.
                if (Binding) {
                    Binding.OnBindingValueProcessed += OnChange;
                    symbolFound = false;
                }
            }

            if (EnableLocalizerProcessing) {
                if (!Binding && !Layout && !Localizer && !Widget) {
                    if (symbolFound) {
                        Localizer = GetComponent<UILocalize>();
                        symbolFound = !Localizer;
                    }
                }

                if (Localizer) {
                    Localizer.OnLocalized += OnChange;
                }
            }

            if (EnableLayoutProcessing) {
                if (!Binding && !Layout && !Localizer && !Widget) {
                    if (symbolFound) {
                        Layout = GetComponent<BaseLayout>();
                        symbolFound = !Layout;
                    }
                }

                if (Layout) {
                    Layout.OnRepostion += OnChange;
                }
            }

            if (EnableWidgetProcessing) {
                if (!Binding && !Layout && !Localizer && !Widget) {
                    if (symbolFound) {
                        Widget = GetComponent<UIWidget>();
                    }
                }

                // Subscribes whatever Widget is set, whether assigned in the inspector or just
                // found.
                SubscribeWidget();
            }

            _widgetSubscribed = EnableWidgetProcessing;

            // The initial call runs only if an enabled source resolved. For example, with nothing
            // assigned and no binding, localizer, layout or UIWidget on the object, OnStart and
            // OnChange are skipped.
            if ((EnableBindingProcessing && Binding) ||
                (EnableLocalizerProcessing && Localizer) ||
                (EnableLayoutProcessing && Layout) ||
                (EnableWidgetProcessing && Widget)) {
                OnStart();
                OnChange();
            }
        }

        protected abstract void OnChange();

        protected void OnEnable() {
            if (_widgetSubscribed) {
                SubscribeWidget();
            }

            if (RaiseOnEnable) {
                OnChange();
            }
        }

        protected void OnDisable() {
            OnDisabled();
        }

        protected virtual void OnDisabled() {
            UnsubscribeWidget();
        }

        protected virtual void SubscribeWidget() {
            if (!Widget) return;

            Widget.OnSizeChanged += OnChange;
            Widget.OnPositionChanged += OnChange;
        }

        protected virtual void UnsubscribeWidget() {
            // Skips unsubscribing before Start has run, because nothing has been added yet.
            if (!Widget || !_widgetSubscribed) return;

            Widget.OnSizeChanged -= OnChange;
            Widget.OnPositionChanged -= OnChange;
        }

        protected virtual void OnStart() {}

        [ContextMenu("Reset")]
        public void Do() {
            OnChange();
        }
    }
}
