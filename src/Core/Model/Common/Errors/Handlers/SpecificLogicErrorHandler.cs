/*
 * Handles four fault codes that need their own wording: IP ban, account ban, another active
 * session and an invalid client version. GetMessage tries one builder per case in a fixed order.
 * Each builder returns false unless the code is its own, and the first match fills the shared
 * result. Ban and session faults carry a small JSON payload in the fault message, which is parsed
 * into the nested DTOs with short field names. GetButtons offers retry, log-out and support for
 * bans, and relogin with support for the other codes.
 */
using System;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Network.GameServer.Dto;
using Assets.Core.Model.Network.GameServer.Utils;

namespace Assets.Core.Model.Common.Errors.Handlers
{
    public class SpecificLogicErrorHandler : ErrorHandler
    {
        /// <summary>
        /// Payload of AnotherUserSessionIsActive: "i" holds the other client's host address and "d"
        /// the time its session opened.
        /// </summary>
        public class MultipleClientsDto
        {
            [Json.JsonAttribute("i")]
            public string LastClientHostAddress;
            [Json.JsonAttribute("d")]
            public DateTime SessionOpenedTime;
        }

        /// <summary>
        /// Payload of the two ban codes: "r" is the reason text and "d" the end of the ban, which
        /// may be absent.
        /// </summary>
        public class BanMessageDto
        {
            [Json.JsonAttribute("r")]
            public string BanReason;
            [Json.JsonAttribute("d")]
            public DateTime? BannedUntil;

            /// <summary>
            /// A missing end date, or one in the year 2100 or later, counts as permanent. For
            /// example, an end date in 2099 shows the dated message, while one in 2100 shows the
            /// permanent message.
            /// </summary>
            public bool IsPermanent { get { return !BannedUntil.HasValue || BannedUntil.Value.Year >= 2100; } }
        }

        public SpecificLogicErrorHandler()
        {
        }

        public override bool CanProcess(FaultDto faultDto)
        {
            switch (faultDto.ErrorCode)
            {
                case ErrorCode.IpAddressIsBanned:
                case ErrorCode.UserIsBanned:
                case ErrorCode.AnotherUserSessionIsActive:
                case ErrorCode.Generic_InvalidClientVersion:
                    return true;
              default:
                    return false;
            }
        }

        public override CmdErrorMessage GetMessage(FaultDto faultDto, ErrorSource source)
        {
            var result = new CmdErrorMessage();
            result.ErrorMessageType = ErrorType.Specific;
            if (IsInvalidClientVersion(faultDto, result, source)
                || IsBannedUser(faultDto, result, source)
                || IsMoreThanOneClient(faultDto, result, source))
            {
                return result;
            }
            // Reached only for a code that no builder handles. Since CanProcess accepts only the
            // four handled codes, this happens only when GetMessage is called without that check.
            return null;
        }

        public override ErrorDialogResult GetButtons(FaultDto faultDto, ErrorSource source)
        {
            switch (faultDto.ErrorCode)
            {
                case ErrorCode.IpAddressIsBanned:
                case ErrorCode.UserIsBanned:
                    return ErrorDialogResult.Retry | ErrorDialogResult.LogOut| ErrorDialogResult.Support;
                case ErrorCode.AnotherUserSessionIsActive:
                case ErrorCode.Generic_InvalidClientVersion:
                    return ErrorDialogResult.Relogin | ErrorDialogResult.Support;
                default:
                    return ErrorDialogResult.Relogin | ErrorDialogResult.Support;
            }
        }

        private bool IsInvalidClientVersion(FaultDto faultDto, CmdErrorMessage result, ErrorSource source)
        {
            if (faultDto.ErrorCode == ErrorCode.Generic_InvalidClientVersion)
            {
                result.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-invalidClientVersion");
                result.ExceptionMessage = String.Format("[{0}] ", source);
                return true;
            }
            return false;
        }

        private bool IsBannedUser(FaultDto faultDto, CmdErrorMessage result, ErrorSource source)
        {
            if (faultDto.ErrorCode != ErrorCode.UserIsBanned && faultDto.ErrorCode != ErrorCode.IpAddressIsBanned)
                return false;
            var banMessageDto = Json.JsonMain.FromJsonStr<BanMessageDto>(faultDto.Message, false);
            if (banMessageDto.IsPermanent)
            {
                result.MainMessage = faultDto.ErrorCode == ErrorCode.UserIsBanned
                    ? Localizer.Instance.Localize("model-logic-errorManager-accountBlocked")
                    : Localizer.Instance.Localize("model-logic-errorManager-ipBlocked");
            }
            else
            {
                var textKey = faultDto.ErrorCode == ErrorCode.UserIsBanned
                    ? Localizer.Instance.Localize("model-logic-errorManager-accountBlockedTill")
                    : Localizer.Instance.Localize("model-logic-errorManager-ipBlockedTill");
                // The date is appended through the default ToString of DateTime?, so it follows
                // the current thread culture, not the localizer's culture used for the session
                // message.
                result.MainMessage = textKey + " " + banMessageDto.BannedUntil;
            }
            // The reason is appended after a blank line, and only when the server sent one.
            if (!string.IsNullOrEmpty(banMessageDto.BanReason))
            {
                result.MainMessage += Environment.NewLine + Environment.NewLine + banMessageDto.BanReason;
            }
            result.ExceptionMessage = String.Format("[{0}] ", source) + Environment.NewLine + GetUserInfo();
	        result.Caption = null;
            return true;
        }

        private bool IsMoreThanOneClient(FaultDto faultDto, CmdErrorMessage result, ErrorSource source)
        {
            if (faultDto.ErrorCode != ErrorCode.AnotherUserSessionIsActive)
                return false;
            // Holds the fallback text: the literal string until the localized template is fetched,
            // then the template itself. A failure while parsing or formatting therefore shows the
            // raw template, and a failure inside Localize shows "Unknown error".
            var unknownError = "Unknown error";
            try
            {
                unknownError = Localizer.Instance.Localize("model-logic-errorManager-moreThanOneClient");
                var messageDto = Json.JsonMain.FromJsonStr<MultipleClientsDto>(faultDto.Message, false);
                // The template takes {0} as the session's short date and {1} as its short time,
                // both in the localizer's culture, and {2} as the other client's address.
                result.MainMessage = string.Format(unknownError,
                    messageDto.SessionOpenedTime.ToString(Localizer.Instance.CurrentCulture.DateTimeFormat.ShortDatePattern),
                    messageDto.SessionOpenedTime.ToString(Localizer.Instance.CurrentCulture.DateTimeFormat.ShortTimePattern),
                    messageDto.LastClientHostAddress);
            }
            catch
            {
                result.MainMessage = unknownError;
            }
            // Unlike the ban case, Caption is left untouched here.
            result.ExceptionMessage = String.Format("[{0}] ", source) + Environment.NewLine + GetUserInfo();
            return true;
        }
    }
}
