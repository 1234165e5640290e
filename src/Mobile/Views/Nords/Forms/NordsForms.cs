/*
 * Groups small form views, each pairing a context type with the FormType its Type property
 * reports. The quest info form instead takes all its behaviour from QuestInfoFormBase and adds
 * nothing.
 */
using System;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.MyItems;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using Assets.Mobile.ViewModel.Nords.Forms;
using Assets.Mobile.ViewModel.Nords.Forms.AllianceBroadcastMessage;
using Assets.Mobile.ViewModel.Nords.Forms.CommandCenter;
using Assets.Mobile.ViewModel.Nords.Forms.Embassy;
using Assets.Mobile.Views.Base.Forms;
using UnityEngine;
using JetBrains.Annotations;

namespace Assets.Mobile.Views.Nords.Forms
{
	/// <summary>
	/// Internal, like NordsMyItemsForm, so it can be referenced only from inside this assembly.
	/// </summary>
	internal class NordsAllianceBroadcastMessageForm : Form<NordsAllianceBroadcastMessageContext>
	{
		public override FormType Type{ get { return FormType.AllianceBroadcastMessageForm; } }
	}

    public class NordsAllianceEmittersForm : Form<NordsAllianceEmittersContext>
    {
        public override FormType Type{ get { return FormType.AllianceEmittersForm; } }
    }

    public class NordsCommandCenterForm : Form<NordsCommandCenterContext>
    {
        public override FormType Type { get { return FormType.CommandCenter; } }
    }

	/// <summary>
	/// Bound to the shared MyItemsExtendedContext instead of a context type of its own.
	/// </summary>
	internal class NordsMyItemsForm : Form<MyItemsExtendedContext>
	{
		public override FormType Type { get { return FormType.MyItemsForm; } }
	}

    /// <summary>
    /// Declares no Type override; whatever QuestInfoFormBase provides is used unchanged.
    /// </summary>
    public class NordsQuestInfoForm : QuestInfoFormBase<NordsQuestInfoContext>
    {
    }

	public class NordsRanksPermissionsForm : Form<NordsRanksPermissionsContext>
	{
		public override FormType Type
		{
			get { return FormType.RankPermissionsForm; }
		}
	}
}
