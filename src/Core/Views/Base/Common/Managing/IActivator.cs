/*
 * Activates or deactivates a GameObject. The optional callback receives that GameObject and
 * defaults to null, so callers may omit it.
 */
using System;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Managing
{
    public interface IActivator
    {
        void Activate(GameObject @object, Action<GameObject> onActivated = null);
        void Deactivate(GameObject @object, Action<GameObject> onDectivated = null);
    }
}
