using System;
using System.Collections;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.UI
{
    /// <summary>
    /// A scroll view that reports its relative moves and can reset its position a frame later,
    /// once the content has been laid out.
    /// </summary>
    public class ScrollView : UIScrollView
    {
        public event Action<Vector3> OnRelativeMove;

        /// <summary>
        /// True while the content is dragged past its bounds.
        /// </summary>
        public bool IsConstraintDrag { get; protected set; }

        /// <summary>
        /// True while the content still moves on after such a drag.
        /// </summary>
        public bool OnMomentumAfterConstraintDrag { get; protected set; }

        public new void MoveRelative(Vector3 relative)
        {
            base.MoveRelative(relative);
            if (OnRelativeMove != null)
            {
                OnRelativeMove(relative);
            }
        }

        public void ResetOnNextFrame()
        {
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(ResetNextFrame());
            }
        }

        private IEnumerator ResetNextFrame()
        {
            yield return null;
            ResetPosition();
        }
    }
}
