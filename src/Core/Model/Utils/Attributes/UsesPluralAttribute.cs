using System;

namespace Assets.Core.Model.Utils.Attributes
{
    /// <summary>
    /// The localization key of an enum value's plural form; the flag is as on [LocKey].
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class UsesPluralAttribute : Attribute
    {
        public UsesPluralAttribute(string key, bool flag)
        {
            Key = key;
            Flag = flag;
        }

        public string Key { get; private set; }
        public bool Flag { get; private set; }
    }
}
