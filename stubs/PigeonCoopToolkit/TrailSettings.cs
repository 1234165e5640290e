// Stand-in for the PigeonCoopToolkit trail effect's settings (PigeonCoopToolkit.Effects.Trails).
using UnityEngine;

namespace PigeonCoopToolkit.Effects.Trails
{
    public class TrailSettings
    {
        public Material TrailMaterial;
    }
}
