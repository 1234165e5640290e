namespace Assets.Mobile.Views.Base.Controls.MainScene.Map
{
    using UnityEngine;

    /// <summary>
    /// A pointy-top hexagon in the x-y plane; Size is the distance from the centre to a corner.
    /// </summary>
    public class Hexagon
    {
        public Vector3 Center;
        public float Size;

        public float Width
        {
            get { return Mathf.Sqrt(3f) * Size; }
        }

        public float Height
        {
            get { return 2f * Size; }
        }

        /// <summary>
        /// Corner i of 0 to 5, counter-clockwise from the one at 30 degrees.
        /// </summary>
        public static Vector3 Corner(Vector3 center, float size, int i)
        {
            var angle = (60f * i + 30f) * Mathf.Deg2Rad;
            return new Vector3(center.x + size * Mathf.Cos(angle), center.y + size * Mathf.Sin(angle), center.z);
        }
    }
}
