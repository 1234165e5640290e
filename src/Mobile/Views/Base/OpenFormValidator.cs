using Assets.Core.Dependencies.Locator;
using Assets.Core.Model;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms;
using Assets.Mobile.ViewModel.Base.Forms.MailForm;

namespace Assets.Mobile.Views.Base
{
    /// <summary>
    /// Installs a gate on FormManager that every form opening passes through.
    /// </summary>
    public class OpenFormValidator : ISubscribable
    {
        void ISubscribable.Subscribe()
        {
            FormManager.OpeningValidator = ValidateFormOpening;
        }

        /// <summary>
        /// Returns false to block opening. Only the listed form types are checked; all others
        /// always open.
        /// </summary>
        private static bool ValidateFormOpening(Core.ViewModel.FormType type, object state)
        {
            switch (type)
            {
                case Core.ViewModel.FormType.RadarForm:
                    // The user handle is disposed right after the check, so it is held only for
                    // the duration of the check.
                    using (var user = AppModel.ReadUserOrUseCurrent())
                        return FormsHelper.RadarValidateOpend(user);
                case Core.ViewModel.FormType.BankForm:
                    using (var user = AppModel.ReadUserOrUseCurrent())
                        return FormsHelper.IsBankCanBeShown(user);
                case Core.ViewModel.FormType.BattleResultForm:
                    // The state is cast with as, so a state of another type reaches ValidateOpend
                    // as null.
                    return BattleResultContext.ValidateOpend(state as BattleResultContext.State);
                case Core.ViewModel.FormType.TournamentSelectorForm:
                    using (var user = AppModel.ReadUserOrUseCurrent())
                        return FormsHelper.CheckCanOpenEventForm(user);
                default:
                    return true;
            }
        }
    }
}
