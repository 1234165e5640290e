/*
 * Radar tab that lists only dynamic mines. Its filter keeps notes that are both mines and dynamic,
 * the collection is built as DynamicMineContext items, and the first mine that no user owns
 * becomes the wizard target. The menu type and state are kept in static fields, so a filter choice
 * carries over to new instances.
 */
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter.Locations;
using System.Collections.Generic;

namespace Assets.Mobile.ViewModel.Base.Forms.Radar
{
    public class RadarDynamicMinesContext : RadarLocationsContext
    {
        /// <summary>
        /// Stays -1 until a free mine is found, and keeps its last value if a later fill finds
        /// none.
        /// </summary>
        public readonly IntProperty IndexOfFirstFreeMine = new IntProperty(-1);

        protected override string AllTypes
        {
            get
            {
                return "forms-radar-resourceType-allTypes";
            }
        }

        protected override int CurrentMenuType
        {
            get { return _currentMenuType; }
            set { _currentMenuType = value; }
        }

        protected override int CurrentMenuState
        {
            get { return _currentMenuState; }
            set { _currentMenuState = value; }
        }

        protected override void SetCollection(UserReadGuard user)
        {
            Collection.GetSetter<LocationItemContext, LocationItemContext>(GetMines(user)).Set<DynamicMineContext>(user);

            for (var i = 0; i < Collection.List.Count; i++)
            {
                // Example: for [owned by this user, owned by another user, free, free], index 2 is
                // stored and marked, and the loop stops there.
                if (Collection.List[i].IsUserOwner || Collection.List[i].IsOtherUserOwner)
                    continue;
                 
                IndexOfFirstFreeMine.Set(i);
                Collection.List[i].MarkAsWizardTarget();
                break;
            }
        }

        protected override IEnumerable<string> GetAdditionalStates(UserReadGuard user)
        {
            yield break;
        }

        protected override bool Filter(LocationNote note)
        {
            return note.IsMine && note.IsDynamicMine;
        }

        /// <summary>
        /// Static, so it is shared by every instance of this class and survives the form being
        /// closed and opened again.
        /// </summary>
        private static int _currentMenuType;
        private static int _currentMenuState;
    }
}
