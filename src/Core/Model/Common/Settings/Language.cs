/*
 * None = 0 is the default; English to Portuguese run 1 to 7 by position, and the rest are explicit
 * from 8 to 12.
 */
namespace Assets.Core.Model.Common.Settings
{
    public enum Language
    {
        None = 0,
        English,
        Russian,
        German,
        French,
        Spanish,
        Italian,
        Portuguese,

        Chinese = 8,
		Korean = 9,
		Japanese = 10,
        Chinese2 = 11,
		Japanese2 = 12,
    }
}
