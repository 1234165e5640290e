using Json;

namespace Assets.Core.Model.Gameplay.Users.Data
{
    /// <summary>
    /// Per-user client settings. The one-letter JSON keys are the serialized names, so renaming one
    /// changes what is written and read.
    /// </summary>
    public class UserGameSettings : IUpdatable<UserGameSettings>
    {
        [JsonAttribute("s")]
        public bool SoundsEnabled;

        [JsonAttribute("m")]
        public bool MusicEnabled;

        [JsonAttribute("l")]
        public bool SlidingSectorEnabled;

        [JsonAttribute("g")]
        public bool MapGridEnabled;

        [JsonAttribute("a")]
        public bool AnimationEnabled;

        [JsonAttribute("f")]
        public bool InteractiveFullScreenMode;

        [JsonAttribute("c")]
        public string LocaleName;
        
        [JsonAttribute("z")]
        public double ZoomValue;

        /// <summary>
        /// Copies every field from other, including a null LocaleName, then queues the settings
        /// wrapper's change event.
        /// </summary>
        public void Update(UserEditGuard user, UserGameSettings other)
        {
            SoundsEnabled = other.SoundsEnabled;
            MusicEnabled = other.MusicEnabled;
            SlidingSectorEnabled = other.SlidingSectorEnabled;
            MapGridEnabled = other.MapGridEnabled;
            AnimationEnabled = other.AnimationEnabled;
            InteractiveFullScreenMode = other.InteractiveFullScreenMode;
            LocaleName = other.LocaleName;
            ZoomValue = other.ZoomValue;

            user.GameSettings.OnChanged.Enqueue();
        }

        /// <summary>
        /// Combines fields by multiply-by-397 then XOR; int overflow wraps in the default unchecked
        /// context. Reordering the lines changes the resulting values.
        /// </summary>
        public int CalcHash()
        {
            var hash = SoundsEnabled.GetHashCode();
            hash = (hash*397) ^ SoundsEnabled.GetHashCode();
            hash = (hash*397) ^ MusicEnabled.GetHashCode();
            hash = (hash*397) ^ SlidingSectorEnabled.GetHashCode();
            hash = (hash*397) ^ MapGridEnabled.GetHashCode();
            hash = (hash*397) ^ AnimationEnabled.GetHashCode();
            hash = (hash*397) ^ InteractiveFullScreenMode.GetHashCode();
            hash = (hash*397) ^ ZoomValue.GetHashCode();
            // A null locale contributes 0 instead of throwing.
            hash = (hash*397) ^ (LocaleName == null ? 0 : LocaleName.GetHashCode());
            return hash;
        }
    }
}
