/*
 * An empty abstract BaseView for context types that have a parameterless constructor.
 */
using Assets.Core.Views.Base.Common;

namespace Assets.Mobile.Views.UnityUI.Controls.Map
{
  public abstract class BaseTransferController<T> : BaseView<T> where T : global::Assets.Core.ViewModel.Common.Contextes.Core.IContext, new()
  {
  }
}
