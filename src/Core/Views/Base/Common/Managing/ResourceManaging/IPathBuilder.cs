/*
 * Builds resource path strings for form and popup types that are passed as any Enum.
 */
using System;

namespace Assets.Core.Views.Base.Common.Managing.ResourceManaging
{
    public interface IPathBuilder
    {
        string GetFormPath(Enum formType);
        string GetPopupPath(Enum popupType);
    }
}
