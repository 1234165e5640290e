/*
 * Ties a sound group's active-member count to this object's enabled state: enabling adds one to
 * the controller registered under GroupName, and disabling removes one.
 */
using Assets.Core.Dependencies;
using Assets.Core.Views.Base.Common.Animations.Tweeners;
using Assets.Core.Views.Base.Common.Misc.PropertyAttributes;
using UnityEngine;

namespace Assets.Core.Views.Base.Sound
{
    public class GroupSound : MonoBehaviour
    {
        public string GroupName;

        protected void OnEnable()
        {
            SoundGroupController.Increment(GroupName);
        }

        protected void OnDisable()
        {
            SoundGroupController.Decrement(GroupName);
        }
    }
}
