/*
 * Adds nothing to UUIItemDescriptionPopup; it only gives that popup its own type.
 */
using Assets.Mobile.Views.UnityUI.Extensions.Popups;

namespace Assets.Mobile.Views.Military.Popups {
    public class MilitaryItemDescriptionPopup : UUIItemDescriptionPopup { }
}
