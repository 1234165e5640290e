/*
 * Visits an alliance by id as one wrapper command that chains up to three server requests while
 * reporting a single start and finish through its notifier. Execute first makes sure the alliance
 * note is cached, and fetches it when it is missing, because its SegmentId decides where the real
 * visit request goes. VisitAlliance then sends the visit, stores the reply in ResultDto and merges
 * the visit data into the alliance notes. TryGetNotes then requests notes for any users, alliances
 * and towers the reply mentions that the caches lack. OnOk or OnError closes the notifier.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Network.GameServer;
using Json;
using Assets.Core.Model.Network.GameServer.Dto;

namespace Assets.Core.Model.Gameplay.Alliances.Commands
{
	public class AllianceVisitCmd : WrapperCmd<AllianceVisitCmd.Output>
	{
		/// <summary>
		/// Alliance to visit; it is used both for the cache lookup and as the argument of the real
		/// visit request.
		/// </summary>
		private readonly long _allianceId;

		public AllianceVisitCmd(long allianceId) : base("VisitAlliance")
		{
			_allianceId = allianceId;
		}

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public override void Execute()
		{
			//для того чтобы события были в правильном порядке необходимо вызывать OnStarting до notifier.OnRequestStart на каждом уровне
			Notifier.OnStarting();
			Notifier.OnRequestStart();

			// A null note means the alliance is not cached yet, so the else branch fetches it
			// before visiting.
			AllianceNote note = AppModel.AllianceNotes[_allianceId];
			if (note != null)
			{
				VisitAlliance(note);
			}
			else
			{
				//иначе AllianceNote не загрузится, т.к. нужен для поиска правильной площадки для ссылки
				List<long> ids = new List<long>() {_allianceId};
				AllianceGetNotesCmd getNotesCmd = new AllianceGetNotesCmd(ids, true);
				getNotesCmd.IfOk(cmd =>
				                        {
					                        // The note is read again from the cache after the
					                        // fetch. If it is still null, the visit is abandoned
					                        // with a null fault so the notifier still finishes.
					                        AllianceNote allianceNote = AppModel.AllianceNotes[_allianceId];
					                        if (allianceNote != null)
					                        {
						                        VisitAlliance(allianceNote);
					                        }
					                        else
					                        {
						                        Log.Error("AllianceVisitCmd: AllianceNote not loaded from server. Visit command canceled");
						                        OnError(null);
					                        }
				                        })
				              .IfError(cmd => OnError(cmd.Response.FaultDto))
				              .Execute();
			}
		}

		/// <summary>
		/// Sends the real visit request to the note's segment, with the inner command switched to
		/// sync notifier mode. On success ResultDto is set before the notes are updated and before
		/// OnOk can run, so it is filled by the time the command reports success.
		/// </summary>
		private void VisitAlliance(AllianceNote note)
		{
			RealAllianceVisitCmd realVisitCmd = new RealAllianceVisitCmd(_allianceId, note.SegmentId);
			realVisitCmd.SwitchNotifierToSyncMode()
			            .IfOk(cmd =>
			                  {
				                  var innerCmd = (RealAllianceVisitCmd)cmd;
                            
				                  ResultDto = innerCmd.Response.Dto;
                            
				                  AppModel.AllianceNotes.UpdateFromVisitData(ResultDto.AllianceId, ResultDto.GameData);

				                  //если нет никаких заметок о пользователях и альянсах, то заканчиваем, иначе послать запрос за ними
				                  if (!TryGetNotes(innerCmd))
				                  {
					                  OnOk();
				                  }
			                  })
			            .IfError(cmd => OnError(cmd.Response.FaultDto))
			            .Execute();
		}

		/// <summary>
		/// Returns true when a follow-up notes request was started; that request's callbacks then
		/// finish the command. False tells VisitAlliance to finish at once. Each id list keeps only
		/// ids missing from the matching cache: for example, users {5, 7} with 5 already in
		/// UserNotes yield [7].
		/// </summary>
		private bool TryGetNotes(RealAllianceVisitCmd allianceCmd)
		{
			Output output = allianceCmd.Response.Dto;
			AllianceNote ownerAllianceNote = AppModel.AllianceNotes[_allianceId];
			
			List<long> usersIds = AllianceWrapperReadOnly.GetKnownUserIds(output.GameData)
			                                             .Where(userId => !AppModel.UserNotes.Contains(userId))
			                                             .ToList();

			List<long> alliancesIds = AllianceWrapperReadOnly.GetKnownAllianceIds(output.GameData.KnownAllianceData)
			                                                 .Where(allianceId => !AppModel.AllianceNotes.Contains(allianceId))
			                                                 .ToList();

			List<long> towersIds = AllianceWrapperReadOnly.GetKnownTowerIds(output.GameData.TowerData)
			                                              .Where(towerId => !AppModel.LocationNotes.Contains(towerId))
			                                              .ToList();
			// The owner alliance's city id is added without the LocationNotes filter used for the
			// other towers, so a set city alone is enough to send the request.
			if (ownerAllianceNote?.AllianceCityId != null)
			{
				towersIds.Add(ownerAllianceNote.AllianceCityId.Value);
			}

			// указывается флаг, чтобы не было повторной ссылки на альянс
			if (usersIds.Count > 0 || alliancesIds.Count > 0 || towersIds.Count > 0)
			{
				GetNotesCmd getNotesCmd = new GetNotesCmd(usersIds, alliancesIds, towersIds, false, true, true);
				getNotesCmd.SwitchNotifierToSyncMode()
				           .IfOk(cmd =>
				                 {
					                 OnOk();
				                 })
				           .IfError(cmd => OnError(cmd.Response.FaultDto))
				           .Execute();

				return true;
			}
			return false;
		}

		/// <summary>
		/// Both finish helpers raise the outcome event first and OnFinished last. Every path
		/// through Execute ends in exactly one of them.
		/// </summary>
		private void OnOk()
		{
			Notifier.OnOk();
			Notifier.OnFinished();
		}

		/// <summary>
		/// A null dto arrives when the fetched note is still missing, which leaves FaultDto null.
		/// </summary>
		private void OnError(FaultDto dto)
		{
			FaultDto = dto;
			Notifier.OnError();
			Notifier.OnFinished();
		}

		//Запрос посещения альянса, связанные с ним заметки пользователей и других альянсов
		public class Output
		{
			[JsonAttribute("i")]
			public long AllianceId;

			[JsonAttribute("n")]
			public string Name;

			[JsonAttribute("p")]
			public int RatingLevelPos;

			[JsonAttribute("v")]
			public double RatingValue;

			[JsonAttribute("d")]
			public AllianceGameData GameData;

			[JsonAttribute("w")]
			public List<KnownAlliance> KnownAlliances;
		}

		//Запрос посещения альянса, "красивый", для автоматического создания по ответу
		public class RealAllianceVisitCmd : GameCmd<long, Output>
		{
			/// <summary>
			/// Uses the same request name as the wrapper's base constructor, but routes it to the
			/// given segment.
			/// </summary>
			public RealAllianceVisitCmd(long allianceId, int segmentId)
			{
				Init("VisitAlliance", allianceId)
					.SetSegment(segmentId);
			}

			/// <summary>
			/// Applies nothing to the model; the outer command's IfOk callback reads Response.Dto
			/// and does the updates.
			/// </summary>
			protected override void OnOk(Output result)
			{
			}
		}
	}
}
