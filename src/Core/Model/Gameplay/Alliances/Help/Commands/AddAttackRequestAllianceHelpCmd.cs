/*
 * Builds an attack help request from caller arguments packed into an Input. Validate enforces a
 * daily attack-request cap and the duration index range. PreEdit counts the request toward today's
 * total. BuildRequest sets the expiry from the chosen duration and records the attacked entity.
 * Undo takes the count back before handing off to the base undo.
 */
using System;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.Model.Gameplay.Static;

namespace Assets.Core.Model.Gameplay.Alliances.Help.Commands
{
	/// <summary>
	/// Команда добавления запроса по атакам, добавляет.
	/// </summary>
	public class AddAttackRequestAllianceHelpCmd : BaseAddRequestAllianceHelpCmd
	{
		/// <summary>
		/// Unlike the other add-request commands, the request type is not fixed here; the caller
		/// passes it in.
		/// </summary>
		public AddAttackRequestAllianceHelpCmd(AllianceHelpRequestTypeId type,
			long attackEnitity,
			int durationIndex, bool important, string description)
			: base(BuildInput(type, attackEnitity, durationIndex, important, description))
		{

		}

		#region private methods

		private static Input BuildInput(AllianceHelpRequestTypeId type, long attackEnitity,
			int durationIndex, bool important, string description)
		{
			return new Input
			{
				TypeId = type,
				AttackEntityId = attackEnitity,
				DurationIndex = durationIndex,
				Important = important,
				Description = description,
			};
		}

		/// <summary>
		/// Runs the base checks, then two more. If HelpRequestType.DurationHours is null or empty,
		/// the duration check is skipped. With three entries, indices 0 to 2 pass, while -1, 3 or a
		/// missing index throw.
		/// </summary>
		protected override void Validate(UserReadGuard user, Input input)
		{
			base.Validate(user, input);

			// проверка ограничения на количество запросов атак за день
			var requestsCount = user.Alliance.Help.GetActualRequestsCreatedCount(AllianceHelpRequestTypeId.Attack);
			// The cap is reached when the count equals the limit: with a limit of 3, a count of 2
			// passes and a count of 3 throws.
			if (requestsCount >= StaticData.Current.AllianceData.AllianceHelpMaxAttackRequestsPerUserPerDayCount)
				throw new ClientLogicException(ErrorCode.AllianceHelp_MaximumAttackRequestsCountForTodayReached,
					"Maximum attack requests count for today reached");

			// проверка индекса продолжительности запроса
			if (!HelpRequestType.DurationHours.IsNullOrEmpty() && (input.DurationIndex == null
				|| input.DurationIndex < 0 || input.DurationIndex.Value > HelpRequestType.DurationHours.Count - 1))
				throw new ClientLogicException(ErrorCode.AllianceHelp_WrongDurationIndex, "Wrong duration index passed");
		}

		protected override void PreEdit(UserEditGuard user, Input input)
		{
			base.PreEdit(user, input);

			// IncrementRequestsCreatedCount restarts the per-type counter at 1 when the stored
			// date is not the current server day.
			user.Alliance.Help.IncrementRequestsCreatedCount(input.TypeId);
		}

		protected override UserAllianceHelpRequest BuildRequest(UserEditGuard user, Input input)
		{
			var request = base.BuildRequest(user, input);

			// задать ValidTill
			var durationHours = HelpRequestType.DurationHours[input.DurationIndex.Value];
			// The expiry is relative to the normalization time: an index pointing at 24 hours
			// gives a ValidTill one day after that time.
			request.ValidTill = user.Normalization.Time + TimeSpan.FromHours(durationHours);

			// задать AttackInfo
			request.AttackInfo = new AllianceHelpObjAttackInfo { EntityId = input.AttackEntityId.Value };

			return request;
		}

		protected override bool Undo(UserEditGuard user, Input input)
		{
			// The decrement is ignored if the server day changed since the increment, and it never
			// drops the count below zero.
			user.Alliance.Help.DecrementRequestsCreatedCount(input.TypeId);

			return base.Undo(user, input);
		}

		#endregion
	}
}
