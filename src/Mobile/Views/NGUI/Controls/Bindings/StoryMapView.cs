namespace Assets.Mobile.Views.NGUI.Controls.Bindings
{
    using Assets.Core.Views.Base.Common;
    using Assets.Mobile.ViewModel.Base.Forms.Radar;

    /// <summary>
    /// The story map; hands itself to every story map item below it.
    /// </summary>
    public class StoryMapView : BaseView<StoryMapContext>
    {
        protected void Start()
        {
            foreach (var item in GetComponentsInChildren<StoryMapItemDataContext>(true))
            {
                item.SetView(this, item.ItemIndex);
            }
        }
    }
}
