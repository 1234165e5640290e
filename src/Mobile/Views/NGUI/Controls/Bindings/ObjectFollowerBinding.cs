/*
 * Keeps its own GameObject at the world position of one entry of FollowTo, chosen by a bound int
 * index or bool flag. Bind reads the property at Path as one or both of these types and subscribes
 * to it. OnChange turns the value into an index and caches that entry's transform. Update then
 * copies the cached position every frame.
 */
namespace Assets.Mobile.Views.NGUI.Controls.Bindings
{
    using System.Collections.Generic;
    using Assets.Core.ViewModel.Common.Contextes.Core;
    using Assets.Core.Views.Base.Common.Bindings.Core;
    using Assets.Core.Views.Base.Common.Bindings.Core.Helpers;

    using UnityEngine;

    /// <summary>
    /// The object follower binding.
    /// </summary>
    [AddComponentMenu("Braredex/Bindings/Game/Object Follower Binding")]
    public class ObjectFollowerBinding : Binding
    {
        public List<GameObject> FollowTo;

        public Property<int> FollowToIndex;

        public Property<bool> FollowToFlag;

        private Transform target;

        protected override void Bind()
        {
            var property = FindProperty(Path);

            if (property == null)
            {
                return;
            }

            // Both reads run, so either type can match; when both succeed, OnChange uses the
            // index.
            var followToIndex = PropertiesHelper.TryGetProperty(property, out FollowToIndex);
            var followToFlag = PropertiesHelper.TryGetProperty(property, out FollowToFlag);

            if (!followToIndex && !followToFlag)
            {
                return;
            }
            
            property.OnChange += OnChange;
        }
        
        protected override void OnChange()
        {
            // Clearing first means that every early return below stops the following.
            this.target = null;
            if (this.FollowTo == null || this.FollowTo.Count == 0)
            {
                return;
            }

            var displayedIndex = 0;
            if (FollowToIndex != null)
            {
                displayedIndex = FollowToIndex;
            }
            else if (FollowToFlag != null)
            {
                // A flag maps false to entry 0 and true to entry 1, so FollowTo needs two entries
                // for true.
                displayedIndex = FollowToFlag ? 1 : 0;
            }

            // An index out of range, such as 3 with three entries, leaves the object where it is.
            if (displayedIndex < 0 || displayedIndex >= this.FollowTo.Count)
            {
                return;
            }
            
            this.target = this.FollowTo[displayedIndex].transform;

            base.OnChange();
        }

        protected void Update()
        {
            // A destroyed target also tests false here, so Update stops moving the object.
            if (!this.target)
            {
                return;
            }

            this.gameObject.transform.position = target.position;
        }
    }
}
