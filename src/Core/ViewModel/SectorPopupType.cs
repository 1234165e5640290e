/*
 * Serializable sector popup kinds with explicit values 1 to 7, so no member has the value 0.
 */
using System;

namespace Assets.Core.ViewModel
{
    [Serializable]
    public enum SectorPopupType
    {
        ContextMenu = 1,
        PopupSimple = 2,
        PopupResources = 3,
        PopupSmallResources = 4,
        PopupBroken = 5,
        PopupSkillPointCenter = 6,
        PopupBioreactorConversion = 7,
    }
}
