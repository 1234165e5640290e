/*
 * Registers its GameObject under Name in ExternalRouteFollower's static target table, so followers
 * can look it up by name. This also runs in edit mode. Reset defaults Name to the GameObject's
 * name.
 */
using Assets.Core.Views.Base.Common.Animations;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.MainScene.Sector
{
    [ExecuteInEditMode]
    public class ExternalFollowerTarget : MonoBehaviour
    {
        public string Name;

        protected void Reset()
        {
            if (string.IsNullOrEmpty(Name))
            {
                Name = gameObject.name;
            }
        }

        protected void Awake()
        {
            if (!string.IsNullOrEmpty(Name))
            {
                // TryAddTarget never overwrites, so if the name is already taken, the first object
                // registered under it stays.
                ExternalRouteFollower.TryAddTarget(Name, gameObject);
            }
        }

        protected void OnDestroy()
        {
            // Frees the name for a target that replaces this one, as a reloaded scene's does.
            if (!string.IsNullOrEmpty(Name) && ExternalRouteFollower.GetTarget(Name) == gameObject)
            {
                ExternalRouteFollower.TryRemoveTarget(Name);
            }
        }
    }
}
