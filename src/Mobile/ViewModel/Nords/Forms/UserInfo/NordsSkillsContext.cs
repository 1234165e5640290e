using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Skills.Commands;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.Obelisk;
using Assets.Mobile.ViewModel.Nords.Popups;

namespace Assets.Mobile.ViewModel.Nords.Forms.UserInfo
{
    /// <summary>
    /// Skill tree that marks which skills can be reached from the row below.
    /// </summary>
    public class NordsSkillsContext : ObeliskContext
    {
        protected override void Initialize(UserReadGuard user)
        {
            base.Initialize(user);

            SetActivity();
        }

        protected override void RefreshAllSkills(UserReadGuard user)
        {
            base.RefreshAllSkills(user);

            SetActivity();
        }

        /// <summary>
        /// Walks from the bottom row upward; each cell decides whether the cell directly above it
        /// in the same column is active. Row 0 is only ever a target, and every row must be at
        /// least as long as the row beneath it.
        /// </summary>
        protected void SetActivity()
        {
            for (var i = SkillTreeRows.Count - 1; i > 0; i--)
            {
                for (var j = 0; j < SkillTreeRows[i].Elements.Count; j++)
                {
                    var curr = (NordsSkillsItemContext)SkillTreeRows[i].Elements[j];
                    var next = (NordsSkillsItemContext)SkillTreeRows[i - 1].Elements[j];

                    SetActive(curr, next);
                }
            }
        }

        /// <summary>
        /// Empty cells pass through the activity they received, so a column stays active across
        /// gaps.
        /// </summary>
        private void SetActive(NordsSkillsItemContext curr, NordsSkillsItemContext next)
        {
            if (curr.IsDataExists)
                next.IsActive.Set(curr.IsDeveloped || curr.IsAvailable);
            else
                next.IsActive.Set(curr.IsActive);
        }

        protected override SkillsItemContext GetItemContext()
        {
            return new NordsSkillsItemContext();
        }

        /// <summary>
        /// The first discard (count zero) is free and needs only a yes/no confirmation; later ones
        /// open the paid popup.
        /// </summary>
        public override void OnApply()
        {
            bool isFreeDiscard;
            // The user is read in a short scope so the guard is released before dialogs open.
            using (var user = AppModel.ReadUser())
            {
                isFreeDiscard = user.Skills.PointDiscardsCount == 0;
            }
            if (isFreeDiscard)
            {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("forms-formSkillsTreeBase_first_time_free"),
                    DialogResult.Yes | DialogResult.No, callback:
                        (result) =>
                        {
                            if (result == DialogResult.Yes)
                            {
                                new DiscardPointsByItemCmd(PointsToDiscardList)
                                    .IfOk((cmd) =>
                                    {
                                        // After a successful discard, pending selections are
                                        // cleared and the form is redrawn.
                                        OnCancel();
                                        MarkAsDirty();
                                    })
                                    .Execute();
                            }
                        },
                    buttonColor: ButtonColor.Red);
            }
            else
            {
                AppViewModel.Popups.Open(PopupType.DiscardSkillPointsPopup,
                                         new DiscardSkillPointsPopupContext.State
                                             {
                                                 PointsToDiscard = PointsToDiscardList,
                                                 Callback = OnCancel
                                             });
            }
        }
    }
}
