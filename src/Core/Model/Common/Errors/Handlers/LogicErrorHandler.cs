/*
 * Turns game-server logic faults into localized error dialogs. The known error codes and their
 * translated texts are loaded lazily into a dictionary on the first CanProcess call and dropped by
 * Clear, all under a lock on that dictionary. GetMessage looks up the text and, for the Auth or
 * SignIn source, adds a prefix line and a caption. For moving-unit limit codes it also fills in
 * the player's current limit from their technologies. GetButtons offers retry, log-out and support
 * during Auth or SignIn, and only continue elsewhere.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer.Dto;
using Assets.Core.Model.Network.GameServer.Utils;

namespace Assets.Core.Model.Common.Errors.Handlers
{
    public class LogicErrorHandler : ErrorHandler
    {
        /// <summary>
        /// Maps a numeric error code to text that is already localized. It is also the lock object
        /// for every access, and an empty dictionary means the texts are not loaded yet.
        /// </summary>
        private readonly Dictionary<int, string> _errorMessages = new Dictionary<int, string>();


	    public LogicErrorHandler()
	    {
	    }

	    public override bool CanProcess(FaultDto faultDto)
        {
            lock (_errorMessages)
            {
                // Loading here rather than in the constructor localizes the texts in the language
                // active at first use and reloads them after Clear. If no codes are available, the
                // dictionary stays empty and the next call tries again.
                if (_errorMessages.Count == 0)
                {
                    AddCodes();
                }
                if (_errorMessages.ContainsKey((int)faultDto.ErrorCode))
                    return true;

                return false;
            }
        }

        public override CmdErrorMessage GetMessage(FaultDto faultDto, ErrorSource source)
        {
            var result = new CmdErrorMessage();
            string msg;
			lock (_errorMessages)
			{
				// The indexer throws KeyNotFoundException for an unknown code, so callers must
				// first get true from CanProcess, which also fills the dictionary.
				msg = _errorMessages[(int) faultDto.ErrorCode];
			}
            switch (source)
            {
                case ErrorSource.Auth:
                    result.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-logicErrorDuringAuthentication")
                        + Environment.NewLine
                        + msg;
                    result.Caption = Localizer.Instance.Localize("model-logic-errorManager-errorDuringAuthentication-caption");
                    break;
                case ErrorSource.SignIn:
                    result.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-logicErrorDuringSingIn")
                        + Environment.NewLine
                        + msg;
                    result.Caption = Localizer.Instance.Localize("model-logic-errorManager-errorDuringSingIn-caption");
                    break;
                default:
                    result.MainMessage = msg;
                    result.Caption = null;
                    break;
            }
            // No exception text is included here, only the source tag and the user info.
            result.ExceptionMessage = String.Format("[{0}] ", source) + Environment.NewLine + GetUserInfo();
            result.ErrorMessageType = ErrorType.Logic;

            // This must run after MainMessage is set, because the limit step formats that text.
            FillParamsIfNeed(faultDto.ErrorCode, result);

            return result;
        }

        public override ErrorDialogResult GetButtons(FaultDto faultDto, ErrorSource source)
        {
            switch (source)
            {
                case ErrorSource.Auth:
                case ErrorSource.SignIn:
                    return ErrorDialogResult.Retry | ErrorDialogResult.LogOut | ErrorDialogResult.Support;

                default:
                    return ErrorDialogResult.Continue;
            }
        }

        public override void Clear()
        {
            lock (_errorMessages)
            {
                _errorMessages.Clear();
            }
        }

        private void FillParamsIfNeed(ErrorCode code, CmdErrorMessage message)
	    {
		    switch (code)
		    {
				case ErrorCode.Unit_CaravanMovingLimitReached:
					GetUnitLimitMessage(
						message,
						c => c.CaravansCount,
						"model-logic-errorManager-caravanMovingLimitReachedTechMaxLevel");
					break;
				case ErrorCode.Unit_AttackMovingLimitReached:
					GetUnitLimitMessage(
						message,
						c => c.AttackCount,
						"model-logic-errorManager-attackMovingLimitReachedTechMaxLevel");
					break;
				case ErrorCode.Unit_ReconMovingLimitReached:
					GetUnitLimitMessage(
						message,
						c => c.ReconCount,
						"model-logic-errorManager-attackMovingLimitReachedTechMaxLevel");
					break;
			}
	    }

	    /// <summary>
	    /// Reads the player's moving-unit limit with the given selector. If the NumberOfArmies
	    /// technology has reached its last level, it swaps in the max-level text, then formats {0}
	    /// with the limit. For example, a limit of 3 and a text ending "max {0}" give a message
	    /// ending "max 3".
	    /// </summary>
	    private void GetUnitLimitMessage(CmdErrorMessage message, Func<MovingUnitCount, int> limitSelector, string ifMaxLevelKey)
	    {
		    int count;
		    // userObj is disposed at the end of this block, so the count is copied out before
		    // formatting.
		    using (var userObj = AppModel.ReadUser())
		    {
			    count = limitSelector(userObj.Technologies.GetMovingUnitCountLimit());
				var sceneObject = userObj.Technologies[(int)TechnologyTypeId.NumberOfArmies];
				var scType = StaticData.GetObjectType((int)TechnologyTypeId.NumberOfArmies);
				if (sceneObject.Level >= scType.SaleableInfo.LevelsCount) // if max level then display different message
				{
					message.MainMessage = Localizer.Instance.Localize(ifMaxLevelKey);
				}
		    }
		    // The format is applied to whichever text is current, so both the normal text and the
		    // max-level text use {0} for the count.
		    message.MainMessage = string.Format(message.MainMessage, count);
	    }

        private void AddCodes()
        {
			if(AppModel.StringResources.ErrorCodes == null)
				return;
            foreach (var pair in AppModel.StringResources.ErrorCodes)
            {
                _errorMessages.Add(pair.Key, Loc(pair.Value));
            }
        }

        private static string Loc(string key)
        {
            return Localizer.Instance.Localize(key);
        }
    }
}
