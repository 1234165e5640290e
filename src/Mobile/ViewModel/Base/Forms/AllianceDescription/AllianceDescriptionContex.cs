using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Commands;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.Embassy;

namespace Assets.Mobile.ViewModel.Base.Forms.AllianceDescription
{
    /// <summary>
    /// Another alliance's page: its info control and the card with the request and academy
    /// buttons. A request already sent to it can be cancelled here.
    /// </summary>
    public class AllianceDescriptionContex : FormContext<AllianceDescriptionContex.State>
    {
        public class State
        {
            public long AllianceId;
        }

        public readonly AllianceInfoControlBaseContext AllianceInfo;
        public readonly AllianceNoteContext AllianceNote = new AllianceNoteContext();
        public readonly BoolProperty CanCancelRequest = new BoolProperty();

        public AllianceDescriptionContex()
            : this(new AllianceInfoControlContext())
        {
        }

        /// <summary>
        /// Flavours hand in their own info control.
        /// </summary>
        protected AllianceDescriptionContex(AllianceInfoControlBaseContext allianceInfo)
        {
            AllianceInfo = allianceInfo;
        }

        /// <summary>
        /// The info control is enabled in Initialize, once it has the alliance: enabled before, its
        /// first refresh would fetch alliance 0.
        /// </summary>
        protected override void EnableChildren()
        {
            AllianceNote.Enable();
        }

        protected override void Initialize(UserReadGuard user)
        {
            CheckEmptyState();
            TitleText.SetLocalizedValue("forms-allianceDescriptionForm-formTitle");

            var allianceId = CurrentState.AllianceId;
            var canSeeStatistics = false;
            var canSeeDiplomacy = false;
            // Members of the shown alliance see what their rank permits, as on the embassy tab.
            if (user.Alliance.HasAlliance && user.Alliance.Id == allianceId && user.Alliance.UserRankId != null)
            {
                canSeeStatistics = user.Alliance.Permissions.HasPermission(user.Alliance.UserRankId.Value, AlliancePermissionType.Statistics);
                canSeeDiplomacy = user.Alliance.Permissions.HasPermission(user.Alliance.UserRankId.Value, AlliancePermissionType.Diplomatic);
            }

            // The control refreshes itself on alliance changes from then on.
            AllianceInfo.Set(user, allianceId, canSeeStatistics, canSeeDiplomacy);
            AllianceInfo.Enable();
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Alliance.OnChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            var allianceId = CurrentState.AllianceId;
            AllianceNote.Set(user, allianceId, false);
            CanCancelRequest.Set(!user.Alliance.HasAlliance && user.Alliance.UserAllianceRequests.Any(r => r.AllianceId == allianceId));
        }

        public void OnCancelRequest()
        {
            UserAllianceRequest request;
            using (var user = Core.Model.AppModel.ReadUser())
                request = user.Alliance.UserAllianceRequests.FirstOrDefault(r => r.AllianceId == CurrentState.AllianceId);

            if (request != null)
                new CancelAllianceRequestCmd(request).IfOk(cmd => MarkAsDirty()).Execute();
        }
    }
}
