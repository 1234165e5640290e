using System;
using System.Collections.Generic;
using Assets.Core.ViewModel.Common.Navigation;

namespace Game.Tests.Views
{
    /// <summary>
    /// How the program opens a screen (a FormType or PopupType value) that its opener gives a
    /// state or opens through another popup manager (AppViewModel.Alerts, ErrorAlerts).
    /// </summary>
    public sealed class ScreenOpening
    {
        public Enum Screen;

        /// <summary>
        /// The state, made after the login from the signed-in user's data; null when none.
        /// </summary>
        public Func<object> State;

        /// <summary>
        /// The popup manager; null for a form or AppViewModel.Popups.
        /// </summary>
        public Func<PopupManager> Manager;
    }

    /// <summary>
    /// An area's screens that are opened with a state or through another manager
    /// (Jobs/&lt;Area&gt;Screens.cs); the screens test opens the others with none.
    /// </summary>
    public interface IScreenStates
    {
        IEnumerable<ScreenOpening> Openings { get; }
    }
}
