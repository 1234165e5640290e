/*
 * Decides whether a UI notification type may be shown while a given form is open. Serialized
 * groups map a name to notification ids, and each form rule lists group names. UpdateFormRules,
 * run from OnStarting, expands those names into AllowedNotificationsId, which
 * CheckIsNotificationAllowed then reads. Missing configuration, or a form with no rule, allows
 * everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Misc;

namespace Assets.Mobile.Views.Base.Controls.MainScene.Notifications
{
  public class UINotificationRules : SingletonBehavior<UINotificationRules>
  {
    [Serializable]
    public class UINotificationsGroup
    {
      public string Name;
      public List<int> List;
    }

    [Serializable]
    public class FormNotificationsRule
    {
      public int FormType;
      public List<string> AllowedNotificationGroups;

      /// <summary>
      /// Filled from AllowedNotificationGroups by UpdateFormRules rather than edited directly; this
      /// is the list the checks read.
      /// </summary>
      public List<int> AllowedNotificationsId;
    }

    [UnityEngine.SerializeField] protected UINotificationsGroup[] Groups;

    [UnityEngine.SerializeField] protected FormNotificationsRule[] FormRules;

    protected override void OnStarting()
    {
      this.UpdateFormRules();
    }

    protected override bool DestroyOnLoad
    {
      get { return false; }
    }

    /// <summary>
    /// With no current form every notification is allowed.
    /// </summary>
    public bool CheckIsNotificationAllowed(UiNotificationTypeId notificationType)
    {
      return AppViewModel.Forms.CurrentForm == null ||
             this.CheckIsNotificationAllowed(AppViewModel.Forms.CurrentForm.Type, notificationType);
    }

    public bool CheckIsNotificationAllowed(FormType formType, UiNotificationTypeId notificationType)
    {
      if (this.FormRules == null || this.FormRules.Length == 0 || this.Groups == null || this.Groups.Length == 0)
      {
        return true;
      }

      var notificationTypeId = (int) notificationType;
      // FormType is compared as an int; if several rules share a value, the first one wins.
      var formRule = this.FormRules.FirstOrDefault(r => r.FormType == (int) formType);
      if (formRule == null)
      {
        return true;
      }

      return formRule.AllowedNotificationsId.Contains(notificationTypeId);
    }

    private void UpdateFormRules()
    {
      if (this.FormRules == null || this.FormRules.Length == 0 || this.Groups == null || this.Groups.Length == 0)
      {
        return;
      }

      foreach (var r in this.FormRules)
      {
        r.AllowedNotificationsId = GetNotificationsId(r.AllowedNotificationGroups, this.Groups);
      }
    }

    /// <summary>
    /// Concatenates the id lists of the named groups in name order. For each name only the first
    /// group with that name counts, and unknown names add nothing. Example: groups A=[1,2] and
    /// B=[3] with names [B, A] give [3, 1, 2].
    /// </summary>
    private static List<int> GetNotificationsId(IEnumerable<string> groupsNames, UINotificationsGroup[] groupsArray)
    {
      if (groupsArray == null)
      {
        return null;
      }

      var result = new List<int>();
      foreach (var groupName in groupsNames)
      {
        foreach (var group in groupsArray)
        {
          if (group.Name == groupName)
          {
            result = result.Concat(group.List).ToList();
            break;
          }
        }
      }

      return result;
    }
  }
}
