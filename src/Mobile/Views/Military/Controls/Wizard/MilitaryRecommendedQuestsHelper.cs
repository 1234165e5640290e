/*
 * Lets a click on a quest entry start a configured wizard instead of running the normal click
 * command. The bound int property holds a quest prototype, and Items maps prototypes to wizard
 * ids. OnChange enables the sibling OnClickBinding only when no item for the current prototype
 * forbids transfer. Each click first tries to force the matching wizard; if it does not start, the
 * item is removed, the binding is re-evaluated and, when it had been disabled, its command is
 * invoked here.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Mobile.Views.Base.Controls.Wizard;
using static Assets.Mobile.Views.Base.Controls.Wizard.WizardEnumsHelpers;
using Assets.Core.Views.Base.Common.Bindings.Commands;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Core.Views.UnityUI.Common;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Mobile.Views.Military.Controls.Wizard
{
  [RequireComponent(typeof(UUICustomEventTrigger))]
  public class MilitaryRecommendedQuestsHelper : Assets.Core.Views.Base.Common.Bindings.Core.Binding
  {
    [System.Serializable]
    public class WizardQuestPair
    {
      [WizardIdAsInt] public int WizardId;
      public int QuestPrototype;
      public bool AllowTransfer;
    }

    public List<WizardQuestPair> Items;

    private UUICustomEventTrigger _eventTrigger;
    private OnClickBinding _clickBindingComponent;

    protected override void OnAwake()
    {
      base.OnAwake();
      _eventTrigger = GetComponent<UUICustomEventTrigger>();
      // OnClickBinding is used without null checks in OnChange and OnPointerClick, so it has to
      // sit on the same GameObject.
      _clickBindingComponent = GetComponent<OnClickBinding>();
      _eventTrigger.RegisterEventCallback(EventTriggerType.PointerClick,OnPointerClick);
    }

    private Core.ViewModel.Common.Contextes.Core.Property<int> _prototype;

    protected override void Bind()
    {
      _prototype = FindProperty<int>(Path);
      if(_prototype != null)
      {
        _prototype.OnChange += OnChange;
      }
    }

    protected override void Unbind()
    {
      if (_prototype != null)
      {
        _prototype.OnChange-= OnChange;
      }
    }

    protected override void OnChange()
    {
      if (_prototype == null) return;

      // For example, an item with prototype 5 and AllowTransfer false disables the binding while
      // the property is 5; for 7, with no such item, the binding is enabled.
      _clickBindingComponent.enabled = 
        Items.FirstOrDefault(i => i.QuestPrototype == _prototype && i.AllowTransfer == false) == null;
    }

    public void OnPointerClick()
    {
      if (_prototype == null || !enabled) return;
      var data = Items.FirstOrDefault(i => i.QuestPrototype == _prototype);
      if (data == null)
      {
        return;
      }
      // When the wizard starts, the item is kept, so the next click tries it again.
      if(SingletonBehavior<WizardManager>.Instance.TryForceWizardStart(data.WizardId, 0))
      {
        return;
      }
      // Read before OnChange, which may re-enable the binding once the item is gone.
      var wasEnabled = _clickBindingComponent.enabled;
      Items.Remove(data);
      OnChange();
      if (!wasEnabled)
      {
        _clickBindingComponent.InvokeCommand();
      }
    }
  }
}
