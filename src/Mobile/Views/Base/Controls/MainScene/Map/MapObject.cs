/*
 * A map tile component whose identity is its grid cell. Hashing and equality use only MapPos,
 * whatever the MapType. Awake caches the transform that Description rotates and parks.
 */
using System;
using UnityEngine;
using Assets.Core.Model.Gameplay.Map;

namespace Assets.Mobile.Views.Base.Controls.MainScene.Map {
    public class MapObject : MonoBehaviour, IEquatable<MapObject>
    {
        public MapPosStruct MapPos;
        public byte MapType { get; set; }

        [HideInInspector] public Transform CachedTransform;
        private void Awake()
        {
            CachedTransform = transform;
        }

        public override int GetHashCode()
        {
            return MapPos.GetHashCode();
        }

        public bool Equals(MapObject other)
        {
            return MapPos.Equals(other.MapPos);
        }
    }
}
