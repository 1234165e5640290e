/*
 * Base class for the error handlers. Subclasses must decide whether they accept a fault, build its
 * message, and choose its dialog buttons. State changes, side-effect processing, clearing and the
 * native-popup query default to doing nothing or returning false. It also gives subclasses shared
 * text builders for a time-and-settings block, localized troubleshooting steps and a compact
 * exception description.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.Logging;
using Assets.Core.Model.Network.GameServer.Dto;
using Assets.Core.Model.Network.GameServer.Utils;
using System;

namespace Assets.Core.Model.Common.Errors.Handlers {
	public abstract class ErrorHandler {
		protected enum StepsTypeId {
			StepsA,
			StepsB,
			StepsC,
			StepsD
		}

		protected ErrorHandler(){}

		public virtual void SetState(ErrorManagerState state) { }

		// ReSharper disable UnusedParameter.Global
		public abstract bool CanProcess(FaultDto faultDto);

		public virtual void Process(FaultDto faultDto, ErrorSource source) { }

		public abstract CmdErrorMessage GetMessage(FaultDto faultDto, ErrorSource source);

		public abstract ErrorDialogResult GetButtons(FaultDto faultDto, ErrorSource source);

		public virtual void Clear() { }

		public virtual bool NeedNativePopup(FaultDto faultDto, ErrorSource source) {
			return false;
		}
		// ReSharper restore UnusedParameter.Global

		protected static string GetUserInfo() {
			DateTime serverTime;
			string suffixTime;
			// Uses server time while the app model is active and the device's UTC clock otherwise;
			// the suffix labels which clock was used.
			if (AppModel.IsActive) {
				serverTime = AppModel.ServerTime.UtcNow;
				suffixTime = " UTC (server)\n";
			}
			else {
				serverTime = DateTime.UtcNow;
				suffixTime = " UTC (client)\n";
			}
			return serverTime.ToString("yyyy-MM-dd HH:mm:ss") + suffixTime + AppModel.Settings.ToUserInfoString();
		}

		protected static string GetSteps(StepsTypeId typeId) {
			string title = Localizer.Instance.Localize("model-logic-errorManager-stepsTitle");
			// The localization key is built from the enum name; for example, StepsC reads the key
			// model-logic-errorManager-StepsC.
			string steps = Localizer.Instance.Localize("model-logic-errorManager-" + typeId);
			return title + System.Environment.NewLine + steps;
		}
		
		protected static string GetExceptionMessage(FaultDto faultDto) {
			string result = string.Empty;
			// A zero logic code is left out. Only the innermost exception's message is kept, and
			// it follows the code with no separator: code 12 and message "x" give "LogicCode:12x".
			if (faultDto.Code != 0) {
				result += string.Format("LogicCode:{0}", faultDto.Code);
			}
			var inner = faultDto.Exception;
			if (inner != null) {
				while (inner.InnerException != null) {
					inner = inner.InnerException;
				}
				result += inner.Message;
			}
			return result;
		}
	}
}
