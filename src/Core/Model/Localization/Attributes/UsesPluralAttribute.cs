using System;

namespace Assets.Core.Model.Localization.Attributes
{
    /// <summary>
    /// A further localization key with plural forms that an enum member's text uses.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class UsesPluralAttribute : Attribute
    {
        public UsesPluralAttribute(string key, bool plural)
        {
            Key = key;
            Plural = plural;
        }

        public string Key { get; private set; }

        public bool Plural { get; private set; }
    }
}
