namespace Assets.Core.Views.Base.Common.Animations.TimelineActions
{
    /// <summary>
    /// The sound side of the animation timelines. Slow motion tells it the time scale at once, so
    /// timeline sounds play at the slowed scale until slow motion ends.
    /// </summary>
    public static class PlaySoundTimelineAction
    {
        public const float NormalTimeScale = 1f;

        private static float _timeScale = NormalTimeScale;

        /// <summary>
        /// The time scale timeline sounds play at: NormalTimeScale outside slow motion.
        /// </summary>
        public static float TimeScale
        {
            get { return _timeScale; }
        }

        public static void EnableSlowMotion(float timeScale)
        {
            _timeScale = timeScale;
        }

        public static void DisableSlowMotion()
        {
            _timeScale = NormalTimeScale;
        }
    }
}
