/*
 * Creates an ITweenMixer attached to a given parent GameObject.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Animations.Tweeners
{
    public interface ITweenerFactory
    {
        ITweenMixer Create(GameObject parent);
    }
}
