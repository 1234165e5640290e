/*
 * Builds one row of the mission ratings from a user id, points, rank and a self flag. The points
 * are shortened to thousands when large. Name, coordinates, level and avatar come from the user
 * notes in `AppModel`. The `Index` setter publishes both the zero-based index and the one-based
 * place. `Rank`, `Level` and `TotalPoints` keep plain copies of the data for code outside the
 * view.
 */
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Users.Notes;
using System;

namespace Assets.Mobile.ViewModel.Base.Forms.AllianceMissionForm
{
    public class AllianceMissionRatingItemContext : SimpleContext, ISettableContext<AllianceMissionRatingItemContext.Params>
    {
        public class Params
        {
            public long                     UserId;
            public double                   Points;
            public AllianceMemberRankId     Rank;
            public bool                     IsYou;
        }

        public readonly BoolProperty        IsYou = new BoolProperty();
        public readonly StringProperty      Points = new StringProperty();
        public readonly IntProperty         RankImage = new IntProperty();
        public readonly StringProperty      Name = new StringProperty();
        public readonly StringProperty      Coords = new StringProperty();
        public readonly AvatarContext       AvatarContext = new AvatarContext();

        public readonly IntProperty         IndexProperty = new IntProperty();
        public readonly IntProperty         Place = new IntProperty();

        /// <summary>
        /// Write-only; `Place` is the index plus one, e.g. index 0 shows place 1.
        /// </summary>
        public int                          Index
        {
            set
            {
                IndexProperty.Set(value);
                Place.Set(value + 1);
            }
        }

        public int                          Rank { get; private set; }
        public int                          Level { get; private set; }
        public double                       TotalPoints { get; private set; }

        public void Set(Params data)
        {
            IsYou.Set(data.IsYou);

            RankImage.Set((int) data.Rank);
            Rank = (int) data.Rank;

            TotalPoints = data.Points;
            var newPointsValue          = data.Points;

            // Converts to thousands with one decimal: 2500 becomes 2.5 and is shown with the
            // thousand suffix; 1000 becomes 1, which is not above 1, so the raw "1000" is shown.
            newPointsValue              = Math.Round(newPointsValue / 1000, 1);

            //2 500 -> 2.5тыс
            Points.Set(newPointsValue > 1
                ? $"{newPointsValue}{Localizer.Instance.Localize("command-shortening-thousand")}"
                       :
                    $"{data.Points}");

            // If no note exists for the user, level, name, coordinates and avatar keep the values
            // from the previous `Set`, while points and rank are already updated.
            var user                    = AppModel.UserNotes[data.UserId];

            if(user == null)
                return;

            Level                       = user.Level;

            Name.Set(user.SectorName);
            // A placeholder is shown when the user has no map position.
            Coords.Set(user.MapPos != null ? $"x:{user.MapPos.X}; y:{user.MapPos.Y}" : "x:?; y:?");
            AvatarContext.Set(user);
        }

        public void SetIndex(int index)
        {
            Index = index;
        }
    }
}
