using JetBrains.Annotations;

namespace Assets.Core.Views.Base.Common.Animations.Tweeners
{
    /// <summary>
    /// ByDemand is 0 and so the default: a tween left unset never starts on its own, only through
    /// PlayForward().
    /// </summary>
    public enum TweenRunType
    {
        /// <summary>
        /// The tween shall not be automatically run, instead it will be run only via a call to PlayForward().
        /// </summary>
        [UsedImplicitly]
        ByDemand,

        /// <summary>
        /// The tween will be launched on after the OnEnable-event of the monobehaviour.
        /// </summary>
        [UsedImplicitly]
        OnEnable,

        /// <summary>
        /// The tween will be started right before the Start-event of the monobehaviour.
        /// </summary>
        [UsedImplicitly]
        OnStart,
    }
}
