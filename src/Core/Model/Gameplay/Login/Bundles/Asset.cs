using Json;

namespace Assets.Core.Model.Gameplay.Login.Bundles
{
    /// <summary>
    /// An object of a bundle, found by its name.
    /// </summary>
    public class Asset
    {
        public enum Types
        {
            GameObject,
            Texture,
            Scene,
            Sprite,
        }

        [Json("n")]
        public string Name;

        [Json("t")]
        public Types Type;
    }
}
