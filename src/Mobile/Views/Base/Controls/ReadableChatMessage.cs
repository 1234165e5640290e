/*
 * A chat message binding that adds no members and relies entirely on CommandBinding.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.Base.Common.Misc.PropertyAttributes;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Mobile.Views.Base.Controls
{
    public class ReadableChatMessage : CommandBinding
    {
    }
}
