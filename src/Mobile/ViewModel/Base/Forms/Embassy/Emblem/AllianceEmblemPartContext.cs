/*
 * Represents one selectable emblem part or colour swatch. Set loads its id, colour and flag state
 * and installs a single Selected callback. A click reports back either the part id or, when no
 * part id is set, the colour index.
 */
using System;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy.Emblem
{
    public class AllianceEmblemPartContext : SimpleContext, ISettableContext<AllianceEmblemPartContext.Params>
    {
        public readonly IntProperty PartId = new IntProperty(-1);
        public readonly IntProperty ColorIndex = new IntProperty();
        public readonly BoolProperty IsFlag = new BoolProperty();
        public readonly BoolProperty IsSelected = new BoolProperty();
        public readonly BoolProperty IsDisabled = new BoolProperty();

        public event Action<int> Selected;

        public void Set(Params data)
        {
            PartId.Set(data.PartId);
            IsFlag.Set(data.IsFlag);
            ColorIndex.Set(data.ColorIndex);
            // Assignment replaces any earlier handler instead of adding to it, and Set leaves
            // IsSelected and IsDisabled untouched.
            Selected = data.Callback;
        }

        public void OnClickSelect()
        {
            if (Selected != null)
            {
                // PartId starts at -1, so items given no part id report their colour instead.
                if (PartId.Value > -1)
                    Selected(PartId.Value);
                else
                    Selected(ColorIndex.Value);
            }
        }

        public class Params
        {
            public int PartId;
            public int ColorIndex;
            public bool IsFlag;
            public Action<int> Callback;
        }
    }
}
