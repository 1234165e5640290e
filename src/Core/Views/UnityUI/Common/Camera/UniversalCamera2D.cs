/*
 * Variant of UniversalCamera3D that adds no members of its own and requires a Camera component on
 * the same object.
 */
namespace Assets.Core.Views.UnityUI.Common.Camera
{
    using UnityEngine;

    [RequireComponent(typeof(UnityEngine.Camera))]
    public class UniversalCamera2D : UniversalCamera3D
    {
    }
}
