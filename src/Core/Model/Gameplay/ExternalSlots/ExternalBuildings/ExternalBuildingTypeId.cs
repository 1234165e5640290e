/*
 * Serializable external building types: mines, a boost producer, towers, stables, and defensive or
 * offensive troop camps. Values are implicit, from TitanMine 0 to AirCampOffensive 13, so
 * inserting a member changes the number of every member after it.
 */
using System;

namespace Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings
{
    [Serializable]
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
