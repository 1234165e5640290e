using System;

namespace Assets.Core.Model.Localization.Attributes
{
    /// <summary>
    /// The localization key of an enum member's display text; Plural marks keys that have plural
    /// forms.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class LocKeyAttribute : Attribute
    {
        public LocKeyAttribute(string key, bool plural = false)
        {
            Key = key;
            Plural = plural;
        }

        public string Key { get; private set; }

        public bool Plural { get; private set; }
    }
}
