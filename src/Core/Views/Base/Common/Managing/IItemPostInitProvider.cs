/*
 * Raises ItemPostInit with a GameObject through OnInitGameObjectDelegate, and lists the
 * GameObjects that already exist.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Managing
{
    public interface IItemPostInitProvider
    {
        event OnInitGameObjectDelegate ItemPostInit;
        IEnumerable<GameObject> GetExistingObjects();
    }
}
