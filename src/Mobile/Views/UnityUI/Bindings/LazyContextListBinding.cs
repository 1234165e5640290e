/*
 * Builds the views of a context list lazily instead of all at once. Contexts added to the list go
 * into a queue. Each frame, Update counts down a frame delay; when it reaches zero, it asks
 * LazyLoadHelper whether the camera's view is within MinDistance of the outermost view, or of the
 * container if there are no views. If so, it pops the next non-null context and passes it to
 * FectchEnabledView. After a load the next attempt waits MinFramesDelta frames; otherwise it
 * retries next frame. RaiseUpdated also runs Update, so a list change can load one view
 * immediately.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Dependencies.Utility;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.Views.UnityUI.Common;
using Assets.Core.Views.Base.Common.Bindings.Collections;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.Base.Common.Managing;
using Assets.Core.Views.UnityUI.Common.Cameras;
using UnityEngine;

namespace Assets.Mobile.Views.UnityUI.Bindings
{
    public class LazyContextListBinding : ContextListBinding
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public UUIDragCamera TargetCamera;
        public LazyLoadHelper.Direction Direction;
        public GameObject ContainerTarget;

        /// <summary>
        /// A load happens when the edge distance from LazyLoadHelper.GetDistance is at or below
        /// this value; negative distances also count.
        /// </summary>
        public float MinDistance;
        /// <summary>
        /// Countdown set after a successful load: with 1, the next frame only decrements, so loads
        /// happen at most every second frame; with 0, every frame.
        /// </summary>
        public int MinFramesDelta = 1;
        public int PreDelayFrames;
        /// <summary>
        /// When set, the initial delay is twice the sibling index, e.g. index 2 waits 4 frames,
        /// staggering sibling lists' first loads.
        /// </summary>
        public bool AutoSetPreDelay;

        /// <summary>
        /// Frames left before the next load attempt; positive values only get decremented.
        /// </summary>
        private int _framesToLoad;
        /// <summary>
        /// Contexts waiting for views, consumed from index 0 in the order they were added.
        /// </summary>
        protected readonly List<IContext> ObjectsToLoad = new List<IContext>();

        protected override void OnStart()
        {
            if (TargetCamera == null)
            {
                // Falls back to a camera on this GameObject; if there is still none, TryToLoad
                // never loads.
                TargetCamera = GetComponent<UUIDragCamera>();
            }

            Container = ContainerTarget;

            // A positive PreDelayFrames is ignored whenever AutoSetPreDelay is on.
            _framesToLoad = AutoSetPreDelay ? transform.GetSiblingIndex()*2 : PreDelayFrames;
            base.OnStart();
        }

        protected void Update()
        {
            if (_framesToLoad > 0)
            {
                _framesToLoad--;
            }
            else
            {
                // A failed attempt leaves the countdown at zero, so checks repeat every frame
                // until one succeeds.
                _framesToLoad = TryToLoad() ? MinFramesDelta : 0;
            }
        }

        [ContextMenu("TryToLoad")]
        private bool TryToLoad()
        {
            // Returning false keeps polling each frame rather than applying MinFramesDelta.
            if (TargetCamera == null)
            {
                return false;
            }

            if (!IsLoadNeeded())
            {
                return false;
            }

            // Counts as a success even when every remaining entry was null and nothing loaded, so
            // the delay still applies.
            LoadNextObject();

            return true;
        }

        private void LoadNextObject()
        {
            // Skips null entries until a non-null context is found or the queue is empty.
            while (ObjectsToLoad.Count > 0)
            {
                var objToLoad = PopNextObject();

                if (objToLoad != null)
                {
                    FectchEnabledView(objToLoad);
                    break;
                }

                Log.Warn("Tried to load null reference");
            }
        }

        /// <summary>
        /// Removes from the front, so order is first in, first out; returns null for an empty
        /// queue.
        /// </summary>
        private IContext PopNextObject()
        {
            if (ObjectsToLoad == null || ObjectsToLoad.Count == 0)
            {
                return null;
            }

            var loadItem = ObjectsToLoad[0];
            ObjectsToLoad.RemoveAt(0);
            return loadItem;
        }

        /// <summary>
        /// Picks the reference view by direction: downward and rightward lists measure from the
        /// last view, upward and leftward ones from the first.
        /// </summary>
        protected virtual bool IsLoadNeeded()
        {
            if (ObjectsToLoad == null || ObjectsToLoad.Count == 0)
            {
                return false;
            }

            GameObject lastObject;
            if (Views == null || Views.Count == 0)
            {
                // With no views yet, distance is measured from the container itself.
                lastObject = Container;
            }
            else
            {
                switch (Direction)
                {
                    case LazyLoadHelper.Direction.FromTopToBottom:
                        lastObject = Views[Views.Count - 1].gameObject;
                        break;
                    case LazyLoadHelper.Direction.FromBottomToTop:
                        lastObject = Views[0].gameObject;
                        break;
                    case LazyLoadHelper.Direction.FromLeftToRight:
                        lastObject = Views[Views.Count - 1].gameObject;
                        break;
                    case LazyLoadHelper.Direction.FromRightToLeft:
                        lastObject = Views[0].gameObject;
                        break;
                    default:
                        // A Direction value outside the four named ones throws here.
                        throw new ArgumentOutOfRangeException();
                }
            }

            return LazyLoadHelper.IsCloseToEdge(TargetCamera, lastObject, Direction, MinDistance);
        }

        /// <summary>
        /// The base is not called, so added items get no view here; they only join the queue and
        /// load as the camera approaches.
        /// </summary>
        protected override void ListOnAdded(SmartIEnumerable<IContext> added)
        {
            foreach (var contextItem in added)
            {
                ObjectsToLoad.Add(contextItem);
            }

            RaiseUpdated();
        }

        protected override void ListOnRemoved(SmartIEnumerable<IContext> removed)
        {
            // While items are still queued, removals are taken out of the queue first; the base
            // class then drops the views of removed items that already had them.
            if (ObjectsToLoad.Count > 0)
            {
                foreach (var contextItem in removed)
                {
                    ObjectsToLoad.Remove(contextItem);
                }

                base.ListOnRemoved(removed);
            }
            else
            {
                base.ListOnRemoved(removed);
            }
        }

        /// <summary>
        /// Contexts still queued belong to the list being unbound, so they go with its views.
        /// </summary>
        protected override void Unbind()
        {
            ObjectsToLoad.Clear();
            base.Unbind();
        }

        /// <summary>
        /// Runs Update after the base, so every list update also ticks the countdown or tries a
        /// load outside the frame loop.
        /// </summary>
        protected override void RaiseUpdated()
        {
            base.RaiseUpdated();
            Update();
        }

        /// <summary>
        /// Pairs view i with List[i] by position and lazily yields each view whose context no
        /// longer matches.
        /// </summary>
        protected override IEnumerable<VariableDataContext> GetChangedViews()
        {
            for (var i = 0; i < Views.Count; i++)
            {
                if (Views[i].Context != List[i])
                {
                    yield return Views[i];
                }
            }
        }

        /// <summary>
        /// Assigns contexts by position, so updatedContexts needs at least as many entries as
        /// changedViews.
        /// </summary>
        protected override void SetChangedViews(List<VariableDataContext> changedViews, List<IContext> updatedContexts)
        {
            for (var j = 0; j < changedViews.Count; j++)
            {
                changedViews[j].SetContext(updatedContexts[j]);
            }
        }
    }
}
