using System;

namespace Assets.Core.Model.Utils.Attributes
{
    /// <summary>
    /// The localization key of an enum value. The flag is kept as given with the key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class LocKeyAttribute : Attribute
    {
        public LocKeyAttribute(string key, bool flag = false)
        {
            Key = key;
            Flag = flag;
        }

        public string Key { get; private set; }
        public bool Flag { get; private set; }
    }
}
