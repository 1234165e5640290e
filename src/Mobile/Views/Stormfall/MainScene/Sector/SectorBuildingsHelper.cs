/*
 * Scene-wide lookup of per-building data set in the inspector: sounds by type id, offsets by type
 * and minimum level, custom depths by slot, and lists of slots and types that need special
 * handling. Awake registers the single instance in a static field and OnDestroy clears it. The
 * static getters read from that instance, and most of them return null or false when it is absent
 * or their list is null or empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Views.Base.Sound;
using UnityEngine;

namespace Assets.Mobile.Views.Stormfall.MainScene.Sector
{
	public class SectorBuildingsHelper : MonoBehaviour
	{
		#region Class BuildingSound

		[Serializable]
		public class BuildingSound
		{
			public int TypeId;
			public SoundAsset SoundAsset;
		}

		#endregion

		#region Class BuildingOffset

		[Serializable]
		public class BuildingOffset
		{
			public int TypeId;
			public int MinLevel;
			public Vector2 DetailsOffset;
			public Vector2 StaticImageOffset;
		}

		#endregion

		#region Class BuildingCustomDepth

		[Serializable]
		public class BuildingCustomDepth
		{
			public int SlotId;
			public int BuildingDepth;
		}

		#endregion

		#region Inspector fields

		public SoundAsset DefaultSoundAsset;
		public List<BuildingSound> Sounds;
		public List<BuildingOffset> Offsets;
		public List<BuildingCustomDepth> CustomDepths;
		public List<int> SlotsWithDepth;
		public List<int> BuildingsTypeIdsWithFullClickArea;
		#endregion
		#region Fields
		
		private static SectorBuildingsHelper _currentHelper;

		#endregion

		#region Static

		public static SoundAsset GetBuildingAudio(int typeId)
		{
			// Returns null, not DefaultSoundAsset, when no helper is registered. A type id with no
			// entry gets DefaultSoundAsset.
			if (_currentHelper == null) return null;

			var sound = _currentHelper.Sounds.FirstOrDefault(s => s.TypeId == typeId);
			return sound == null ? _currentHelper.DefaultSoundAsset : sound.SoundAsset;
		}

		public static BuildingOffset GetOffset(int typeId, int level)
		{
			if (_currentHelper == null || _currentHelper.Offsets == null || _currentHelper.Offsets.Count == 0) return null;

			// Find returns the first entry in list order whose type matches and whose MinLevel is
			// at most level, not the one with the highest MinLevel. With entries (type 5, MinLevel
			// 1) and then (type 5, MinLevel 10), level 12 gets the first entry. Entries with
			// higher thresholds must therefore be listed first.
			return _currentHelper.Offsets.Find(o => o.TypeId == typeId && level >= o.MinLevel);
		}

		public static BuildingCustomDepth GetCustomDepth(int slotId)
		{
			if (_currentHelper == null || _currentHelper.CustomDepths == null || _currentHelper.CustomDepths.Count == 0) return null;

			return _currentHelper.CustomDepths.Find(d => d.SlotId == slotId);
		}

		public static bool SlotNeedsDepth(int slotId)
		{
			if (_currentHelper == null || _currentHelper.SlotsWithDepth == null || _currentHelper.SlotsWithDepth.Count == 0) return false;

			return _currentHelper.SlotsWithDepth.IndexOf(slotId) >= 0;
		}

		public static bool IsBuildingWithFullCkickArea(int typeId)
		{
			if(_currentHelper == null || _currentHelper.BuildingsTypeIdsWithFullClickArea == null || _currentHelper.BuildingsTypeIdsWithFullClickArea.Count == 0) return false;

			return _currentHelper.BuildingsTypeIdsWithFullClickArea.IndexOf(typeId) >= 0;
		}
		#endregion

		#region Unity Code

		protected void Awake()
		{
			// A second helper that wakes while one is registered throws, so only one can be active
			// at a time.
			if (_currentHelper != null) throw new InvalidOperationException("Cannot add multiple SectorBuildingsHelpers at once");

			_currentHelper = this;
		}

		protected void OnDestroy()
		{
			// Clears the static field whichever instance is destroyed.
			_currentHelper = null;	
		}

		#endregion
	}
}
