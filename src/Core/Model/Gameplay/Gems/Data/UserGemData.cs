/*
 * Holds a user's stored and active gems, slot purchases and object id counter, and merges or
 * hashes them. Update passes the gem lists to UpdatableUtils.UpdateAll, matching active gems by
 * Id. It then overwrites the scalar fields and the list of activated slots and enqueues OnChanged.
 * CalcHash folds every field into one value.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Utils;
using Json;

namespace Assets.Core.Model.Gameplay.Gems.Data
{
	public class UserGemData : IUpdatable<UserGemData>
	{
		[Json("g")] public CachedList<SceneObject, long> Gems;
		[Json("a")] public List<SceneObject> ActiveGems;
		[Json("n")] public long NextObjectId = 1;

		/// <summary>
		///	The field represents the number of active gems which user bought.
		///	The value can be null. It means default value = 3
		/// </summary>
		[Json("s")] public int? ActiveGemsCount;
		[Json("l")] public List<int> ActivatedSlots;

		public void Update(UserEditGuard user, UserGemData other)
		{
			UpdatableUtils.UpdateAll(user, ref Gems, other.Gems);
			UpdatableUtils.UpdateAll(user, ref ActiveGems, other.ActiveGems, (t, o) => t.Id == o.Id);
			NextObjectId = other.NextObjectId;
			ActiveGemsCount = other.ActiveGemsCount;
			ActivatedSlots = other.ActivatedSlots;

			user.Gem.OnChanged.Enqueue();
		}

		public int CalcHash()
		{
			// The multiply-by-397 and xor steps are allowed to wrap on overflow here; changing the
			// order of the fields changes the hash.
			unchecked
			{
				int hash = NextObjectId.GetHashCode();
				hash = (hash * 397) ^ UpdatableUtils.CalcHash(Gems, g => g.CalcHash());
				hash = (hash*397) ^ UpdatableUtils.CalcHash(ActiveGems, g => g.CalcHash());
				// A null count contributes 0 to the hash.
				hash = (hash*397) ^ (ActiveGemsCount == null ? 0 : ActiveGemsCount.GetHashCode());
				hash = (hash*397) ^ UpdatableUtils.CalcHash(ActivatedSlots);
				return hash;
			}
		}

	}
}
