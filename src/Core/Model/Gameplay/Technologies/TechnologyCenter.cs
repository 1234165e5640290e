/*
 * Tracks researched technologies and, as a normalizable model, reports the next technology whose
 * research has finished by a given time. Update merges a newer list by TypeId and raises
 * Technologies.OnChanged for each added or removed entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Json;

namespace Assets.Core.Model.Gameplay.Technologies
{
	using Normalization;

	public class TechnologyCenter : INormalizable, IUpdatable<TechnologyCenter>
	{
		[Json.JsonAttribute("tl")]
		public List<SceneObject> ReasearchedTechnologies;

		#region INormalizable implementation

		public INEvent GetNextEvent(UserEditGuard user, DateTime time)
		{
			// time is passed by ref and moved back to the chosen technology's finish time, which
			// becomes the event's time.
			var nextTechnology = GetNextResearchedTechnology(ref time);
			
			return nextTechnology != null ? new NEventTechnologyFinished(nextTechnology, time) : null;
		}

		private SceneObject GetNextResearchedTechnology(ref DateTime time)
		{
			SceneObject nextTechnology = null;
			
			foreach (var researchedTechnology in ReasearchedTechnologies.Where(t => t.ConstructionInfo.ConstructionStartTime != null))
			{
			    var technologyUpgradeTime = researchedTechnology.ConstructionInfo.ConstructionFinishTime;
                // Each accepted technology lowers time to its own finish, so later ones must
                // finish no later. Example: a limit of 10 with finishes 5, 3, 7, 4 picks 3, the
                // earliest due one, and ties go to the last one listed.
                if (technologyUpgradeTime == null || (technologyUpgradeTime != null && technologyUpgradeTime.Value > time))
                    continue;

                nextTechnology = researchedTechnology;
                time = technologyUpgradeTime.Value;
			}
		    return nextTechnology;
		}

		#endregion

		#region IUpdatable<TechnologyCenter>

		public TechnologyCenter()
		{
		}

		public void Update(UserEditGuard user, TechnologyCenter other)
		{
			UpdatableUtils.UpdateAll(user, ref ReasearchedTechnologies, other.ReasearchedTechnologies, (f, o) => f.TypeId == o.TypeId,
				(u, o) => user.Technologies.OnChanged.Enqueue(o),
				(u, o) => user.Technologies.OnChanged.Enqueue(o));
		}

		public int CalcHash()
		{
			return ReasearchedTechnologies == null ? 0 : ReasearchedTechnologies.CalcHash(o => o.CalcHash());
		}

		#endregion
	}
}
