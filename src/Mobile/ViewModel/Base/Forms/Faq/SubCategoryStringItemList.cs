/*
 * Labelled text field: the title comes from Set, and GetInputText joins the title and the typed
 * text as "title: text", for example "Device: phone". Disabling the field resets the text to a
 * single space.
 */
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes;

namespace Assets.Mobile.ViewModel.Base.Forms.Faq
{
  using Core = Assets.Core.ViewModel.Common.Contextes.Core;

  public class SubCategoryStringItemList : SimpleContext, ISettableContext<string>
  {
    #region State
    public readonly Core.StringProperty Title = new Core.StringProperty();
    public readonly Core.StringProperty Text = new Core.StringProperty();
    
    #endregion

    protected override void OnDisabled()
    {
      this.Text.Set(" ");
    }

    public void Set(string title)
    {
      Title.Set(title);
    }

    public string GetInputText()
    {
      return string.Format("{0}: {1}", Title.Value, Text.Value);
    }
  }
}
