/*
 * Bonus entry view model: given a user and a technology id, it shows the technology's name, the
 * level the technology effectively applies at, and the bonus for that level.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using UnityEngine;


namespace Assets.Mobile.ViewModel.Base.Forms.AllianceCity
{
    public class AllianceCityTechnologyBonusItemContext : SimpleContext, ISettableContext2<int>
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public readonly StringProperty Name = new StringProperty();
        public readonly IntProperty Level = new IntProperty();
        public readonly IntProperty TechTypeId = new IntProperty();
        public readonly IntProperty BonusValue = new IntProperty();


        public void Set(UserReadGuard user, int techId)
        {
            var cityTechnology = user.Alliance.City.Technology[techId];
            // The shown level is capped by the city level: technology level 5 in a level 3 city
            // shows level 3 and the bonus for level 3.
            var showedLevel = Mathf.Min(cityTechnology.Level, user.Alliance.City.Level);

            TechTypeId.Set(techId);
            Level.Set(showedLevel);
            Name.Set(cityTechnology.Type.Name);

            // If the capped level exceeds the number of level entries, the error is logged after
            // name and level have been set, and BonusValue keeps its old value.
            if (showedLevel > cityTechnology.Type.LevelInfos.Count)
            {
                Log.Error($"{nameof(showedLevel)} is out of range");
                return;
            }

            BonusValue.Set((int) Helpers.AllianceCityHelper.GetBonusValue(cityTechnology.Type, showedLevel));
        }
    }
}
