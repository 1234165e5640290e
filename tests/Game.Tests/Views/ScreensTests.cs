/*
 * Opens each form and popup that a view serves through the logged-in session and collects what
 * went wrong with each. The first test gathers the openings of every IScreenStates class into a
 * map keyed by enum type and value. It then walks the views in path order, derives each screen's
 * enum from the prefab path, and skips the screens in NotOpened. Each remaining screen is opened
 * with its looked-up state and manager, everything is closed, and the session's errors are
 * recorded for that screen, with a single assertion at the end. The other tests hold form
 * animations in HeldAnimations, so the test decides when their callbacks run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using Game.Tests.Start;
using UnityEngine;
using Xunit;

namespace Game.Tests.Views
{
    /// <summary>
    /// Each form and popup that a view serves opens after the login, as its opener opens it (the
    /// state and manager of IScreenStates, else none), with its view's context made and nothing
    /// logged as an error. SCREEN=part-of-path limits it to some screens and prints whole errors.
    /// </summary>
    public class ScreensTests
    {
        /// <summary>
        /// The screens that no code of the program opens, only an opener that can't run here, or
        /// that close themselves without what the stand-in's data doesn't give the user: the reason.
        /// </summary>
        public static readonly Dictionary<Enum, string> NotOpened = new Dictionary<Enum, string>
        {
            { FormType.FlagsTournamentForm, "no code opens it" },
            { FormType.RankPermissionsForm, "no code opens it" },
            { PopupType.BattlegroundResultPopup, "only the Nords battle scene opens it" },
            { PopupType.ErrorIntroPopup, "no opener" },
            { PopupType.IncorrectUsageGiftCodePopup, "no opener (its TryOpen is never called)" },
            { PopupType.ReplacementAlertPopup, "no opener" },
            { PopupType.WizardPopup2, "opened by the Nords wizard's scene-set steps only" },
            { PopupType.DiscardSkillPointsPopup, "opened by the Nords skills tab only" },
            { PopupType.WisdomPopup, "its opener, the masteries' list (UserWisdomContext), is held by no form" },
            { PopupType.ViberInvitationAlertPopup, "its opener, the Viber friends list, is opened by nothing" },
            { PopupType.BluelightChestRewardPopup, "tooltip: opened by a description binding set in a prefab only" },
            { PopupType.ChestRewardPopup, "tooltip: opened by a description binding set in a prefab only" },
            { PopupType.FlagItemsPopup, "tooltip: opened by a description binding set in a prefab only" },
            { PopupType.GiftRewardToolTipPopup, "tooltip: opened by a description binding set in a prefab only" },
            { PopupType.ItemDescriptionPopup, "tooltip: opened by a description binding set in a prefab only" },
            { FormType.AggressivePacksForm, "closes itself without an opened first-deposit pack" },
            { FormType.AggressivePackItemsForm, "closes itself without an opened first-deposit pack (ShopTests gives one)" },
            { PopupType.ConstructionAvailabilityPopup, "closes itself at the next normalized tick when nothing is in progress (CityTests opens it for a busy worker)" },
            { PopupType.ConstructionWorkerPopup, "closes itself without an opened first-deposit pack" },
            { FormType.TreasureBoxForm, "closes itself without a treasure event (ShopTests gives one)" },
            { FormType.PromotionPackForm, "its state is a promotion the user doesn't have (ShopTests gives one)" },
            { PopupType.OfferPopup, "closes itself without a trigger promotion; the triggers are off in the data" },
            { PopupType.CooloffAlertPopup, "needs a flags tournament with a rival city in cooloff, not in the data" },
            { PopupType.PurchaseAllianceCashPopup, "closes itself when the city's cash covers its next level, as it does" },
            { PopupType.ResourceSpecifiedPurchaseConfirmationPopup, "needs a drawing resource, which the static data has none of" },
        };

        [Fact]
        public void EachScreenOpensAfterTheLogin() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // Only concrete classes are created, so each needs a parameterless constructor.
            // ToDictionary throws if two areas list the same screen. The key, e.g.
            // "PopupType.ChangeNamePopup", keeps a FormType and a PopupType member of the same
            // name apart.
            var openings = typeof(ScreensTests).Assembly.GetTypes()
                .Where(t => typeof(IScreenStates).IsAssignableFrom(t) && !t.IsInterface)
                .SelectMany(t => ((IScreenStates)Activator.CreateInstance(t)).Openings)
                .ToDictionary(o => o.Screen.GetType().Name + "." + o.Screen);
            // When SCREEN is unset, only stays null and every view runs; when it is set, views are
            // filtered by path and errors keep their stack traces and full text.
            var only = Environment.GetEnvironmentVariable("SCREEN");
            var failed = new List<string>();
            // Ordering by path keeps the run order and the failure list the same from run to run.
            foreach (var pair in Program.Views.Value.Where(p => (only == null || p.Key.Contains(only))).OrderBy(p => p.Key))
            {
                // Clearing before each screen ties the errors logged while it opens and closes to
                // that screen alone.
                session.Errors.Clear();
                // For "Prefabs/Forms/SettingsForm", the search for '/' starts at index 8 and finds
                // the slash after "Forms", giving "SettingsForm"; "Prefabs/Popups/Shop/OfferPopup"
                // gives "Shop_OfferPopup". A name that is no enum member makes Enum.Parse throw
                // outside the try, which stops the whole test.
                var name = pair.Key.Substring(pair.Key.IndexOf('/', "Prefabs/".Length) + 1).Replace("/", "_");
                var isForm = pair.Key.StartsWith("Prefabs/Forms/");
                // Any path not under Prefabs/Forms/ is parsed as a PopupType.
                Enum screen = isForm ? (Enum)Enum.Parse(typeof(FormType), name) : (PopupType)Enum.Parse(typeof(PopupType), name);
                if (NotOpened.ContainsKey(screen))
                    continue;
                ScreenOpening opening;
                // A screen with no opening leaves opening null, so it gets no state and its popup
                // goes to AppViewModel.Popups.
                openings.TryGetValue(screen.GetType().Name + "." + screen, out opening);
                try
                {
                    // The state is made here, after the login and inside the try, so a failing
                    // state factory is recorded against this screen.
                    var state = opening?.State?.Invoke();
                    if (isForm)
                        session.OpenForm<object>((FormType)screen, state);
                    else
                        session.OpenPopup<object>((PopupType)screen, state, opening?.Manager?.Invoke() ?? AppViewModel.Popups);
                    // Closing after each screen stops its leftovers from being open when the next
                    // screen opens.
                    CloseAll(session);
                }
                catch (Exception e)
                {
                    // The exception joins the logged errors, so both are reported the same way.
                    session.Errors.Add(e.GetType().Name + ": " + e.Message + (only != null ? e.StackTrace : ""));
                }
                // Without SCREEN, each entry drops its first line and keeps the next three, joined
                // by spaces: "m\na\nb\nc\nd" becomes "a b c".
                if (session.Errors.Count > 0)
                    failed.Add(pair.Key + " (" + pair.Value.Name + "): " + string.Join(" | ", session.Errors.Select(l => only != null ? l : string.Join(" ", l.Split('\n').Skip(1).Take(3)))));
            }
            // A single assertion after all screens lets one run list every failing screen.
            Assert.True(failed.Count == 0, string.Join(Environment.NewLine, failed));
        }));

        /// <summary>
        /// With form animation on, closing the chain keeps the form alive while its close
        /// animation runs, and the animation's end closes it and gives the clicks back.
        /// </summary>
        [Fact]
        public void ClosingTheChain_LeavesTheFormToItsCloseAnimation() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // The controller is placed under the forms layer root before the form opens.
            FormsController.EnableFormAnimation = true;
            var holder = new GameObject("FormAnimation");
            holder.transform.SetParent(AppViewModel.Layers.GetLayerRoot(LayerId.Forms).transform);
            var animations = holder.AddComponent<HeldAnimations>();
            session.OpenForm<object>(FormType.SettingsForm);
            // Finish runs the held open callback, so the form is fully opened before the close
            // starts.
            animations.Finish();
            var form = LoggedIn.Opened<IFormState>(f => f.Type == FormType.SettingsForm && f.IsOpened);
            // Errors from the opening are dropped, so the final check covers only the close.
            session.Errors.Clear();

            AppViewModel.Forms.CloseSync();
            session.Frames(1);
            // The close callback is still held, so the form must survive the frame; the
            // MonoBehaviour cast uses Unity's bool conversion, which is false for a destroyed
            // object.
            Assert.True((MonoBehaviour)form, "destroyed while its close animation runs");

            // This runs the held onClosed callback, which finishes the close.
            animations.Finish();
            Assert.False(form.IsOpened);
            Assert.True(animations.ClickActive);
            Assert.Empty(session.Errors);
        }));

        /// <summary>
        /// A detach from the popups' layer while no popup is on it leaves the next popup's layer
        /// camera on.
        /// </summary>
        [Fact]
        public void DetachFromAnEmptyLayer_LeavesTheNextPopupShown() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // The detach happens while nothing is attached to the popups' layer and before any
            // popup opens.
            AppViewModel.Layers.DetachElementFromLayer(LayerId.Popups);

            session.OpenPopup<object>(PopupType.ChangeNamePopup);

            Assert.True(AppViewModel.Layers.GetLayerCamera(LayerId.Popups).enabled);
        }));

        /// <summary>
        /// A form animation controller whose animations run until Finish ends them.
        /// </summary>
        private sealed class HeldAnimations : MonoBehaviour, IAnimationFormController
        {
            /// <summary>
            /// Callbacks are kept in the order the animations started.
            /// </summary>
            private readonly List<Action> _running = new List<Action>();

            public bool ClickActive = true;

            public void AnimateOpenForm(IAnimatedForm form, FormOpenMethod method, Action onOpened)
            {
                // The callback is only stored, so the form waits mid-transition until Finish runs
                // it.
                _running.Add(onOpened);
            }

            public void AnimateCloseForm(IAnimatedForm form, FormOpenMethod method, Action onClosed)
            {
                _running.Add(onClosed);
            }

            public void SetClickActive(bool active)
            {
                ClickActive = active;
            }

            public void Finish()
            {
                // Copying and clearing before invoking means a callback that starts another
                // animation adds to the fresh list and waits for the next Finish instead of
                // changing the list being iterated.
                var running = _running.ToList();
                _running.Clear();
                running.ForEach(a => a());
            }
        }

        /// <summary>
        /// Closes what the screen opened, the popups it opened in turn too, as the user would.
        /// </summary>
        private static void CloseAll(LoggedIn session)
        {
            // At most ten rounds, each closing one popup or the current form, so a screen that
            // keeps reopening something cannot loop forever; whatever remains after ten rounds
            // stays open.
            for (var i = 0; i < 10; i++)
            {
                // Popups are closed before forms, taking the first manager in PopupManagers order
                // that has one open.
                var open = AppViewModel.PopupManagers.FirstOrDefault(m => m.OpenedPopupType != null);
                if (open == null && AppViewModel.Forms.CurrentForm == null)
                    return;
                if (open != null)
                    open.CloseSync(open.OpenedPopupType.Value);
                else
                    AppViewModel.Forms.CloseSync();
                // A frame between closes lets the close and any popup it opens in turn take effect
                // before the next check.
                session.Frames(1);
            }
        }
    }
}
