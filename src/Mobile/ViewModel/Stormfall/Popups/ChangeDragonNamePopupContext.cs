/*
 * Drives the popup for renaming the dragon. Refresh resets the input and shows the rename price,
 * and OnRename checks the new name before sending the rename command. The check may hand the
 * command to the missing resources popup instead of running it. In that case this popup closes and
 * the command waits on that popup's OK.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.ProfanityFilter;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Dragon.Commands;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Stormfall.Popups
{
    public class ChangeDragonNamePopupContext : PopupContextRefreshable
    {
        public readonly StringProperty NewName = new StringProperty();
        public readonly StringProperty AlertText = new StringProperty();
        public readonly ResourceContext Price = new ResourceContext(true);

        protected override void Refresh(UserReadGuard user)
        {
            NewName.Set(string.Empty);
            AlertText.Set(string.Empty);

            // A price is charged only when RenameCount is above zero. The flag marks whether gold
            // covers it; for example, a price of 100 with 80 gold gives false.
            if (user.Dragon.RenameCount > 0)
                Price.SetValue(AppModel.Settings.Features.Dragon.RenamePrice, string.Empty,
                               user.Resources.Raw.GoldMoney >= AppModel.Settings.Features.Dragon.RenamePrice);
            else
                Price.SetValue(0, string.Empty);
        }

        public void OnRename()
        {
            var renameCmd = new DragonRenameCmd(NewName);
            // The waiting view blocks edits while the command runs and unblocks them when it
            // finishes; the popup closes only on success.
            Action renameAction = renameCmd.IfStarting(() => AppViewModel.WaitingView.SetWaitingView(Core.Model.Network.GameServer.UserEditState.Blocked))
                                     .IfFinished(() => AppViewModel.WaitingView.SetWaitingView(Core.Model.Network.GameServer.UserEditState.Unblocked))
                                     .IfOk(ClosePopup).Execute;

            // The read guard is disposed before renameAction is called.
            using (var user = AppModel.ReadUserOrUseCurrent())
                if (!CheckIfCanRename(user, renameAction))
                    return;

            renameAction();
        }

        private bool CheckIfCanRename(UserReadGuard user, Action renameAction)
        {
            if (NewName == user.Dragon.Name)
            {
                AlertText.Set(Localizer.Instance.Localize("popup-changeName-sameName"));
                return false;
            }

            if (!ProfanityManager.CheckUserName(NewName))
            {
                AlertText.Set(Localizer.Instance.Localize("popups-changeName-wrongWords"));
                return false;
            }

            // When RenameCount is zero the check short-circuits and no mini bank opens. Otherwise
            // the missing resources popup may open with renameAction as its OK callback.
            var miniBankOpened = user.Dragon.RenameCount > 0 && 
                                 MiniBankHelper.TryOpenMissingResourcesPopup(user, Resources.FromGoldMoney(AppModel.Settings.Features.Dragon.RenamePrice), mode: Base.Popups.MissingResourcesMode.VariaResourcesInfo,
                                                                             onOkCallback: renameAction);
            if (miniBankOpened)
                ClosePopup();

            // Returns false when the mini bank took over, so OnRename does not run the command
            // itself.
            return !miniBankOpened;
        }
    }
}
