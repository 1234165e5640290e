/*
 * Supplies the integer id arrays for emblem backgrounds, colours, flags and logos, and says
 * whether a given background id has a mask.
 */
using UnityEngine;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy
{
    public interface IAllianceEmblemDataProvider
    {
        int[] BackgroundIds { get; }
        int[] ColorIds { get; }
        int[] FlagsIds { get; }
        int[] LogoIds { get; }

        bool IsBackgroundHasMask(int backgroundId);
    }
}
