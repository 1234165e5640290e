/*
 * Shows up to six alternative names from a name command result as clickable entries; clicking one
 * copies that name into NewName.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.SectorScene;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.UserInfo;

namespace Assets.Mobile.ViewModel.Military.Forms.UserInfo
{
    public class MilitaryChangeNameContext : ChangeNameContext
    {
        public readonly ContextList<AvailableNameItem> Items = new ContextList<AvailableNameItem>();

        protected override void HandleAvailableNames(TrySetSectorNameCmd rCmd)
        {
            // A null command leaves the current entries as they are.
            if (rCmd == null)
                return;

            // Clearing first stops entries from an earlier result from staying around.
            Items.Clear();
            var dataParams = new List<AvailableNameItem.Params>();

            // Take(6) caps the list; with fewer names, all of them are shown.
            foreach (var name in rCmd.ResultDto.AlternativeNames.Take(6))
            {
                dataParams.Add(new AvailableNameItem.Params
                {
                    Name = name,
                    Callback = x => NewName.Set(x)
                });
            }

            Items.Set(dataParams);
        }

        public void OnCloseToolTip()
        {
            // Closing the tooltip clears the alert text.
            AlertText.Set(string.Empty);
        }
    }
}
