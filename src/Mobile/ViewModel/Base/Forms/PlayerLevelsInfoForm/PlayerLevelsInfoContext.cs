/*
 * Backs the player-levels info form. The title is localized once, and the form subscribes to level
 * changes so that it refreshes. Each refresh stores the user's current level and fills the list
 * with level unlocks marked for the profile, giving one list item per required user level.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.PlayerLevelsInfoForm
{
    public class PlayerLevelsInfoContext : FormContext
    {
        public readonly ContextList<PlayerLevelInfoItemContext> Items = new ContextList<PlayerLevelInfoItemContext>();
        public readonly IntProperty Level = new IntProperty();
        protected override void Initialize(UserReadGuard user)
        {
            TitleText.SetLocalizedValue("forms-playerLevelsinfo-title");
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Experience.OnLevelChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            Level.Set(user.Experience.Level);
            Items.Set(user, GetItems());
        }

        private static IEnumerable<List<OpenedFeature>> GetItems()
        {
            var types = StaticData.Current.OpeningByUserLevelTypes.Where(t => t.ShowInProfileInfo).ToList();

            var i = 0;

            while (i < types.Count)
            {
                if (types[i] == null)
                {
                    continue;
                }

                var closure = types[i];
                // Collects every shown entry that needs the same user level as types[i], then
                // moves i past that many entries; for levels 2, 2, 5 this yields a group of two,
                // then a group of one.
                var items = types.Where(t => t.ByUserLevel == closure.ByUserLevel).ToList();
                i += items.Count;

                yield return items;
            }
        }
    }
}
