/*
 * One selectable option for a favorite-user type, showing a localized title, an icon type id and
 * an active flag. Clicking it reports its type through a callback and marks it active. It does not
 * deactivate other options.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.CommandCenter.Contacts
{
    using System;
    using Core.Model.Common.Localization;
    using Core.Model.Gameplay.Misc;
    using Core.ViewModel.Common.Contextes;
    using Core.ViewModel.Common.Contextes.Core;
    using Mobile.ViewModel.Base.Helpers;

    public class FavoriteUserTypeItemContext : SimpleContext, ISettableContext<FavoriteUserTypeItemContext.Params>
    {
        public readonly BoolProperty IsActive = new BoolProperty();
        public readonly StringProperty Title = new StringProperty();
        public readonly IntProperty TypeId = new IntProperty();

        public FavoriteUserTypeId FavoriteTypeId { get; private set; }

        private Action<FavoriteUserTypeId> _onSelect;

        /// <summary>
        /// Assigning `value.Callback` replaces the delegate outright, which drops any handler added
        /// earlier through OnSelect.
        /// </summary>
        public void Set(Params value)
        {
            Set(value.UserTypeId, value.Title);
            _onSelect = value.Callback;
            IsActive.Set(value.IsActive);
        }

        /// <summary>
        /// For a type without an icon (-1) it returns early, leaving FavoriteTypeId, TypeId and
        /// Title unchanged; `title` is a localization key.
        /// </summary>
        public void Set(FavoriteUserTypeId typeId, string title)
        {
            var iconTypeId = AvatarHelper.GetFavoriteUserIconTypeId(typeId);
            if (iconTypeId == -1)
                return;

            FavoriteTypeId = typeId;
            TypeId.Set(iconTypeId);
            Title.Set(Localizer.Instance.Localize(title));
        }

        public void Activate()
        {
            IsActive.Set(true);
        }

        public void Deactivate()
        {
            IsActive.Set(false);
        }

        /// <summary>
        /// The event wraps the same `_onSelect` field that Set(Params) overwrites.
        /// </summary>
        public event Action<FavoriteUserTypeId> OnSelect
        {
            add { _onSelect += value; }
            remove { _onSelect -= value; }
        }

        public void OnClick()
        {
            // The callback runs before this item becomes active, and without a callback the item
            // still activates.
            if (_onSelect != null)
                _onSelect(FavoriteTypeId);
            Activate();
        }

        public class Params
        {
            public FavoriteUserTypeId UserTypeId;
            public string Title;
            public Action<FavoriteUserTypeId> Callback;
            public bool IsActive;
        }
    }
}
