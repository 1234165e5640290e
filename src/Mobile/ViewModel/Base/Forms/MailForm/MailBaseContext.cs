/*
 * Abstract base for the tabbed mail form. The constructor builds one tab per Tab value through
 * CreateTab, whose factory methods subclasses supply, and it hooks tab changes so the chosen tab
 * is written back into the form state. Refresh republishes the unread counts per category and
 * selects the tab stored in State, so the state and the tab index stay in step. Edit mode is a
 * static flag toggled by SetInEditState, which also asks each tab implementing IMailTabItem to
 * update its own edit mode, while ReadAllState forwards only to the current tab.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Messages;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;

namespace Assets.Mobile.ViewModel.Base.Forms.MailForm
{
	public abstract class MailBaseContext : FormContext<MailBaseContext.State>
	{
		public class State
		{
			/// <summary>
			/// Its enum value doubles as the tab index, because tabs are created in enum order.
			/// </summary>
			public Tab TabToOpen;

			public State() : this(Tab.Mail) { }

			public State(Tab tabToOpen)
			{
				TabToOpen = tabToOpen;
			}
		}

		public enum Tab
		{
			Mail,
			MilitaryReports,
			SocialReports,
			ScientificReports,
			News
		}

		public readonly TabsContext Tabs;

		/// <summary>
		/// Static, so every mail form instance shares it; Initialize resets it to false each time a
		/// form starts.
		/// </summary>
		public static bool MessagesEditModeEnabled { get; private set; }

		protected MailBaseContext()
		{
			// Enum values come back in ascending order, Mail 0 through News 4, so tabs[i] lines up
			// with (int)Tab for the casts in Refresh and OnTabIndexChange.
			var values = (Tab[])Tab.GetValues(typeof(Tab));
			var tabs = new TabItem[values.Length];
			for (int i = 0; i < values.Length; i++)
			{
				var value = values[i];
				tabs[i] = CreateTab(value);
			}

			Tabs = new TabsContext(tabs);

			Tabs.OnTabIndexChange += OnTabIndexChange;
		}

		protected abstract TabItem GetMailTab();

		protected abstract TabItem GetMilitaryReportsTab();

		protected abstract TabItem GetSocialReportsTab();

		protected abstract TabItem GetScientificReportsTab();

		public readonly BoolProperty HasReports = new BoolProperty();

		public readonly IntProperty UnreadDialogsCount = new IntProperty();
		public readonly IntProperty UnreadMilitaryReportsCount = new IntProperty();
		public readonly IntProperty UnreadSocialReportsCount = new IntProperty();
		public readonly IntProperty UnreadScientificReportsCount = new IntProperty();

		protected override void Initialize(UserReadGuard user)
		{
			MessagesEditModeEnabled = false;
			TitleText.SetLocalizedValue("forms-MailClient-mailDefaultTitle");
			CheckEmptyState();
		}

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(user.Messages.OnMessagesChanged);
		}

		protected override void Refresh(UserReadGuard user)
		{
			UnreadDialogsCount.Set(user.Messages.Repository.GetUnreadDialogsCount());
			UnreadMilitaryReportsCount.Set(user.Messages.Repository.GetUnreadReportsCount(AdviserTypeId.Military));
			// The social count covers both diplomatic and trade advisers.
			UnreadSocialReportsCount.Set(user.Messages.Repository.GetUnreadReportsCount(AdviserTypeId.Diplomatic, AdviserTypeId.Trade));
			UnreadScientificReportsCount.Set(user.Messages.Repository.GetUnreadReportsCount(AdviserTypeId.Scientific));

			Tabs.Index = (int)CurrentState.TabToOpen;
		}

		public TabItem CreateTab(Tab tab)
		{
			switch (tab)
			{
				case Tab.Mail:
					return GetMailTab();
				case Tab.MilitaryReports:
					return GetMilitaryReportsTab();
				case Tab.SocialReports:
					return GetSocialReportsTab();
				case Tab.ScientificReports:
					return GetScientificReportsTab();
				case Tab.News:
					return GetNewsTab();
			}

			// Reached only for a value outside the enum; GetNewsTab also returns null by default,
			// so entries in Tabs may be null.
			return null;
		}

		protected virtual TabItem GetNewsTab()
		{
			return null;
		}

		private IMailTabItem GetMailTabItem(int tabIndex)
		{
			return Tabs[tabIndex] as IMailTabItem;
		}

		private void OnTabIndexChange()
		{
			if (CurrentState != null)
			{
				CurrentState.TabToOpen = (Tab)Tabs.Index;
			}
			// Index 0 is the Mail tab, so every report tab sets HasReports.
			HasReports.Set(Tabs.Index != 0);
		}

		public void SetInEditState()
		{
			MessagesEditModeEnabled = !MessagesEditModeEnabled;

			for (int i = 0; i < Tabs.Count; i++)
			{
				var tab = GetMailTabItem(i);

				if(tab != null)
					tab.UpdateEditMode();
			}
		}

		public void ReadAllState()
		{
			var tab = GetMailTabItem(Tabs.Index);
			if (tab != null)
			{
				tab.ReadAll();
			}
		}
	}
}
