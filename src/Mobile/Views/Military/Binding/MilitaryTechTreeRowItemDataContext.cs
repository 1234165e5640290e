/*
 * Passes each element of a tree-row context to the matching cell in a fixed list of
 * MilitaryTechTreeItemDataContext components, element i to cell i.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Views.Base.Common.Bindings.Collections;
using Assets.Mobile.ViewModel.Military.Forms.ScientificCenter;

namespace Assets.Mobile.Views.Military.Binding
{
  public class MilitaryTechTreeRowItemDataContext: ItemDataContext
  {
    public List<MilitaryTechTreeItemDataContext> Contexts;

    protected override void UpdateContext()
    {
      base.UpdateContext();

      if (Context == null || Contexts == null || Contexts.Count <= 0)
      {
        return;
      }

      var row = Context as TreeRowSettableContext<TreeElement, MilitaryTechTreeElementContext>;
      if (row == null)
      {
        return;
      }

      for (var i = 0; i < Contexts.Count; i++)
      {
        // Cells beyond the row's element count keep their previous context, and an element of
        // another type reaches SetContext as null.
        if (row.Elements.Count > i)
        {
          Contexts[i].SetContext(row.Elements[i] as MilitaryTechTreeElementContext);
        }
      }
    }
  }
}
