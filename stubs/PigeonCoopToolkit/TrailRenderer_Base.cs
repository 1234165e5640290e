// Stand-in for the PigeonCoopToolkit trail effect's base component
// (PigeonCoopToolkit.Effects.Trails.TrailRenderer_Base): holds its settings and draws nothing.
using UnityEngine;

namespace PigeonCoopToolkit.Effects.Trails
{
    public class TrailRenderer_Base : MonoBehaviour
    {
        public TrailSettings TrailData = new TrailSettings();
    }
}
