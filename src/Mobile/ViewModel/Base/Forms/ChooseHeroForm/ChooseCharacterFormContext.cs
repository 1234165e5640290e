/*
 * Drives the hero-selection form, where the user picks a character from static data and spends a
 * black-market item to switch to it. Refresh reads the item's price and owned quantity, plus the
 * current character and avatar index. It then rebuilds the character list and shows the current
 * character's details. Each list item calls back into SetCharacterInfo, which records the pick and
 * updates the name, race, description and character preview. OnUseItem checks the pick against the
 * current character, an active quest and the avatar before executing the change command.
 */
using System.Collections.Generic;
using System.Linq;

using Assets.Core.Model;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.AbTests;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Character.Commands;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.UserInfo;

namespace Assets.Mobile.ViewModel.Base.Forms.ChooseHeroForm
{
    public class ChooseCharacterFormContext : FormContext
    {
        public readonly ContextList<SelectCharacterItemContext> Characters = new ContextList<SelectCharacterItemContext>();

        public readonly CharacterContext Character = new CharacterContext();

        public readonly BoolProperty ShowInfo = new BoolProperty();
        public readonly BoolProperty ShowUseButton = new BoolProperty();

        public readonly IntProperty RaceIndex = new IntProperty();
        public readonly IntProperty HeroIndex = new IntProperty();

        public readonly IntProperty Quantity = new IntProperty();
        public readonly StringProperty RaceTitle = new StringProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty Description = new StringProperty();

        public readonly StringProperty ItemTitle = new StringProperty();
        public readonly StringProperty Price = new StringProperty();

        /// <summary>
        /// _currentCharacter and _currentAvatarIndex are snapshots from the last Refresh.
        /// _selectedCharacter follows the user's pick and is protected so subclasses can read it.
        /// </summary>
        private Resources _price;
        private int _currentCharacter;
        private int _currentAvatarIndex;
        protected int _selectedCharacter;

        protected override void Initialize(UserReadGuard user)
        {
            TitleText.Set(Localizer.Instance.Localize("forms-chooseHero-chooseYourHeroTitle"));
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Character.OnCharacterChanged);
        }
        
        protected override void Refresh(UserReadGuard user)
        {
            var item = StaticData.Current.BlackMarketData.GetType(902);
            // If the item is missing from static data, the form is left as it was.
            if (item == null)
                return;

            _price = user.Shop.GetBlackMarketItemPrice(item);

            _currentCharacter = user.Character.CharacterTypeId;
            int avatarIndex;
            // An avatar value that is not a number becomes -1. OnUseItem then treats it like a
            // removed avatar unless static data lists index -1.
            if (!int.TryParse(user.Sector.Avatar, out avatarIndex))
                avatarIndex = -1;
            _currentAvatarIndex = avatarIndex;

            ItemTitle.Set(item.Name);
            Price.Set(_price.GoldMoney);

            var quantity = user.BlackMarket.GetItemsCount(902);

            // The use button appears only when at least one such item is owned; the quantity is
            // shown regardless.
            ShowUseButton.Set(quantity > 0);
            Quantity.Set(quantity);

            Characters.Set(GetCharacters(user));

            // Shows the details of the character the user has now, replacing any earlier pick made
            // in the form.
            SetCharacterInfo(_currentCharacter);

            ShowInfo.Set(false);
        }

		/// <summary>
		/// Builds one item per static character. Each carries SetCharacterInfo as its callback and
		/// the id of the character the user has now.
		/// </summary>
		private IEnumerable<SelectCharacterItemContext.Params> GetCharacters(UserReadGuard user)
		{
		    return
		        from staticItem in StaticData.Current.CharacterData.Characters
		        select new SelectCharacterItemContext.Params
		               {
		                   Info = staticItem,
		                   Callback = SetCharacterInfo,
		                   CurrentIndex = user.Character.CharacterTypeId
		               };
		}

	    private void SetCharacterInfo(int id)
        {
            // Clears the selection on every other item; the chosen item's own flag is not touched
            // here.
            foreach (var ch in Characters.List.Where(x => x.Id != id))
            {
                ch.Selected.Set(false);
            }

            // Recorded before the lookup, so an unknown id still becomes the pick while the
            // displayed details stay unchanged.
            _selectedCharacter = id;
            var currentInfo = StaticData.Current.CharacterData.Characters.FirstOrDefault(c => c.Id == id);
            if (currentInfo == null)
                return;

            Name.Set(currentInfo.Name);
            RaceIndex.Set((int) currentInfo.CharacterRace);
            HeroIndex.Set(id);

            Character.Set(id, false);
            Character.ResetCameraTrigger.Set();

            // Races not listed here keep the previous race title.
            switch (currentInfo.CharacterRace)
            {
                case Race.Human:
                    RaceTitle.Set(Localizer.Instance.Localize("forms-common-troopsGroupIdInfantry"));
                    break;
                case Race.Orc:
                    RaceTitle.Set(Localizer.Instance.Localize("forms-common-troopsOrderIdArmoured"));
                    break;
                case Race.Elf:
                    RaceTitle.Set(Localizer.Instance.Localize("forms-common-troopsOrderIdArtillery"));
                    break;
            }

            Description.Set(currentInfo.Description);
        }

		public void OnShowInfo()
		{
			ShowInfo.Set(true);
        }

        public void OnCloseInfo()
        {
			ShowInfo.Set(false);
        }
        
        public void OnUseItem()
        {
            var isBlackSquireQuestActive = false;
            using (var user = AppModel.ReadUser())
            {
                // The quest prototype id depends on the user's A/B test group. The quest counts as
                // active when its state exists and is not Completed.
                var blackSquireQuest = user.Quests.GetStateByPrototype(
                    AppModel.AbTest.IsUserInGroup(AbTestGroupId.ElvesUnityWizard)
                        ? 200112
                        : 200105);
                isBlackSquireQuestActive = blackSquireQuest != null && blackSquireQuest.StateId != QuestStateId.Completed;
            }

            // Re-picking the current character is refused with an alert unless that quest is
            // active. The form is then marked dirty so it gets refreshed.
            if (_selectedCharacter == _currentCharacter && !isBlackSquireQuestActive)
            {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("forms-chooseHero-sameCharacterSelectedAlert"),
                    DialogResult.Ok,
                    buttonColor: ButtonColor.Red);
                MarkAsDirty();
                return;
            }

            // If the current avatar index is absent from static avatar data, the subclass hook
            // runs instead and no command is sent.
            if (StaticData.Current.AvatarInfosData.All(avatar => avatar.Index != _currentAvatarIndex))
            {
                SetIfAvatarDeleted();
                return;
            }

            new SetRaceAndGenderCmd(_selectedCharacter).Execute();
        }

        /// <summary>
        /// Does nothing here; subclasses may override it to handle a removed avatar.
        /// </summary>
        protected virtual void SetIfAvatarDeleted()
        {
        }

        public void GoToCharacterInventory()
		{
			// Opens the current user's info form on its inventory tab.
			AppViewModel.Forms.Open(FormType.CurrentUserInfoForm,
				new UserInfoBaseContext.State(UserInfoBaseContext.Tab.Inventory));
		}
    }
}
