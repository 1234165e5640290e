/*
 * Places the two hero models for a battle scene: a user character on the left, and on the right
 * either another user character or, when none is given, a raid-location opponent.
 * InitRequiredPrefabsList must run first, since Instantiate reads the characters, raid type and
 * winner side it stores; it also lists the asset names of prefabs not yet held so they can be
 * loaded beforehand. Instantiate then pulls any missing prefab from AppView.Bundles, caches it and
 * spawns the models under the hero points. PlayBegining and PlayEnding then set poses through each
 * spawned BattleHeroAnimationController.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay.Raids.Data;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Views.Base;
using UnityEngine;
using CharacterInfo = Assets.Core.Model.Gameplay.Static.Data.CharacterInfo;

namespace Assets.Mobile.Views.Nords.Controls.Battleground
{
	public class BattleHeroesController : MonoBehaviour
	{

		/// <summary>
		/// Maps a race and gender pair to a hero model; Prefab may start empty and is then filled
		/// from the bundle named by PrefabName.
		/// </summary>
		[System.Serializable]
		public class UserHeroParameters
		{
			public Race UserRace;
			public Gender UserGender;
			public GameObject Prefab;
			public string PrefabName;
		}

		/// <summary>
		/// Maps a raid location to an index used in both Prefabs and RaidPrefabsNames, so the two
		/// lists must be kept in the same order.
		/// </summary>
		[System.Serializable]
		public class RaidsHeroParameters
		{
			public RaidLocationTypeId RaidLocationTypeId;
			public int PrefabIndex;
		}
		public GameObject LeftHeroPoint;
		public GameObject RightHeroPoint;
		public string PrefabsPathTemplate;
		public List<GameObject> Prefabs;
		public List<string> RaidPrefabsNames;
		public List<UserHeroParameters> UserHeroes;
		public List<RaidsHeroParameters> RaidsHeroes;
		[HideInInspector]
		public List<string> RequiredPrefabs;
	    private BattleHeroAnimationController _leftHero;
		private BattleHeroAnimationController _rightHero;
		private bool _rightWinner;
		private CharacterInfo _leftChar;
		private CharacterInfo _rightChar;
		private RaidLocationTypeId? _raidType;
		/// <summary>
		/// Used for the right side when neither a right user character nor a raid type is given.
		/// </summary>
		public RaidLocationTypeId DefaultRaidTypeId = RaidLocationTypeId.RaidersCamp;

		public void InitRequiredPrefabsList(
			bool rightWinner,
			CharacterInfo leftUserCharacter,
			CharacterInfo rightUserCharacter,
			RaidLocationTypeId? raidLocationTypeId)
		{
			// Cleared first so names from a previous battle are not requested again.
			RequiredPrefabs.Clear();

			_leftChar = leftUserCharacter;
			_rightChar = rightUserCharacter;
			_raidType = raidLocationTypeId;

			_rightWinner = rightWinner;

			if (leftUserCharacter != null)
			{
				// Only the first entry matching both gender and race is used; with no match
				// nothing is listed and Instantiate shows no left hero.
				var leftHero =
					UserHeroes.FirstOrDefault(parameters => 
						parameters.UserGender == leftUserCharacter.CharacterGender 
						&& parameters.UserRace == leftUserCharacter.CharacterRace);
				// A prefab already assigned or cached by an earlier Instantiate needs no loading,
				// so its name is left out.
				if (leftHero != null
					&& !leftHero.Prefab)
				{
					RequiredPrefabs.Add(leftHero.PrefabName);
				}
			}

			if (rightUserCharacter != null)
			{
				var rightHero =
					UserHeroes.FirstOrDefault(parameters =>
						parameters.UserGender == rightUserCharacter.CharacterGender
						&& parameters.UserRace == rightUserCharacter.CharacterRace);
				if (rightHero != null
					&& !rightHero.Prefab)
				{
					RequiredPrefabs.Add(rightHero.PrefabName);
				}
			}
			else
			{
			    // Only the local parameter gets the default; _raidType stays null, and Instantiate
			    // applies the same fallback itself.
			    if (!raidLocationTypeId.HasValue)
			    {
			        raidLocationTypeId = DefaultRaidTypeId;
			    }
				var rightHero =
					RaidsHeroes.FirstOrDefault(parameters => parameters.RaidLocationTypeId == raidLocationTypeId.Value);
				// The index must be valid for both lists; for example PrefabIndex 2 with three
				// prefabs but only two names skips the entry entirely.
				if (rightHero != null
					&& rightHero.PrefabIndex < Prefabs.Count
					&& Prefabs.Count > rightHero.PrefabIndex
					&& RaidPrefabsNames.Count > rightHero.PrefabIndex)
				{
					var prefab = Prefabs[rightHero.PrefabIndex];
					if (prefab == null)
					{
						RequiredPrefabs.Add(RaidPrefabsNames[rightHero.PrefabIndex]);
					}
				}
			}
		}

		public void Instantiate()
		{
			// Removes the previous heroes so repeated calls do not stack models on the hero
			// points.
			Clear();

			if (_leftChar != null)
			{
				var leftHero =
					UserHeroes.FirstOrDefault(parameters =>
						parameters.UserGender == _leftChar.CharacterGender
						&& parameters.UserRace == _leftChar.CharacterRace);
				if (leftHero != null)
				{
					if (!leftHero.Prefab)
					{
						// The loaded prefab is stored back in the entry, so later battles with the
						// same race and gender skip the bundle lookup and are no longer listed as
						// required.
						leftHero.Prefab = AppView.Bundles.GetGameObject(leftHero.PrefabName);
					}
					if (leftHero.Prefab)
					{
						// AddChild places the model under the hero point; if it lacks a
						// BattleHeroAnimationController, _leftHero becomes null and the Play
						// methods skip it.
						var hero = NGUITools.AddChild(LeftHeroPoint, leftHero.Prefab);
						if (hero)
						{
							_leftHero = hero.GetComponent<BattleHeroAnimationController>();
						}
					}
				}
			}

			if (_rightChar != null)
			{
				var rightHero =
					UserHeroes.FirstOrDefault(parameters =>
						parameters.UserGender == _rightChar.CharacterGender
						&& parameters.UserRace == _rightChar.CharacterRace);
				if (rightHero != null)
				{
				    if (!rightHero.Prefab)
					{
						rightHero.Prefab = AppView.Bundles.GetGameObject(rightHero.PrefabName);
					}
					if (rightHero.Prefab)
					{
						var hero = NGUITools.AddChild(RightHeroPoint, rightHero.Prefab);
						if (hero)
						{
							_rightHero = hero.GetComponent<BattleHeroAnimationController>();
						}
					}
				}
			}
			else
			{
			    if (!_raidType.HasValue)
			    {
			        _raidType = DefaultRaidTypeId;
			    }
				var rightHero =
					RaidsHeroes.FirstOrDefault(parameters => parameters.RaidLocationTypeId == _raidType.Value);
				if (rightHero != null
					&& rightHero.PrefabIndex < Prefabs.Count
					&& Prefabs.Count > rightHero.PrefabIndex)
				{
					var prefab = Prefabs[rightHero.PrefabIndex];
					// Unlike InitRequiredPrefabsList, a missing name only skips the load here, and
					// a loaded prefab is cached in Prefabs for later battles.
					if (!prefab && rightHero.PrefabIndex < RaidPrefabsNames.Count)
					{
						var loadedPrefab = AppView.Bundles.GetGameObject(RaidPrefabsNames[rightHero.PrefabIndex]);
						Prefabs[rightHero.PrefabIndex] = loadedPrefab;
						prefab = loadedPrefab;
					}
					if (prefab)
					{
						var hero = NGUITools.AddChild(RightHeroPoint, prefab);
						if (hero)
						{
							_rightHero = hero.GetComponent<BattleHeroAnimationController>();
						}
					}
				}
			}
		}

		private void Clear()
		{
			// The fields are not nulled; after DestroyImmediate, Unity's destroyed-object check
			// makes them test false.
			if (_leftHero)
			{
				DestroyImmediate(_leftHero.gameObject);
			}
			if (_rightHero)
			{
				DestroyImmediate(_rightHero.gameObject);
			}
		}


		/// <summary>
		/// Both heroes start in the Win pose regardless of the outcome.
		/// </summary>
		public void PlayBegining()
		{
			if (_leftHero)
			{
				_leftHero.SetState(BattleHeroAnimationController.AnimationState.Win);
			}

			if (_rightHero)
			{
				_rightHero.SetState(BattleHeroAnimationController.AnimationState.Win);
			}
		}

		/// <summary>
		/// _rightWinner decides the sides; for example true gives the left hero Fail and the right
		/// hero Win.
		/// </summary>
		public void PlayEnding()
		{
			if (_leftHero)
			{
				_leftHero.SetState(_rightWinner ? BattleHeroAnimationController.AnimationState.Fail : BattleHeroAnimationController.AnimationState.Win);
			}

			if (_rightHero)
			{
				_rightHero.SetState(_rightWinner ? BattleHeroAnimationController.AnimationState.Win : BattleHeroAnimationController.AnimationState.Fail);
			}
		}
	}
}
