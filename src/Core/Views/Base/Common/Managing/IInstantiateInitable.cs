/*
 * Declares a delegate that takes a GameObject, and a parameterless InstantiateInit hook.
 */
namespace Assets.Core.Views.Base.Common.Managing
{
    public delegate void OnInitGameObjectDelegate(UnityEngine.GameObject target);

    public interface IInstantiateInitable
    {
        void InstantiateInit();
    }
}
