/*
 * Unity component that only carries a count, IgnoreCount, defaulting to 1.
 */
using Assets.Core.ViewModel.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Bindings.Core
{
    public class IgnoreMasterPath : MonoBehaviour
    {
        public int IgnoreCount = 1;    
    }
}
