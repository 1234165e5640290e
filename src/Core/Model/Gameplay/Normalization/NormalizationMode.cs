namespace Assets.Core.Model.Gameplay.Normalization {
    /// <summary>
    /// Full is 0, so a default mode means full normalization. Light is 1.
    /// </summary>
    public enum NormalizationMode {
        /// <summary> полная нормализация </summary>
        Full,
        /// <summary> нормализация временных эффектов </summary>
        Light
    } 
}
