/*
 * Wraps the tower's list of fortifications under a single JSON key.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Locations.Towers
{
    public class TowerFortificationData
    {
        [JsonAttribute("t")]
        public List<TowerFortification> Fortifications;
    }
}
