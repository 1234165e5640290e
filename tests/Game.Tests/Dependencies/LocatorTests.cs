/*
 * Checks which implementations the static holders AppViewModel, AppModel and AppView give for a
 * sample of types under the shipped build settings. It also checks that Locator.Get returns the
 * holder's instance when asked under the owner type the type was registered for, and throws
 * ArgumentException otherwise.
 */
using System;
using Assets.Core.Dependencies.Locator;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.BuildingBonuses;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.Views.Base;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.UnityUI.Common;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;
using Assets.Mobile.ViewModel.Base.Helpers.Deeplink;
using Assets.Mobile.ViewModel.Military.Helpers.Deeplink;
using Assets.Mobile.Views.Base.Helpers;
using Xunit;

namespace Game.Tests.Dependencies
{
    /// <summary>
    /// The shipped build settings name the Military application: its initializers override the
    /// shared (department) ones, which override the core's.
    /// </summary>
    public class LocatorTests
    {
        [Fact]
        public void Managers_AreTheApplicationsOverTheDepartmentsOverTheCores()
        {
            Assert.IsType<MilitaryDeepLinkHelper>(AppViewModel<DeeplinkHelper>.Impl);                // App over Department
            Assert.IsType<AskQuestionPopupManager>(AppViewModel<BaseAskQuestionPopupManager>.Impl);  // Department
            Assert.IsType<TransitionModifiersManager>(AppViewModel<TransitionModifiersManager>.Impl); // Core
            Assert.IsType<BuildingBonusesHelper>(AppModel<IBuildingBonusesHelper>.Impl);             // App, for AppModel
            Assert.IsType<ScreenManagerUUI>(AppView<ScreenManager>.Impl);                            // App, for AppView
            // Asked under the owner type AppViewModel, Locator.Get returns the very instance that
            // AppViewModel<DeeplinkHelper>.Impl holds.
            Assert.Same(AppViewModel<DeeplinkHelper>.Impl, Locator.Get<DeeplinkHelper>(typeof(AppViewModel)));
        }

        [Fact]
        public void Get_RefusesAnotherOwnerOrAnUnregisteredType()
        {
            // DeeplinkHelper is held under AppViewModel, so asking for it under AppModel throws;
            // LocatorTests itself was never registered, so the next call throws as well.
            Assert.Throws<ArgumentException>(() => Locator.Get<DeeplinkHelper>(typeof(AppModel)));
            Assert.Throws<ArgumentException>(() => Locator.Get<LocatorTests>(typeof(AppViewModel)));
        }
    }
}
