/*
 * Backs one row of an alliance list, which is either a plain alliance entry or a pending
 * invitation. Set fills the alliance note and, when a cached alliance note exists, the effects
 * flag and emblem. SetIvitation builds on Set and adds the invitation data. The row's buttons
 * remove an invitation through a callback the owner assigns, accept an invitation through a server
 * command guarded by a local flag, or open the embassy or alliance description form depending on
 * membership.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Commands;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Alliances.Tactics;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.AllianceDescription;
using Assets.Mobile.ViewModel.Base.Forms.Embassy.Emblem;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy
{
    public class AllianceListItemContext : SimpleContext
    {
        public readonly AllianceNoteContext AllianceNote = new AllianceNoteContext();
        public readonly AllianceEmblemContext EmblemContext = new AllianceEmblemContext();
        public readonly IntProperty ItemIndex = new IntProperty();
        public readonly Property<UserAllianceInvitation> Invitation = new Property<UserAllianceInvitation>();
        public readonly StringProperty InviterName = new StringProperty();        
        public readonly StringProperty HeaderText = new StringProperty();

        public readonly BoolProperty ShowHeader = new BoolProperty();
        public readonly BoolProperty IsInvitation = new BoolProperty();
        public readonly BoolProperty HasEffects = new BoolProperty();

        /// <summary>
        /// Assigned by the row's owner and given the row index and invitation; when it is null, the
        /// remove button does nothing.
        /// </summary>
        public Action<int, UserAllianceInvitation> OnRemoveInvitationClick;        
        /// <summary>
        /// Cleared when an accept command starts so repeated taps don't send it again, and set back
        /// only if the command fails.
        /// </summary>
        bool _canAccept;

        public AllianceListItemContext()
        {}

        /// <summary>
        /// Set by Set; it is 0 until then.
        /// </summary>
        public long AllianceId { get; protected set; }

        public void Set(UserReadGuard user, long allianceId)
        {
            AllianceId = allianceId;
            AllianceNote.Set(user, allianceId, true);
            var allianceNote = AppModel.AllianceNotes[allianceId];
            // With no cached note, the effects flag and emblem keep whatever values they had
            // before.
            if (allianceNote == null)
                return;

            // The effects flag is true when the user's alliance tactics report active effects
            // against this alliance.
            HasEffects.Set(!EnumerableUtility.IsNullOrEmpty(user.Alliance.Tactics.GetActiveEffects(allianceNote)));
            EmblemContext.Set(AllianceNote.Logo, AllianceNote.AllianceId, allianceNote.Name);
        }

        public void SetIvitation(UserReadGuard user, UserAllianceInvitation invitation, int index, bool canAcceptInvate = true)
        {
            // A null user or invitation leaves the row unchanged.
            if(user == null || invitation == null)
                return;
            _canAccept = canAcceptInvate;
            Set(user, invitation.AllianceId);
            IsInvitation.Set(true);
            ItemIndex.Set(index);
            Invitation.Set(invitation);
            // The inviter name is only updated when a note exists; otherwise the previous name
            // remains.
            var inviterNote = AppModel.UserNotes[invitation.InviterUserId];
            if(inviterNote != null)
                InviterName.Set(inviterNote.SectorName);
        }

        public void SetHeader(string header)
        {
            // Nothing in this class hides the header again once it is shown.
            ShowHeader.Set(true);
            HeaderText.Set(header);

        }

        public void OnRemoveInvite()
        {
            if(OnRemoveInvitationClick != null)
                OnRemoveInvitationClick(ItemIndex.Value, Invitation.Value);
        }

        public void OnAcceptInvite()
        {
            // After a successful accept the flag stays false, so a later tap shows the alert
            // instead of sending again.
            if (_canAccept)
            {
                new AcceptAllianceInvitationCmd(AllianceId)
                    .IfStarting(cmd => _canAccept = false)
                    .IfError(cmd => _canAccept = true)
                    .Execute();                
            }
            else
            {
                // Shown when the caller disallowed accepting or an accept has already been sent.
                AppViewModel.Popups.Open(PopupType.AlertPopup, new AlertPopupContextState
                {
                    Buttons = DialogResult.Ok,
                    IsCancellable = true,
                    Message = Localizer.Instance.Localize("forms-embassy-alliance-joinNewAllianceOfOld")
                });
            }
        }

        public void LockActionButton(AllianceNoteContext.ButtonType buttonType)
        {
            // Button types not listed here are ignored.
            switch (buttonType)
            {
                case AllianceNoteContext.ButtonType.JoinAcademy:
                    AllianceNote.LockJoinAllianceButton();
                    break;
                case AllianceNoteContext.ButtonType.SendRequest:
                    AllianceNote.LockSendRequestButton();
                    break;
            }
        }

        public virtual void OnClick()
        {
            bool isAllianceMember;
            // Membership is read inside the guard, and the guard is released before any form
            // opens.
            using (var user = AppModel.ReadUser())
            {
                isAllianceMember = IsAllianceMember(user);
            }

            if (isAllianceMember)
            {
                // A row for the user's own alliance opens the embassy on its info tab instead of
                // the description form.
                AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State { TabToOpen = EmbassyContext.Tab.AllianceInfo});
            }
            else
            {
                AppViewModel.Forms.Open(FormType.AllianceDescriptionForm, new AllianceDescriptionContex.State { AllianceId = AllianceId });
            }
            
        }        

        bool IsAllianceMember(UserReadGuard user)
        {
            return user.Alliance.HasAlliance && user.Alliance.Id == AllianceId;
        }
    }
}
