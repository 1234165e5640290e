/*
 * Tracks which user is being visited and exposes its id, whether it is the player, and a sector
 * view. Set swaps the user, refreshes the sector's slot map and queues OnUserChanged, but only
 * when the id differs. The read-only base exposes the sector as the read-only type, and the
 * derived class hides that with the editable wrapper.
 */
using Assets.Core.Model.Common.Events;

namespace Assets.Core.Model.Gameplay.UserVisit
{
    using Users;

    public abstract class VisitedUserWrapperReadOnly
    {
        #region Construction

        protected UserWrapper UserWrapper;
        protected User CurrentUser;
        protected VisitedSectorWrapper SectorWrapper;

        protected VisitedUserWrapperReadOnly(User user, UserWrapper wrapper)
        {
            CurrentUser = user;
            UserWrapper = wrapper;
        }

        #endregion

        public UserEvent OnUserChanged = new UserEvent("User.UserChanged");

        public long Id
        {
            get { return CurrentUser.Id; }
        }

        public bool IsPlayer
        {
            // This comparison is the switch VisitedSectorWrapper uses to choose between the live
            // sector and the slot map.
            get { return CurrentUser.Id == AppModel.UserId; }
        }

        public VisitedSectorWrapperReadOnly Sector
        {
            get { return SectorWrapper; }
        }
    }

    /// <summary>
    /// Represents the currently visited user
    /// </summary>
    public class VisitedUserWrapper : VisitedUserWrapperReadOnly
    {
        public VisitedUserWrapper(User user, UserWrapper wrapper) : base(user, wrapper)
        {
            // The sector wrapper needs this instance and the user already set by the base
            // constructor. Update then fills its slot map.
            SectorWrapper = new VisitedSectorWrapper(wrapper, this);
            Sector.Update(user);
        }

        public new VisitedSectorWrapper Sector
        {
            get { return SectorWrapper; }
        }

        public bool SetDemoUser()
        {
            return Set(AppModel.DemoUser.User);
        }
        public bool SetPlayerUser()
        {
            return Set(UserWrapper.User);
        }

        /// <summary>
        /// Sets visited user 
        /// </summary>
        /// <param name="user">User to set</param>
        /// <returns>If user actually changed or not</returns>
        public bool Set(User user)
        {
            // Users are compared by id only, so a different User object with the same id is
            // ignored and the old object is kept.
            if (CurrentUser.Id == user.Id)
            {
                return false;
            }

            CurrentUser = user;
            Sector.Update(user);
            // Queued after the slot map is refreshed, so listeners see the new user's slots.
            OnUserChanged.Enqueue();

            return true;
        }
    }
}
