/*
 * Creates a reinforcement help request with a caller-chosen duration. Validate checks the duration
 * index against the request type's list of durations. BuildRequest turns that index into an expiry
 * time.
 */
using System;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;

namespace Assets.Core.Model.Gameplay.Alliances.Help.Commands
{
	/// <summary>
	/// Команда добавления запроса по резерву альянса.
	/// </summary>
	public class AddReinforcementAllianceHelpRequestCmd : BaseAddRequestAllianceHelpCmd
	{
		public AddReinforcementAllianceHelpRequestCmd(int durationIndex, bool important, string description)
			: base(BuildInput(durationIndex, important, description))
		{

		}

		#region private methods

		private static Input BuildInput(int durationIndex, bool important, string description)
		{
			return new Input
			{
				TypeId = AllianceHelpRequestTypeId.Reinforcement,
				Important = important,
				Description = description,
				DurationIndex = durationIndex,
			};
		}

		/// <summary>
		/// If DurationHours is null or empty, the index is not checked. Otherwise it must be
		/// between 0 and Count - 1: with two entries, 0 and 1 pass, while 2, -1 or a missing index
		/// throw.
		/// </summary>
		protected override void Validate(UserReadGuard user, Input input)
		{
			base.Validate(user, input);
	
			// проверка индекса продолжительности запроса
			if (!HelpRequestType.DurationHours.IsNullOrEmpty() && (input.DurationIndex == null 
				|| input.DurationIndex < 0 || input.DurationIndex.Value > HelpRequestType.DurationHours.Count - 1)) 
				throw new ClientLogicException(ErrorCode.AllianceHelp_WrongDurationIndex, "Wrong duration index passed");

		}

		protected override UserAllianceHelpRequest BuildRequest(UserEditGuard user, Input input)
		{
			var request = base.BuildRequest(user, input);

			// задать ValidTill
			var durationHours = HelpRequestType.DurationHours[input.DurationIndex.Value];
			// For example, an entry of 12 hours gives a ValidTill 12 hours after the normalization
			// time.
			request.ValidTill = user.Normalization.Time + TimeSpan.FromHours(durationHours);

			return request;
		}

		#endregion
	}
}
