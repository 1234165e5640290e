/*
 * Shows the info form for the alliance whose id is held in the form state. Each refresh sends an
 * alliance visit command, blocks user input through the waiting view while it runs, and unblocks
 * input when it finishes. On success, the result fills the header and the extended description. It
 * also sets the flag that shows the description text only when the description is not empty.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Commands;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using UserEditState = Assets.Core.Model.Network.GameServer.UserEditState;
using UnityEngine;

namespace Assets.Mobile.ViewModel.Base.Forms.Alliances
{
    public class AllianceInfoContext : FormContext<AllianceInfoContext.State>
    {
        #region Nested Classes

        public class State
        {
            /// <summary>
            /// Stays -1 unless the caller supplies an id, and Refresh sends this value as it is.
            /// </summary>
            public long AllianceId = -1L;
        }

        #endregion

        public readonly AllianceInfoHeaderContext AllianceInfoHeader = new AllianceInfoHeaderContext();
        public readonly StringProperty Description = new StringProperty();
        public readonly BoolProperty ShowDescriptionText = new BoolProperty();

        #region Unity

        protected override void Initialize(UserReadGuard user)
        {
            TitleText.Set(Localizer.Instance.Localize("forms-allianceInfoForm-formTitle"));
        }

        protected override void Subscribe(UserReadGuard user)
        {
            // Enables the subscriber for the change event of the user's own alliance, which need
            // not be the alliance being shown.
            Subscriber.Enable(user.Alliance.OnChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            new AllianceVisitCmd(CurrentState.AllianceId)
                    .IfStarting(cmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked))
                    .IfFinished(cmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked))
                    .IfOk(cmd =>
                        {
                            // The callback receives the command as a base type, so it is cast back
                            // to read ResultDto. It opens its own read guard for the header and
                            // disposes of it before the description is set.
                            var output = cmd as AllianceVisitCmd;
                            using (var userClone = AppModel.ReadUser())
                                AllianceInfoHeader.Set(userClone,
                                                       output.ResultDto.GameData,
                                                       output.ResultDto.Name,
                                                       output.ResultDto.RatingLevelPos,
                                                       output.ResultDto.RatingValue,
                                                       CurrentState.AllianceId);
                            Description.Set(output.ResultDto.GameData.AppearanceData.ExtendedDescription);
                            // Reads back the value just stored, so a null or an empty description
                            // both hide the text.
                            ShowDescriptionText.Set(!string.IsNullOrEmpty(Description.Value));
                        })
                    .Execute();
        }

        #endregion
    }
}
