/*
 * Bit flags for the platforms a quest targets: Web is 1, IOS is 2 and Android is 4. Mobile
 * combines 2 and 4 into 6, and All combines 1 and 6 into 7.
 */
using System;
using Assets.Core.Model.Gameplay.Quests.Completions;

namespace Assets.Core.Model.Gameplay.Quests.Data
{
    [Flags]
    public enum QuestPlatformId
    {
        None = 0,

        Web = 1,
        IOS = 1 << 1, 
        Android = 1 << 2,

        Mobile = IOS | Android,
        All  = Web | Mobile        
    }
}
