/*
 * Wires up tab buttons at startup. Each non-null button gets a click behaviour that selects its
 * own index, and all non-null tabs are hidden. Then StartIndex is selected and the manager is
 * marked as inited.
 */
using System.Linq;
using UnityEngine;
using Assets.Core.Views.Base.Common.Buttons;

namespace Assets.Core.Views.UnityUI.Common.Buttons
{
    public class UUITabManager: TabManager
    {
        protected override void OnAwake()
        {
            for (var index = 0; index < Buttons.Count; index++)
            {
                var button = Buttons[index];
                if (button == null)
                {
                    continue;
                }

                var behaviour = button.AddComponent<UUITabButtonBehavior>();
                // Takes a fresh copy on each pass. Capturing index itself would make every
                // callback see Buttons.Count.
                var indexClosure = index;
                behaviour.SetClickCallback(() => SelectTabWithIndex(indexClosure));
            }

            foreach (var tab in Tabs.Where(o => o != null))
            {
                tab.SetActive(false);
            }

            SelectTabWithIndex(StartIndex);
            _isInited = true;
        }
    }
}
