/*
 * Base of every auto-open query. It holds a Priority, which sets queue order with higher first,
 * and allows one attempt per instance.
 */
using Assets.Core.Model.Gameplay;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.AutoOpenQueries
{
    public abstract class AutoOpenQuery
    {
        public readonly int Priority;

        /// <summary>
        /// Set before TryOpenImpl runs, so an instance counts as tried even if TryOpenImpl fails or
        /// throws. A second call returns false without rechecking.
        /// </summary>
        protected bool Tried;

        protected AutoOpenQuery(int priority)
        {
            Priority = priority;
        }

        public bool TryOpen(UserReadGuard user)
        {
            if (Tried)
                return false;

            Tried = true;

            return TryOpenImpl(user);
        }

        protected abstract bool TryOpenImpl(UserReadGuard user);
    }
}
