/*
 * Binds one selectable character entry in a hero-choice list: Set copies the character's id,
 * gender and a race title into bindable properties and remembers a callback, and OnSelect later
 * marks the entry selected and reports its id through that callback.
 */
using System;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Common.Localization;
using Assets.Core.ViewModel.Common.Contextes;
using  Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.ChooseHeroForm
{
    public class SelectCharacterItemContext: SimpleContext, ISettableContext<SelectCharacterItemContext.Params>
    {
        public class Params
        {
            public CharacterInfo Info;
            public Action<int> Callback;
            public int CurrentIndex;
        }

        public readonly IntProperty Avatar = new IntProperty();
        public readonly StringProperty RaceTitle = new StringProperty();
        public readonly BoolProperty IsMale = new BoolProperty();

        public readonly BoolProperty Selected = new BoolProperty();
        public int Id { get; private set; }
        protected Action<int> OnClick;

        public void  	Set(Params data)
        {
            OnClick = data.Callback;
            Id = data.Info.Id;
            // The check compares CurrentIndex with the character's Id, not with its list position;
            // for example, CurrentIndex 3 selects the entry whose Id is 3.
            Selected.Set(data.CurrentIndex == data.Info.Id);
            // The avatar index is the character id itself.
            Avatar.Set(data.Info.Id);
            IsMale.Set(data.Info.CharacterGender == Gender.Male);
            // A race with no case here leaves RaceTitle at whatever value it held before.
            switch (data.Info.CharacterRace)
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
        }


        /// <summary>
        /// Only this entry's flag is set here. If Set has not run yet, OnClick is null and only the
        /// flag changes.
        /// </summary>
        public void OnSelect()
        {
            Selected.Set(true);
            if (OnClick != null)
                OnClick(Id);
        }

    }
}
