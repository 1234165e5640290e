/*
 * Creates a new alliance for the current user for a fixed gold price. Validate rejects bad
 * requests on the client before anything is sent, and Edit applies the server result to the user
 * model. EditOnFullUserRefresh holds the part that also runs when the user is fully refreshed, so
 * Edit ends by calling it.
 */
using Assets.Core.Model.Common.Advertising.Enum;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Commands
{
	//создание альянса
	public class CreateAllianceCmd : UserEditCmd<CreateAllianceCmd.Input, CreateAllianceCmd.Output>
	{
		/// <summary>
		/// The price is read from static data when the command is built, so the same amount is
		/// checked in Validate and subtracted in Edit.
		/// </summary>
		private readonly Resources _price;

		public CreateAllianceCmd(string name, string shortName, string flag)
		{
			_price = Resources.FromGoldMoney(StaticData.Current.AllianceData.AllianceCreationGoldMoneyPrice);
			EventCategory = EventCategory.Alliance;
			Init("CreateAlliance", new Input
			{
				Name = name,
				ShortName = shortName,
				Flag = flag,
			});
		}

		/// <summary>
		/// The checks run in order, and the first failing one throws. Names are judged after
		/// trimming: a short name of "  AB " becomes "AB" and passes, while "ABCD" or a name of
		/// only spaces fails.
		/// </summary>
		protected override void Validate(UserReadGuard user, Input input)
		{
			string allianceName = input.Name.Trim();
			if (string.IsNullOrEmpty(allianceName))
				throw new ClientLogicException(ErrorCode.Alliance_InvalidName, "Invalid alliance name");

			string allianceShortName = input.ShortName.Trim();
			if (string.IsNullOrEmpty(allianceShortName) || allianceShortName.Length > 3)
				throw new ClientLogicException(ErrorCode.Alliance_InvalidShortName, "Invalid alliance short name");

			if (user.Experience.Level < StaticData.Current.AllianceData.MinimumOwnerLevel)
				throw new ClientLogicException(ErrorCode.Generic_InsufficientUserLevel, "Insufficient user level to create alliance");

			if (!user.Sector.HasActiveBuilding(BuildingTypeId.BuildingIdConsulate, 1, 1))
				throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "User should have consulate to create alliance");

			// A non-null UserAllianceId means the user already belongs to an alliance.
			if (user.Alliance.UserAllianceId != null)
				throw new ClientLogicException(ErrorCode.Alliance_UserAlreadyInAlliance, "User is already in alliance");

			if (!user.Resources.IsEnough(_price))
				throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough gold money to create alliance");
		}

		protected override void Edit(UserEditGuard user, Input input, Output output)
		{
			// The creator becomes Leader of the id the server returned. The price is subtracted
			// only after the server confirms.
			user.Alliance.UserAllianceId = output.AllianceId;
			user.Alliance.UserRankId = AllianceMemberRankId.Leader;
			user.Resources.Substract(_price);
			EditOnFullUserRefresh(user, input, output);
		}

		protected override void EditOnFullUserRefresh(UserEditGuard user, Input input, Output output)
		{
			AppModel.AllianceNotes.Update(output.AllianceNote); //обновление страницы альянса дополнительным запросом не требуется
			user.Alliance.RefreshAlliance();
			AppModel.Advertising.Report(EAdvertisingEvent.JoinOrCreateAlliance);
		}

		public class Input
		{
			[JsonAttribute("n")]
			public string Name;

			[JsonAttribute("s")]
			public string ShortName;

			[JsonAttribute("f")]
			public string Flag;
		}

		public class Output
		{
			[JsonAttribute("i")]
			public long AllianceId;

			[JsonAttribute("n")]
			public AllianceNote AllianceNote;
		}
	}
}
