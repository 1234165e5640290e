using JetBrains.Annotations;

namespace Assets.Core.Views.Base.Common.Animations.Tweeners
{
    /// <summary>
    /// Once is 0 and so the default. Once and PingPong disable themselves at the end; only Loop
    /// keeps running until stopped manually.
    /// </summary>
    public enum TweenStyle
    {
        /// <summary>
        /// The tween will run once from its start to its end value, after which it will be disabled.
        /// </summary>
        [UsedImplicitly]
        Once,

        /// <summary>
        /// The tween will time-wise run from its start to its end value, and after that will run in
        /// the opposite direction until it returns to its original value. After this it disables itself.
        /// </summary>
        [UsedImplicitly]
        PingPong,

        /// <summary>
        /// The tween will run from its start to its end value at the beginning of each cycle until
        /// stopped manually.
        /// </summary>
        [UsedImplicitly]
        Loop,
    }
}
