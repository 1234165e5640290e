using System.Collections.Generic;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.GameServer.Dto;

namespace Assets.Core.Model.Gameplay.Quests
{
    public class AddCompletedWizardCmd : GameCmdNoResult<WizardKindId[]>
    {
        private readonly WizardKindId[] _wizards;
        private readonly List<int> _addedWizards; 

        public AddCompletedWizardCmd(params WizardKindId[] wizards)
        {
            EventCategory = EventCategory.Quests;
            _wizards = wizards;
            _addedWizards = new List<int>();
            Init("AddCompletedWizard", wizards);
        }

        protected override bool OnStarting()
        {
            var isAlreadyContainsAllAssets = true;
            
            using (var u = AppModel.EditUser())
            {
                foreach (var w in _wizards)
                {
                    if (u.Quests.IsWizardCompleted(w))
                    {
                        continue;
                    }
                    u.Quests.AddCompletedWizard(w);
                    _addedWizards.Add((int)w);
                    isAlreadyContainsAllAssets = false;
                }
            }

            return isAlreadyContainsAllAssets;
        }
        
        protected override void OnOk()
        {
        }

        protected override void OnError(FaultDto faultDto)
        {
            base.OnError(faultDto);
            
            using (var user = AppModel.EditUser())
            {
                foreach (var wizard in _addedWizards)
                {
                    user.Quests.RemoveCompletedWizard((WizardKindId)wizard);
                }
            }
        }
    }
}
