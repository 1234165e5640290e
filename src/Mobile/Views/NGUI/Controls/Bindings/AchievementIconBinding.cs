namespace Assets.Mobile.Views.NGUI.Controls.Bindings
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    using Assets.Core.ViewModel.Common.Contextes.Core;
    using Assets.Core.Views.Base.Common.Bindings.Core;

    /// <summary>
    /// Shows the icon of the achievement id at Path on the UISprite on this object; id 42 gives
    /// "q_42" unless a subclass maps it to one of the shared SpriteNames.
    /// </summary>
    public class AchievementIconBinding : Binding
    {
        /// <summary>
        /// Indexes into SpriteNames.
        /// </summary>
        public enum AchievementIcons
        {
            GoldLocation,
            RaidAttack,
            AllResources
        }

        public List<string> SpriteNames = new List<string>();

        private UISprite _spriteReceiver;
        private Property<int> _id;

        protected override void OnAwake()
        {
            _spriteReceiver = GetComponent<UISprite>();
            if (_spriteReceiver == null)
            {
                throw new NullReferenceException("SpriteReceiver == null");
            }
        }

        protected override void Bind()
        {
            _id = FindProperty<int>(Path);
            Subscribe(_id);
        }

        protected override void Unbind()
        {
            Unsubscribe(ref _id);
        }

        protected override void OnChange()
        {
            if (_id == null)
            {
                return;
            }

            _spriteReceiver.spriteName = GetSpriteName(_id.Value);
            base.OnChange();
        }

        protected virtual string GetSpriteName(int id)
        {
            return string.Format("q_{0}", id.ToString(CultureInfo.InvariantCulture));
        }
    }
}
