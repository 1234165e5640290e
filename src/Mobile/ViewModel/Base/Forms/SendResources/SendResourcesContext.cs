/*
 * Runs a form that sends one resource (money, uranium or titanite) by caravan to another user.
 * Refresh caches caravan capacity and caps the quantity by both capacity and the player's stock.
 * The slider and numeric input then mirror each other through change handlers. Each slider change
 * rebuilds the trading payload and recomputes the delivery time to the target. OnSendResources
 * checks the quantity, the target's map presence and the caravan limit before sending that
 * payload, and a sent flag blocks repeat sends while the command runs. CheckAndOpenSendResources
 * opens the form only when the transport technology is active, and Refresh requires a State
 * carrying the target user id.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.SendResources
{
    using System;
    using System.Linq;
    using Core.Model;
    using Core.Model.Gameplay;
    using Core.Model.Gameplay.Common;
    using Core.Model.Gameplay.Common.SceneObjects;
    using Core.Model.Gameplay.Common.SceneObjectTypes;
    using Core.Model.Gameplay.Units;
    using Core.Model.Gameplay.Units.Payloads;
    using Core.Model.Network.GameServer;
    using Core.ViewModel;
    using Core.ViewModel.Common.Contextes;
    using Core.ViewModel.Common.Contextes.Core;
    using Core.ViewModel.Common.Contextes.States;
    using Core.ViewModel.Common.Misc;
    using Core.ViewModel.Common.Navigation;
    using Base.Managers;
    using Controls;
    using Base.Forms.TechInfo;

    internal class SendResourcesContext: FormContext<SendResourcesContext.State>
    {
        #region Constructors: Public

        public SendResourcesContext()
        {
        }

        #endregion

        #region Fields: Private

        /// <summary>
        /// Rebuilt by SliderValueChanged on every slider change and read by OnSendResources, so the
        /// send uses the quantity and resource type from the last slider update; null until that
        /// handler first runs.
        /// </summary>
        private TradingPayload _payload;
        /// <summary>
        /// Set when the send command starts and cleared only on error, so taps after a started send
        /// return early; after success the form closes instead of resetting it.
        /// </summary>
        private bool _sent;

        #endregion

        #region Fields: Protected

        /// <summary>
        /// Caravan capacity cached by Refresh and used by SetCurrentResourceData to cap
        /// MaxQuantity; it is zero until the first Refresh, so a cap computed before then is zero.
        /// </summary>
        protected long Capacity;

        #endregion

        #region Properties: Public

        public readonly UserNoteContext TargetUser = new UserNoteContext();

        public readonly StringProperty CaravansCapacity = new StringProperty();
        /// <summary>
        /// Starts on money, so SetCurrentResourceData has a valid case before any Select call.
        /// </summary>
        public readonly IntProperty ResourceType = new IntProperty((int)ResourceTypeId.Money);
        public readonly StringProperty DeliveryTime = new StringProperty();
        public readonly IntProperty MaxQuantity = new IntProperty();
        public readonly IntProperty MinQuantity = new IntProperty();
        /// <summary>
        /// The input and the slider below hold the same quantity: the input is the integer form,
        /// the slider a double rounded on each change.
        /// </summary>
        public readonly IntProperty InputSelectorValue = new IntProperty();
        public readonly DoubleProperty SliderSelectorValue = new DoubleProperty();
        public readonly BoolProperty CanSend = new BoolProperty();

        #endregion

        #region Methods: Protected

        /// <summary>
        /// Wires the sync chain: input change sets the slider, slider change rounds and writes back
        /// to the input and rebuilds the payload, and a resource change zeroes the input.
        /// </summary>
        protected override void Initialize(Core.Model.Gameplay.UserReadGuard user)
        {
            TitleText.Set(Core.Model.Common.Localization.Localizer.Instance.Localize("forms-sendResources-title"));

            InputSelectorValue.OnChange += InputValueChanged;
            SliderSelectorValue.OnChange += SliderValueChanged;
            ResourceType.OnChange += OnResourceChanged;
        }

        /// <summary>
        /// Refreshes on normalization and also whenever the user's technologies change.
        /// </summary>
        protected override void Subscribe(Core.Model.Gameplay.UserReadGuard user)
        {
            Subscriber.EnableOnNormalized(user);
            Subscriber.Enable<SceneObject>(user.Technologies.OnChanged);
        }

        protected override void RefreshOnNormalized(Core.Model.Gameplay.UserReadGuard user)
        {
            SetCurrentResourceData(user);
        }

        protected override void Refresh(Core.Model.Gameplay.UserReadGuard user)
        {
            if (CurrentState == null)
            {
                throw new NullReferenceException("SendResources state is empty");
            }

            // Loads the recipient's note; OnSendResources later reads its OldNote to see whether
            // the target has a map position.
            TargetUser.Set(CurrentState.TargetUserId);

            // The cast to long drops any fractional part of the capacity.
            Capacity = (long)user.Units.CaravanCapacity;

            CaravansCapacity.Set(string.Format("{0} {1}",
                                               Capacity,
                                               Core.Model.Common.Localization.Localizer.Instance.Localize("forms-sendResources-count")));

            // Must run after Capacity is cached so that MaxQuantity uses the new capacity.
            SetCurrentResourceData(user);

            ResourceType.Set(ResourceType.Value);
            // Moves the slider to the new maximum, which fires SliderValueChanged. If the slider
            // already equals the maximum (e.g. both 500), setting it may raise no change, so the
            // handler is called directly to rebuild the payload and delivery time.
            if (Math.Abs(SliderSelectorValue.Value - MaxQuantity.Value) > 0)
            {
                SliderSelectorValue.Set(MaxQuantity.Value);
            }
            else
            {
                SliderValueChanged();
            }
        }

        #endregion

        #region Methods: Protected - Helpers

        /// <summary>
        /// MaxQuantity is the smaller of the player's stock and the caravan capacity, truncated to
        /// int: capacity 1000 with 250.7 uranium gives 250, and capacity 1000 with 5000 gives 1000.
        /// MinQuantity is 1 unless nothing can be sent, in which case it is 0.
        /// </summary>
        protected void SetCurrentResourceData(Core.Model.Gameplay.UserReadGuard user)
        {
            double playerResourceQuantity;
            switch ((ResourceTypeId)ResourceType.Value)
            {
                case ResourceTypeId.Money:
                    playerResourceQuantity = user.Resources.Raw.Money;
                    break;
                case ResourceTypeId.Uranium:
                    playerResourceQuantity = user.Resources.Raw.Uranium;
                    break;
                case ResourceTypeId.Titanite:
                    playerResourceQuantity = user.Resources.Raw.Titanite;
                    break;
                default:
                    // Any resource id other than the three handled here throws.
                    throw new ArgumentOutOfRangeException();
            }

            MaxQuantity.Set(Capacity >= playerResourceQuantity
                                ? (int)playerResourceQuantity
                                : (int)Capacity);
            MinQuantity.Set(MaxQuantity.Value <= 0 ? 0 : 1);
        }

        #endregion

        #region Methods: Public

        /// <summary>
        /// Checks run in order: a send already in flight, then zero quantity, then a target missing
        /// from the map, then caravan availability. Each failure shows a dialog and returns before
        /// any command is built.
        /// </summary>
        public void OnSendResources()
        {
            if (_sent)
            {
                return;
            }

            if (InputSelectorValue.Value <= 0)
            {
                AppViewModel.Alerts.Open(PopupType.AlertPopup, new AlertPopupContextState
                    {
                        Buttons = DialogResult.Ok,
                        IsCancellable = true,
                        Message = Core.Model.Common.Localization.Localizer.Instance.Localize("forms-sendResourcesForm-emptyCaravan")
                    });
                return;
            }

            // Only applies when a note for the target exists; with no note this check is skipped.
            if (TargetUser.OldNote != null && TargetUser.OldNote.MapPos == null)
            {
                AppViewModel.Dialogs.OpenMessageBox(Core.Model.Common.Localization.Localizer.Instance.Localize("forms-sendResourcesForm-targetUserNotPresetOnMapAlert"),
                    DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
                return;
            }

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                // Compares the number of caravans currently moving with the technology-based limit
                // on moving caravans.
                var movingCaravans = user.Units.GetMovingCaravans().Count();
                var userCaravansLimit = user.Technologies.GetMovingUnitCountLimit().CaravansCount;

                // All caravans are on the move. At the top trade gate level only a notice is shown;
                // below it the player is offered the trade gate tech info.
                if (movingCaravans == userCaravansLimit)
                {
                    var technology = user.Technologies[(int)TechnologyTypeId.TradeGate];
                    if (technology.Level == technology.MaxLevel)
                    {
                        AppViewModel.Dialogs.OpenMessageBox(Core.Model.Common.Localization.Localizer.Instance.Localize("forms-sendResourcesForm-caravansCountLimitAlertMaxLevel"),
                            DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
                    }
                    else
                    {
                        // Answering Yes opens the trade gate tech info form.
                        AppViewModel.Alerts.Open(PopupType.AlertPopup, new AlertPopupContextState
                        {
                            Buttons = DialogResult.Yes | DialogResult.No,
                            IsCancellable = true,
                            Message = Core.Model.Common.Localization.Localizer.Instance.Localize("forms-sendResourcesForm-caravansCountLimitAlert"),
                            OnDialogResult = res =>
                            {
                                if (res == DialogResult.Yes)
                                {
                                    AppViewModel.Forms.Open(FormType.TechInfoForm,
                                                                new TechInfoContext.State((int)TechnologyTypeId.TradeGate));
                                }
                            }
                        });
                    }
                    return;
                }
            }

            // Sends the cached payload to the target. IfStarting marks the form as sent before the
            // server replies, which blocks a double tap.
            var cmd = new UnitSendCmd(AppModel.UserId, CurrentState.TargetUserId, _payload, null)
                .IfStarting(cmd2 =>
                    {
                        _sent = true;
                    })
                .IfOk(cmd2 =>
                    {
                        // On success, marks the context dirty, closes the form, switches to the
                        // map and records a trading-unit-sent notification under an edit guard.
                        MarkAsDirty();
                        AppViewModel.Forms.Close();
                        AppViewModel<MainSceneManager>.Impl.OpenMap();

                        using (var user = AppModel.EditUserOrUseCurrent())
                        {
                            user.Notifications.TradingUnitSent();
                        }
                    })
                .IfError(cmd2 =>
                    {
                        // On failure, clearing the flag lets the player try the send again.
                        _sent = false;
                    });

            cmd.Execute();
        }

        /// <summary>
        /// Each Select method sets the type, which also zeroes the input through OnResourceChanged,
        /// and then marks the context dirty so the limits are recomputed for the new resource.
        /// </summary>
        public void SelectMoney()
        {
            ResourceType.Set((int)ResourceTypeId.Money);
            MarkAsDirty();
        }

        public void SelectUranium()
        {
            ResourceType.Set((int)ResourceTypeId.Uranium);
            MarkAsDirty();
        }

        public void SelectTitanite()
        {
            ResourceType.Set((int)ResourceTypeId.Titanite);
            MarkAsDirty();
        }

        /// <summary>
        /// Rounds the slider and steps it up by one, stopping at MaxQuantity: 4.6 rounds to 5 and
        /// becomes 6 if the maximum is at least 6.
        /// </summary>
        public void IncreaseSelectedQuantity()
        {
            var val = Math.Round(SliderSelectorValue.Value);
            if (val >= MaxQuantity.Value)
            {
                return;
            }
            SliderSelectorValue.Set(++val);
        }

        /// <summary>
        /// Steps down by one but never below MinQuantity; with a maximum of 0 or 1 there is no
        /// range, so it does nothing.
        /// </summary>
        public void DecreaseSelectedQuantity()
        {
            var val = (int)Math.Round(SliderSelectorValue.Value);
            if (val <= MinQuantity.Value || MaxQuantity.Value == 0 || MaxQuantity.Value == 1)
            {
                return;
            }
            SliderSelectorValue.Set(--val);
        }

        private void InputValueChanged()
        {
            SliderSelectorValue.Set(InputSelectorValue.Value);
        }

        /// <summary>
        /// Only the argument slot for the selected resource gets the quantity and every other slot
        /// is zero, so a caravan carries exactly one resource type.
        /// </summary>
        private void SliderValueChanged()
        {
            var val = (int)Math.Round(SliderSelectorValue.Value);
            InputSelectorValue.Set(val);

            var resources = new Resources(0,
                                          (int)ResourceType == (int)ResourceTypeId.Money ? InputSelectorValue.Value : 0,
                                          (int)ResourceType == (int)ResourceTypeId.Uranium ? InputSelectorValue.Value : 0,
                                          (int)ResourceType == (int)ResourceTypeId.Titanite ? InputSelectorValue.Value : 0,
                                          0, 0, 0);

            // Reads the user's caravan speed into a single-caravan payload; this happens before
            // the target lookup, so the payload stays current even when no delivery time can be
            // computed.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                _payload = new TradingPayload
                    {
                        CaravanSpeed = user.Units.CaravanSpeed,
                        NumberOfCaravans = 1,
                        Resources = resources
                    };

                var fromPos = user.MapPos;
                // Delivery time is computed only when the target is found among the sender's
                // alliance members; otherwise the method returns early and DeliveryTime keeps its
                // previous text.
                var allianceMember = user.Alliance.Membership.Members.FirstOrDefault(m => m.UserId == CurrentState.TargetUserId);
                if (allianceMember == null)
                {
                    return;
                }
                var toPos = allianceMember.MapPos;
                var deliveryTime = user.Units.GetTimeSpan(_payload, fromPos, toPos, false, false);

                DeliveryTime.Set(FormatHelper.GetDateTimeString(deliveryTime, DateFormatModes.Full));
            }
        }

        /// <summary>
        /// Zeroing the input resets the slider through InputValueChanged, so a quantity chosen for
        /// the old resource is not carried over.
        /// </summary>
        private void OnResourceChanged()
        {
            MarkAsDirty();
            InputSelectorValue.Set(0);
        }

        #endregion

        #region Methods: Public - Static

        /// <summary>
        /// Entry point for opening the form for a given target user. Without the transport service
        /// technology it shows a Yes/No prompt instead, and Yes opens that technology's info form.
        /// </summary>
        public static void CheckAndOpenSendResources(long id)
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (user.Technologies.HasActiveTechnology((int)TechnologyTypeId.TransportService))
                {
                    AppViewModel.Forms.Open(FormType.SendResourcesForm, new SendResourcesContext.State
                        {
                            TargetUserId = id,
                        });
                }
                else
                {
                    AppViewModel.Dialogs.OpenMessageBox(Core.Model.Common.Localization.Localizer.Instance.Localize("popup-sendResources-notDevelopedTechnology"),
                       DialogResult.Yes | DialogResult.No,
                       true,
                       result =>
                       {
                           if (result == DialogResult.Yes)
                           {
                               AppViewModel.Forms.Open(FormType.TechInfoForm,
                                                           new TechInfoContext.State((int)TechnologyTypeId.TransportService));
                           }
                       }, null, null, false, ButtonColor.Red);
                }
            }
        }

        #endregion

        #region Nested types

        /// <summary>
        /// Payload passed when the form opens; Refresh throws if it is missing.
        /// </summary>
        public class State
        {
            public long TargetUserId;
        }

        #endregion
    }
}
