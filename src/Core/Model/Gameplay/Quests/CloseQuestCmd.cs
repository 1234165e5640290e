/*
 * Command that closes one quest. The constructor resolves the quest id from the state reference
 * and passes Init the command name, with an Input holding that id and the chosen selectable bonus
 * ids under keys i and b. After a full user refresh, it raises the quest award notification for
 * the same state and bonuses.
 */
using System.Collections.Generic;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Quests {
  public class CloseQuestCmd : UserEditCmd<CloseQuestCmd.Input, Void> {
	  private UserRef<QuestState> _stateRef;
	  private readonly List<int> _selectedBonuses;
	  public class Input {
      [JsonAttribute("i")] public int QuestId;
      [JsonAttribute("b")] public List<int> SelectableBonusesIds;
    }

    public CloseQuestCmd(UserRef<QuestState> stateRef, List<int> selectableBonusesIds = null) {
		  _stateRef = stateRef;
		  _selectedBonuses = selectableBonusesIds;
      EventCategory = EventCategory.Quests;
      // The user is only read here, to turn the state reference into its QuestId.
      using (var user = AppModel.ReadUserOrUseCurrent()) {
        Init("CloseQuest", new Input {
          QuestId = stateRef.Get(user).QuestId,
          SelectableBonusesIds = selectableBonusesIds
        });
      }
    }

    protected override void EditOnFullUserRefresh(UserEditGuard user, Input input, Void output) {
		  // Uses the bonus ids kept from construction, not the copy in Input.
		  user.Notifications.QuestAwardReceived(_stateRef.Get(user), _selectedBonuses);
    }
  }
}
