/*
 * A ScrollRect that also implements IDragReceiver and adds no behaviour of its own.
 */
using Assets.Core.Views.UnityUI.Common.Swipe;
using UnityEngine.UI;

namespace Assets.Mobile.Views.UnityUI.Controls
{
  public class CustomScrollRect : ScrollRect, IDragReceiver
  {
  }
}
