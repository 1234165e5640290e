/*
 * Lists the kinds of buildings: four mines, a boost producer, weak and strong towers, stables, and
 * defensive or offensive military camps.
 */
namespace Assets.Core.Model.Gameplay.ExternalSlots
{
    public enum ExternalBuildingTypeId
    {
        TitanMine,
        UranMine,
        MoneyMine,
        ScrewsMine,
        BoostProducer,
        TowerWeak,
        TowerStrong,
        Stables,
        InfantryArmoredCampDefensive,
        InfantryArmoredCampOffensive,
        ArtilleryCampDefensive,
        ArtilleryCampOffensive,
        AirCampDefensive,
        AirCampOffensive,
    }
}
