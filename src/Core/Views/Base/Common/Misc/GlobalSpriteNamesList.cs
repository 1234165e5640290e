/*
 * Keeps a static registry of icon name lists keyed by IconsListType. Each component adds itself in
 * Awake and is removed in OnDestroy. GetIconsNames returns the Icons of the live component of that
 * type, or null if none is registered.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Misc
{
	public class GlobalSpriteNamesList : MonoBehaviour
	{
		public enum IconsListType
		{
			Locations,
			Resources,
			SectorSkins,
			Avatars,
			SkillTypes,
			Skills,
			Towers,
			SectorSlots,
			EmittersBigPreviews,
			EmittersSmallPreviews,
			Languages,
			DynamicLocations
		}

		public IconsListType Type;

		public List<string> Icons;

		private static readonly Dictionary<Int32, GlobalSpriteNamesList> _items = new Dictionary<int, GlobalSpriteNamesList>();

		public static List<string> GetIconsNames(IconsListType type)
		{
			GlobalSpriteNamesList iconsList;
			if (_items.TryGetValue((Int32) type, out iconsList))
				return iconsList.Icons;
			return null;
		}

		protected void Awake()
		{
			// Indexer assignment lets a later component with the same Type overwrite the entry
			// instead of throwing as Add would.
			_items[(Int32) Type] = this;
		}

		protected void OnDestroy()
		{
			_items.Remove((Int32) Type);
		}
	}
}
