/*
 * Base for auto-opened forms. It adds a guard shared by every form query, so that at most one form
 * opens per queue build.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.AutoOpenQueries
{
    public class AutoOpenFormQuery : AutoOpenQuery
    {
        public readonly FormType Type;
        public readonly object State;

        /// <summary>
        /// Static: once any form query opens a form, every later form query returns false. Each
        /// form query constructor resets it, which happens when LogicInit rebuilds the queue.
        /// </summary>
        private static bool _isFormAlreadyOpened;

        public AutoOpenFormQuery(FormType type, int priority = 0, object state = null) : base(priority)
        {
            Type = type;
            State = state;
            _isFormAlreadyOpened = false;
        }

        /// <summary>
        /// Sealed, so subclasses put their conditions in TryOpenForm and cannot bypass the shared
        /// guard.
        /// </summary>
        protected sealed override bool TryOpenImpl(UserReadGuard user)
        {
            if (_isFormAlreadyOpened)
                return false;

            var result = TryOpenForm(user);

            if (result)
                _isFormAlreadyOpened = true;

            return result;
        }

        /// <summary>
        /// The default opens Type with State unconditionally. Subclasses add their own checks.
        /// </summary>
        protected virtual bool TryOpenForm(UserReadGuard user)
        {
            AppViewModel.Forms.Open(Type, State);
            return true;
        }
    }
}
