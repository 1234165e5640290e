/*
 * Shows the dragon ability tree as a grid of rows, each holding three cells. Initialize builds the
 * grid once from the static tree data, placing each tree element by its 1-based X column and Y
 * row. Refresh runs whenever the dragon changes: it updates the points counter, refreshes the
 * cells, and sets whether the dragon owns any ability from the second tree.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Dragon.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.Dragon
{
    public class DragonAbilitiesTreeContext : RefreshableContext
    {
        public readonly IntProperty DragonPoints = new IntProperty();
        public readonly Collection<TreeRowContext<DragonAbilitiesTreeItemContext>> AbilitiesTreeRows = new Collection<TreeRowContext<DragonAbilitiesTreeItemContext>>();
        public readonly IntProperty ScrollIndex = new IntProperty();
        public readonly BoolProperty IsSecondTreeResearched = new BoolProperty();

        protected override void Initialize(UserReadGuard user)
        {
            InitializeTree();
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Dragon.OnChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            DragonPoints.Set((int) user.Dragon.Points);
            RefreshAllTechnologies(user);
            IsSecondTreeResearched.Set(user.Dragon.Abilities != null && user.Dragon.Abilities.Any(ability => ability.AbilityType.TreeId == AbilityTreeId.Tree2));
        }

        protected void InitializeTree()
        {
            var matrix = new List<TreeRowContext<DragonAbilitiesTreeItemContext>>();

            foreach (var treeElement in StaticData.Current.DragonAbilitiesData.TreeData)
            {
                InitTreeItem(treeElement, matrix);
            }

            AbilitiesTreeRows.Set(matrix);
        }

        /// <summary>
        /// X and Y are 1-based. An element at X=2, Y=4 gives i=1, j=3: rows are appended until
        /// index 3 exists, each starting with three empty cells, and the element fills the middle
        /// cell of the fourth row. Cells that no element names stay empty.
        /// </summary>
        protected void InitTreeItem(TreeElement treeElement, List<TreeRowContext<DragonAbilitiesTreeItemContext>> rows)
        {
            var i = treeElement.X - 1;
            var j = treeElement.Y - 1;
            while (rows.Count <= j)
            {
                var context = new TreeRowContext<DragonAbilitiesTreeItemContext>(new[]
                {
                    new DragonAbilitiesTreeItemContext(), 
                    new DragonAbilitiesTreeItemContext(), 
                    new DragonAbilitiesTreeItemContext(), 
                });
                rows.Add(context);
            }
            
            var item = rows[j].Elements[i];
            item?.Set(treeElement);
        }

        private void RefreshAllTechnologies(UserReadGuard user)
        {
            foreach (var row in AbilitiesTreeRows)
            {
                foreach (var context in row)
                {
                    RefreshTechnology(user, context);
                }
            }
        }

        /// <summary>
        /// Empty cells are skipped. A cell is updated only when the user's Technologies has an
        /// entry for the cell's type id. The cell updated is then the first one in the grid whose
        /// type id equals that entry's TypeId.
        /// </summary>
        private void RefreshTechnology(UserReadGuard user, DragonAbilitiesTreeItemContext context)
        {
            if (context.Type == null)
                return;

            var technology = user.Technologies[context.Type.Id];
            if (technology == null)
                return;

            var cntx = FindTechTreeElementContext(technology.TypeId);
            cntx?.SetValues(user);
        }

        /// <summary>
        /// Linear scan in row order that returns the first cell with a matching type id, or null.
        /// </summary>
        private DragonAbilitiesTreeItemContext FindTechTreeElementContext(int typeId)
        {
            foreach (var row in AbilitiesTreeRows)
            {
                foreach (var context in row)
                {
                    if (context.Type == null || context.Type.Id != typeId)
                        continue;

                    return context;
                }
            }

            return null;
        }
    }
}
