/*
 * Declares an empty context that adds nothing to SimpleContext.
 */
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    public class GameLoadingProgressContext : SimpleContext
    {
     
    }
}
