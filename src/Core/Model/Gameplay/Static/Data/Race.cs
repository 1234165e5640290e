/*
 * Three races with implicit values: Elf 0, Orc 1 and Human 2. Reordering the members changes these
 * numbers.
 */
namespace Assets.Core.Model.Gameplay.Static.Data
{
    public enum Race
    {
        Elf,
        Orc,
        Human,
    }
}
