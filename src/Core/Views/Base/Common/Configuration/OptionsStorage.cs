/*
 * Holds an HSL material and a list of named HSL presets, with lookups by name or by exact HSL
 * value. Name matching ignores case under the current culture. Each lookup returns the first
 * match, or null or -1 when the list is missing or nothing matches.
 */
using System;
using System.Collections.Generic;

using Assets.Core.Dependencies.Config;

using UnityEngine;

namespace Assets.Core.Views.Base.Common.Configuration
{
	[Serializable]
	public class OptionsStorage : ProjectConfigurationObject<OptionsStorage> 
	{
		public Material HslMaterial;
		public List<HslPreset> HslPresets;

		[Serializable]
		public class HslPreset
		{
			public string Name;
			public Vector3 Hsl;

			public override string ToString()
			{
				return string.Format("{0} {1}", Name, Hsl);
			}
		}

		public HslPreset GetPresetByName(string presetName)
		{
			if (HslPresets == null)
			{
				return null;
			}

			int presetIdx = GetPresetIndexByName(presetName);
			return presetIdx >= 0 ? HslPresets[presetIdx] : null;
		}

		public HslPreset GetPresetByHsl(Vector3 hsv)
		{
			if (HslPresets == null)
			{
				return null;
			}

			int presetIdx = GetPresetIndexByHsl(hsv);
			return presetIdx >= 0 ? HslPresets[presetIdx] : null;
		}

		public int GetPresetIndexByHsl(Vector3 hsl)
		{
			if (HslPresets == null)
			{
				return -1;
			}

			for (int i = 0; i < HslPresets.Count; i++)
			{
				// Unity's Vector3 equality tolerates tiny float differences, so nearly equal
				// values also match.
				if (HslPresets[i].Hsl == hsl)
				{
					return i;
				}
			}

			return -1;
		}

		public int GetPresetIndexByName(string presetName)
		{
			// Requires HslPresets to be non-null; GetPresetByName checks this before calling, but
			// direct callers do not get that check.
			for (int i = 0; i < HslPresets.Count; i++)
			{
				if (string.Equals(HslPresets[i].Name, presetName, StringComparison.CurrentCultureIgnoreCase))
				{
					return i;
				}
			}

			return -1;
		}
	}
}
