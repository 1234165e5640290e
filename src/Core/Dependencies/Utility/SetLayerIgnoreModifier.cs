using UnityEngine;

namespace Assets.Core.Dependencies.Utility
{
    /// <summary>
    /// Keeps its object's layer when GameObjectInstantiateExtension.SetLayer passes over it; with
    /// Recursively, the layers of its children are kept too.
    /// </summary>
    public class SetLayerIgnoreModifier : MonoBehaviour
    {
        public bool Recursively;
    }
}
