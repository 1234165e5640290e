/*
 * Kinds of tutorial wizard steps. None is 0 and carries no attribute, and each tutorial member
 * from 1 to 10 carries the Wizard attribute. Each value is written explicitly.
 */
#region

using Assets.Core.Model.Utils.Attributes;

#endregion

namespace Assets.Core.Model.Gameplay.Quests.Data
{
    //Не могу назвать его WizardQuestKind после обфускации имя сменилось бы.
    public enum WizardKindId
    {
        None = 0,

        [Wizard]
        Tutorial_01_BuildDropZone = 1,
        
        [Wizard]
        Tutorial_02_BuildMunitionsFactory = 2,

        [Wizard]
        Tutorial_03_BuildWellhead = 3,

        [Wizard]
        Tutorial_04_BuildSupplyDepot = 4,

        [Wizard]
        Tutorial_05_ChooseHero = 5,
        
        [Wizard]
        Tutorial_06_DiscoverFirstTech = 6,
        
        [Wizard]
        Tutorial_07_BuildBarraks = 7,
        
        [Wizard]
        Tutorial_08_TrainCommando = 8,
        
        [Wizard]
        Tutorial_09_AttackEngagementZone = 9, 

        /// <summary>
        /// The name starts with 09 like the step before it, but the value is 10, so the number in a
        /// name need not match its value.
        /// </summary>
        [Wizard]
        Tutorial_09_EquipOperative = 10       
    }
}
