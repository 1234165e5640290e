/*
 * Switches a gentle disabled state on or off and reports it through GentlyDisabled.
 */
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Core.Views.Base.Common
{
    public interface IGentlyDisabler
    {
        bool GentlyDisabled { get; }

        void EnableGently();
        void DisableGently();
    }
}
