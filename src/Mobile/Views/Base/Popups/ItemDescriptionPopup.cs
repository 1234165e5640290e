/*
 * Generic base for item description popups, parameterised by a specification that carries a Text
 * string on top of IItemSpecification.
 */
namespace Assets.Mobile.Views.Base.Popups
{
	using Assets.Core.ViewModel;
	using Assets.Core.Views.Base.Common;

	public abstract class ItemDescriptionPopup<TSpec> : TooltipBasePopup<TSpec>
        where TSpec : class, ItemDescriptionPopup<TSpec>.IDescriptionSpecification
    {
        public interface IDescriptionSpecification : IItemSpecification
        {
            string Text { get; set; }
        }

        protected ItemDescriptionPopup()
        {
        }

        public override PopupType Type
        {
            get
            {
                return PopupType.ItemDescriptionPopup;
            }
        }

        /// <summary>
        /// Stores the specification first and then asks AppViewModel.ErrorAlerts to open the
        /// ItemDescriptionPopup type with no extra argument, so the specification is already set
        /// when the open request is made.
        /// </summary>
        public static void Open(TSpec specification)
        {
            Specification = specification;
            AppViewModel.ErrorAlerts.Open(PopupType.ItemDescriptionPopup, null);
        }

        /// <summary>
        /// Closes by popup type rather than by instance, through the same ErrorAlerts channel that
        /// Open uses.
        /// </summary>
        public static void Close()
        {
            AppViewModel.ErrorAlerts.Close(PopupType.ItemDescriptionPopup);
        }
    }
}
