/*
 * Maps a mutant unit id to its base unit id through a list set in the inspector. The list is read
 * via a static Instance assigned in Start.
 */
using Assets.Core.Dependencies.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Misc
{
    public class MutantsToBaseUnitsIds : MonoBehaviour
    {
		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private static MutantsToBaseUnitsIds Instance { get; set; }

        public List<MutantUnitsPrefabId> MutantToBaseIds;

        protected void Start()
        {
            Instance = this;
        }

        /// <summary>
        /// Calls made before any instance has run Start log an error and fall through to return
        /// unitId unchanged.
        /// </summary>
        public static int GetBaseUnitId(int unitId)
        {
            if (!Instance)
            {
                Log.Error("There is no MutantsToBaseUnitsIds instance");
            }

            if (Instance && Instance.MutantToBaseIds != null)
            {
                // The first entry with a matching MutantId wins. Ids absent from the list are
                // returned as they are.
                var newItem = Instance.MutantToBaseIds.FirstOrDefault(item => item.MutantId == unitId);
                if (newItem != null)
                {
                    return newItem.BaseId;
                }
            }
            return unitId;
        }

        [Serializable]
        public class MutantUnitsPrefabId
        {
            public int MutantId;
            public int BaseId;
        }
    }
}
