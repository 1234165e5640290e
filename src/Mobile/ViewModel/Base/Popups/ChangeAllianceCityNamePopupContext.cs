/*
 * Lets the user rename the alliance city. The name field starts at the current name, and the price
 * comes from the static data on each refresh. A rename must pass a same-name check and a word
 * filter before the purchase check runs the rename command.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Common.ProfanityFilter;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Cities.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    /// <summary>
    /// Renames the alliance city for the price in the city's static data.
    /// </summary>
    public class ChangeAllianceCityNamePopupContext : PopupContextRefreshable
    {
        public readonly StringProperty NewName = new StringProperty();
        public readonly StringProperty AlertText = new StringProperty();
        public readonly ResourceContext Price = new ResourceContext(true);

        protected override void Initialize(UserReadGuard user)
        {
            NewName.Set(user.Alliance.City.Name);
            AlertText.Set(string.Empty);
        }

        /// <summary>
        /// Runs on refresh, so the affordability flag follows the user's resources while the popup
        /// is open. The price itself is read from the static data each time.
        /// </summary>
        protected override void Refresh(UserReadGuard user)
        {
            var price = StaticData.Current.AllianceCityData.RenamePrice;
            Price.SetValue(price.GoldMoney, string.Empty, user.Resources.IsEnough(price));
        }

        public void OnRename()
        {
            // A null field counts as empty, and the trim means " Fort " and "Fort" are the same
            // name.
            var name = (NewName.Value ?? string.Empty).Trim();
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (name == user.Alliance.City.Name)
                {
                    AlertText.SetLocalizedValue("popup-changeName-sameName");
                    return;
                }
            }

            // The word filter runs only after the same-name check, so an unchanged name shows only
            // the same-name alert.
            if (!ProfanityManager.CheckAllianceCityName(name))
            {
                AlertText.SetLocalizedValue("popups-changeName-wrongWords");
                return;
            }

            // The command checks the permissions and the money itself; input is blocked while it
            // runs and the popup closes on success.
            Action rename = () => new RenameCityCmd(name)
                .IfStarting(() => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked))
                .IfFinished(() => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked))
                .IfOk(ClosePopup)
                .Execute();

            // The price is read again here rather than taken from Price, and the rename runs only
            // as the purchase check's OK callback.
            MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
            {
                Price = StaticData.Current.AllianceCityData.RenamePrice,
                OnOkCallback = rename
            });
        }
    }
}
