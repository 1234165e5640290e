/*
 * Keeps a list binding from creating every view at once. Contexts added to the list are queued,
 * and each check pops one and fetches a view for it, but only when the camera's edge is near the
 * edge view in the chosen direction. Update is also run after every list change through
 * RaiseUpdated, and it spaces the checks with a frame counter. Removals and unbinding take
 * contexts out of the queue, and changed views are re-pointed to new contexts by position.
 */
using System.Collections.Generic;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Dependencies.Utility;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.UnityUI.Common.Cameras;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Bindings.Collections
{
    public class LazyContextListBinding : ContextListBinding
    {
        /// <summary>
        /// OnStart falls back to a UUIDragCamera on the same object; while this stays null, no view
        /// is ever loaded.
        /// </summary>
        public UUIDragCamera TargetCamera;
        public LazyLoadHelper.Direction Direction;
        /// <summary>
        /// Copied into the base Container in OnStart; it is the edge reference while no view exists
        /// yet.
        /// </summary>
        public GameObject ContainerTarget;
        /// <summary>
        /// Updates skipped after each successful load. With 1, a load is followed by one skipped
        /// Update and then the next check, so at most one view is created every other frame.
        /// </summary>
        public int MinFramesDelta = 1;
        /// <summary>
        /// Updates skipped before the first load check after start.
        /// </summary>
        public int PreDelayFrames;
        /// <summary>
        /// Largest edge distance, in world units, at which the next view is still loaded (see
        /// LazyLoadHelper.IsCloseToEdge).
        /// </summary>
        public float MinDistance;
        private int _framesToLoad;
        /// <summary>
        /// Queue of contexts that have no view yet; entries leave from the front.
        /// </summary>
        protected readonly List<IContext> ObjectsToLoad = new List<IContext>();

        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        protected override void OnStart()
        {
            if (TargetCamera == null)
            {
                TargetCamera = GetComponent<UUIDragCamera>();
            }

            // Both are set before base.OnStart, so a load check triggered during the base start
            // already finds the container and the delay.
            Container = ContainerTarget;
            _framesToLoad = PreDelayFrames;
            base.OnStart();
        }

        protected void Update()
        {
            // A positive counter means this call is still inside the delay; every call, including
            // the one from RaiseUpdated, uses up one frame.
            if (_framesToLoad > 0)
            {
                _framesToLoad--;
                return;
            }

            // After a load it waits MinFramesDelta calls; when nothing was needed, it checks again
            // on the next call.
            _framesToLoad = TryToLoad() ? MinFramesDelta : 0;
        }

        [ContextMenu("TryToLoad")]
        private bool TryToLoad()
        {
            if (TargetCamera == null)
            {
                return false;
            }

            if (!IsLoadNeeded())
            {
                return false;
            }

            LoadNextObject();
            return true;
        }

        private void LoadNextObject()
        {
            // Null entries are logged and dropped so that one bad entry does not stall the queue;
            // the first non-null context gets its view and the loop ends.
            while (ObjectsToLoad.Count > 0)
            {
                var objToLoad = PopNextObject();
                if (objToLoad != null)
                {
                    FectchEnabledView(objToLoad);
                    return;
                }

                Log.Warn("Tried to load null reference");
            }
        }

        private IContext PopNextObject()
        {
            if (ObjectsToLoad == null || ObjectsToLoad.Count == 0)
            {
                return null;
            }

            var result = ObjectsToLoad[0];
            ObjectsToLoad.RemoveAt(0);
            return result;
        }

        protected virtual bool IsLoadNeeded()
        {
            if (ObjectsToLoad == null || ObjectsToLoad.Count == 0)
            {
                return false;
            }

            GameObject lastObject;
            // With no views yet, the container itself is the edge reference.
            if (Views == null || Views.Count == 0)
            {
                lastObject = Container;
            }
            else
            {
                // Top-to-bottom and left-to-right measure against the last view; the two reverse
                // directions measure against the first.
                switch (Direction)
                {
                    case LazyLoadHelper.Direction.FromTopToBottom:
                        {
                            lastObject = Views[Views.Count - 1].gameObject;
                            break;
                        }
                    case LazyLoadHelper.Direction.FromBottomToTop:
                        {
                            lastObject = Views[0].gameObject;
                            break;
                        }
                    case LazyLoadHelper.Direction.FromLeftToRight:
                        {
                            lastObject = Views[Views.Count - 1].gameObject;
                            break;
                        }
                    case LazyLoadHelper.Direction.FromRightToLeft:
                        {
                            lastObject = Views[0].gameObject;
                            break;
                        }
                    default:
                        throw new System.ArgumentOutOfRangeException();
                }
            }

            return LazyLoadHelper.IsCloseToEdge(TargetCamera, lastObject, Direction, MinDistance);
        }

        protected override void ListOnAdded(SmartIEnumerable<IContext> added)
        {
            foreach (var context in added)
            {
                ObjectsToLoad.Add(context);
            }

            // The base handler is not called, so added contexts get views only through the queue;
            // RaiseUpdated then runs a load check at once.
            RaiseUpdated();
        }

        /// <summary>
        /// Removed contexts leave the queue too, so none gets a view after it; the base class
        /// drops the views of those that already had them.
        /// </summary>
        protected override void ListOnRemoved(SmartIEnumerable<IContext> removed)
        {
            foreach (var context in removed)
            {
                ObjectsToLoad.Remove(context);
            }

            base.ListOnRemoved(removed);
        }

        /// <summary>
        /// Contexts still queued belong to the list being unbound, so they go with its views.
        /// </summary>
        protected override void Unbind()
        {
            ObjectsToLoad.Clear();
            base.Unbind();
        }

        protected override void RaiseUpdated()
        {
            // Runs a load check right after the base notification, so list changes do not wait for
            // the next frame.
            base.RaiseUpdated();

            Update();
        }

        protected override IEnumerable<VariableDataContext> GetChangedViews()
        {
            // Views and List are matched by index: the i-th view counts as changed when it holds a
            // different context from the i-th list entry.
            for (var i = 0; i < Views.Count; i++)
            {
                if (Views[i].Context != List[i])
                {
                    yield return Views[i];
                }
            }
        }

        protected override void SetChangedViews(List<VariableDataContext> changedViews, List<IContext> updatedContexts)
        {
            // Pairs by position, so updatedContexts[i] goes to changedViews[i].
            for (var i = 0; i < changedViews.Count; i++)
            {
                changedViews[i].SetContext(updatedContexts[i]);
            }
        }
    }
}
