/*
 * Holds the buildings and troops that depend on a building type at a given level. The list is
 * filled from static data either in full or cut to its first entry, and the context reports
 * whether the list is empty.
 */
using System.Linq;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;

namespace Assets.Mobile.ViewModel.Base.Forms.BuildingInfo
{
    public class BuildingDependentObjContext : SimpleContext
    {
        public readonly Collection<RelatedObjItemContext> DependentObjList = new Collection<RelatedObjItemContext>();

        /// <summary>
        /// Selects how many dependents Set keeps: only the first one, or every one.
        /// </summary>
        public enum DependentObjectsType
        {
            Shortened = 0,
            Total = 1
        }

        public BuildingDependentObjContext()
        {
            
        }

        public void Set(SceneObjectType sot, int level, BuildingDependentObjContext.DependentObjectsType type)
        {
            // Buildings come before troops. For example, with 2 buildings and 3 troops, Shortened
            // keeps the first building and Total keeps all 5. With no buildings, Shortened keeps
            // the first troop.
            var dependentObjects = type == DependentObjectsType.Shortened
                ? StaticData.GetDependentBuildings(sot, level).Concat(StaticData.GetDependentTroops(sot, level)).Take(1) 
                : StaticData.GetDependentBuildings(sot, level).Concat(StaticData.GetDependentTroops(sot, level));
            DependentObjList.Set(dependentObjects);
        }

        /// <summary>
        /// True when the list holds at least one item. In Shortened mode this still answers
        /// correctly, since taking one item keeps the list non-empty whenever any dependent exists.
        /// </summary>
        public bool DependentObjExistance
        {
            get { return DependentObjList.Count != 0; }
        }
    }
}
