/*
 * Relays Unity's OnEnable and OnDisable as the OnEnabled and OnDisabled events, whose empty
 * default handlers mean raising them needs no null check.
 */
using System;
using UnityEngine;

namespace Assets.Core.Views.Base.Common
{
    public class ActivitySubscriber : MonoBehaviour
    {
        public event Action OnEnabled = () => { };
        public event Action OnDisabled = () => { };

        public void OnEnable()
        {
            OnEnabled();
        }

        public void OnDisable()
        {
            OnDisabled();
        }
    }
}
