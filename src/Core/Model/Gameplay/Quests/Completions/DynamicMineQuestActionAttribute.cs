using System;

namespace Assets.Core.Model.Gameplay.Quests.Completions
{
    /// <summary>
    /// The designers' description of a DynamicMineQuestActionType member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DynamicMineQuestActionAttribute : Attribute
    {
        public DynamicMineQuestActionAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; private set; }
    }
}
