/*
 * WizardPopupManager whose only change is returning Prefabs/_Popups/ as PrefabPath, the folder
 * prefix for popup prefabs.
 */
using Assets.Mobile.Views.Base.Controls.Wizard;
using UnityEngine;
using Assets.Core.Views.Base.Common.Managing;
using Assets.Core.Views.Base.Common.Misc;
using JetBrains.Annotations;

// ReSharper disable CheckNamespace
namespace Assets.Mobile.Views.Nords.Controls.Wizard
{
	public class NordsWizardPopupManager : WizardPopupManager
	{
		protected override string PrefabPath
		{
			get { return "Prefabs/_Popups/"; }
		}

	}
}
