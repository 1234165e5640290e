/*
 * Serializable occupation states with implicit values: Starting 0, CollectionDelay 1 and
 * Collecting 2.
 */
using System;

namespace Assets.Core.Model.Gameplay.Occupation
{
	[Serializable]
	public enum OccupationState {
		Starting,
		CollectionDelay,
		Collecting
	}
}
