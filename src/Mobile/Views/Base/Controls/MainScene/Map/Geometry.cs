namespace Assets.Mobile.Views.Base.Controls.MainScene.Map
{
    using UnityEngine;

    /// <summary>
    /// Mesh data being built: vertices with their UVs and colours, and triangle indices.
    /// </summary>
    public class Geometry
    {
        public readonly BetterList<Vector3> Verts = new BetterList<Vector3>();
        public readonly BetterList<Vector2> Uvs = new BetterList<Vector2>();
        public readonly BetterList<Color> Colors = new BetterList<Color>();
        public readonly BetterList<int> Indices = new BetterList<int>();

        public void Clear()
        {
            Verts.Clear();
            Uvs.Clear();
            Colors.Clear();
            Indices.Clear();
        }
    }
}
