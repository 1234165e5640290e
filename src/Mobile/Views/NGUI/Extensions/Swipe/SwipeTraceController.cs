/*
 * Draws a fading trace widget for each finished swipe and plays a one-off fatality effect when
 * enough traces are alive at once. Start subscribes OnSwipe to the swipe handler. Each swipe
 * clones TraceTemplate, sizes, rotates and places the clone from the handler's press and release
 * data, and keeps it in _traces until its tween finishes and destroys it. FatalityTrace is a
 * single reused widget; when its tween ends it hides and clears the remaining traces, as does
 * disabling the component.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Mobile.Views.NGUI.Extensions.Swipe
{
    /// <summary>
    /// Renders swipe traces with UI widgets (traces are tweened and deleted when their tween finishes; a long series shows the fatality trace)
    /// </summary>
    public class SwipeTraceController : MonoBehaviour
    {
        public SwipeHandler SwipeHandler;
        public float WidthMultiplier = 1f;
        public UIWidget TraceTemplate;
        public int MaxTraceWidth;
        public int MinTraceWidth;
        public UIWidget FatalityTrace;
        public int FatalitySeriaLength;
        /// <summary>
        /// Holds the clones whose tweens are still running; its Count decides when a fatality
        /// series is reached.
        /// </summary>
        private readonly List<GameObject> _traces = new List<GameObject>();

        protected void Start()
        {
            // A SwipeHandler must be assigned or present on the same object, because the
            // subscription below dereferences it.
            if (!SwipeHandler)
            {
                SwipeHandler = GetComponent<SwipeHandler>();
            }
            SwipeHandler.OnSwipeDone += OnSwipe;
        }

        private void OnSwipe()
        {
            if (!TraceTemplate)
            {
                return;
            }
            var trace = NGUITools.AddChild(gameObject, TraceTemplate.gameObject).GetComponent<UIWidget>();
            var tween = trace.GetComponent<UITweener>();
            if (!tween)
            {
                return;
            }
            tween.enabled = true;
            _traces.Add(trace.gameObject);
            trace.width = GetTraceWidth();
            var angles = trace.transform.localEulerAngles;
            angles.z = SwipeHandler.Angle;
            trace.transform.localEulerAngles = angles;
            // The trace is centred on the midpoint of press and release, converted from screen to
            // world space through the current NGUI camera.
            var camera = UICamera.currentCamera;
            var point = camera.ScreenToWorldPoint((SwipeHandler.PressPosition + SwipeHandler.ReleasePosition) / 2f);
            trace.transform.position = point;
            // When the tween ends, the clone is destroyed and removed from _traces, so the count
            // only includes traces still animating.
            tween.SetOnFinished(() =>
            {
                DestroyObject(trace.gameObject);
                _traces.Remove(trace.gameObject);
            });
            // Example: with FatalitySeriaLength 3, a third swipe made while the two earlier traces
            // are still tweening calls ShowFatality, and so does each later swipe while the count
            // stays at or above 3.
            if (FatalitySeriaLength > 0 && FatalityTrace && _traces.Count >= FatalitySeriaLength)
            {
                ShowFatality();
            }
        }

        private void ShowFatality()
        {
            if (!FatalityTrace)
            {
                return;
            }
            var tween = FatalityTrace.GetComponent<UITweener>();
            if (!tween)
            {
                return;
            }
            FatalityTrace.gameObject.SetActive(true);
            tween.enabled = true;
            tween.SetOnFinished(OnFatalityFinished);
        }

        private int GetTraceWidth()
        {
            var width = (int)(SwipeHandler.ReleasePosition - SwipeHandler.PressPosition).magnitude;
            // A non-positive maximum is replaced by the larger side of the current camera, and the
            // field keeps that value for later swipes.
            if (MaxTraceWidth <= 0)
            {
                MaxTraceWidth = Mathf.Max(UICamera.currentCamera.pixelWidth, UICamera.currentCamera.pixelHeight);
            }
            if (MinTraceWidth < 0)
            {
                MinTraceWidth = 0;
            }
            if (MinTraceWidth > MaxTraceWidth)
            {
                MinTraceWidth = MaxTraceWidth;
            }
            // Example: a swipe from (0,0) to (300,400) has length 500; with Min 100 and Max 400 it
            // clamps to 400, and WidthMultiplier 1.5 gives 600.
            return (int)(Mathf.Clamp(width, MinTraceWidth, MaxTraceWidth) * WidthMultiplier);
        }

        protected void OnDisable()
        {
            ClearTraces();
        }

        private void ClearTraces()
        {
            // Unity's bool check skips traces that were already destroyed; the list is emptied
            // afterwards in every case.
            var shouldClear = _traces.Where((o, i) => o);
            foreach (var trace in shouldClear)
            {
                DestroyObject(trace);
            }
            _traces.Clear();
        }

        private void OnFatalityFinished()
        {
            if (FatalityTrace)
            {
                FatalityTrace.gameObject.SetActive(false);
            }
            ClearTraces();
        }
    }
}
