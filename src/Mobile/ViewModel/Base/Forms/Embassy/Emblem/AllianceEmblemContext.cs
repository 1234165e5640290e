/*
 * Drives an alliance emblem's view. Set copies the ids from emblem data into bindable properties
 * and keeps the data. OnOpenAllianceInfo later uses that data's alliance id to open either the
 * player's own embassy or another alliance's description. Clear drops the stored data, after which
 * opening does nothing until Set runs again.
 */
using System;
using Assets.Core.Model;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.AllianceDescription;
using AllianceDescriptionContex = Assets.Mobile.ViewModel.Base.Forms.AllianceDescription.AllianceDescriptionContex;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy.Emblem
{
    public class AllianceEmblemContext : SimpleContext
    {
        public readonly IntProperty LogoId = new IntProperty();
        public readonly IntProperty BackgroundId = new IntProperty();
        public readonly IntProperty BackgroundMaskId = new IntProperty();
        public readonly IntProperty AllianceEmblemTypeId = new IntProperty();
        public readonly IntProperty ColorIndex = new IntProperty();
        private AllianceEmblemData _emblemData;

        public event Action AllianceInfoOpening;

        public AllianceEmblemContext Set(AllianceEmblemData data, string allianceName)
        {
            _emblemData = data;
            LogoId.Set(data.LogoId);
            BackgroundId.Set(data.BackgroundId);
            BackgroundMaskId.Set(data.BackgroundId);
            ColorIndex.Set(data.ColorId);
            // The type id is 1 only for one exact, case-sensitive alliance name, and 0 for every
            // other name.
            AllianceEmblemTypeId.Set(allianceName.Equals("Braredex") ? 1 : 0);
            return this;
        }

        public AllianceEmblemContext Set(string logo, long allianceId, string allianceName)
        {
            // The emblem string is parsed by AllianceEmblemData, which throws for a null or empty
            // string.
            return Set(new AllianceEmblemData().Set(logo, allianceId), allianceName);
        }


        public void OnOpenAllianceInfo()
        {
            if (_emblemData == null)
                return;

            // Data filled only through the three-id overload of AllianceEmblemData.Set keeps
            // AllianceId at 0, so such an emblem does not navigate.
            if (_emblemData.AllianceId == 0)
                return;

            // This stays false for a player without an alliance, which routes them to the
            // description form.
            bool inMyAlliance = false;

            using (var user = AppModel.ReadUser())
            {
                if (user.Alliance.HasAlliance)
                    inMyAlliance = _emblemData.AllianceId == user.Alliance.Id;
            }

            // Subscribers run before any form is opened.
            if (AllianceInfoOpening != null)
                AllianceInfoOpening();

            if (inMyAlliance)
                AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State{TabToOpen = EmbassyContext.Tab.AllianceInfo});
            else
                AppViewModel.Forms.Open(FormType.AllianceDescriptionForm, new AllianceDescriptionContex.State{AllianceId = _emblemData.AllianceId});

            // Popups are closed only after the new form has been requested.
            AppViewModel.CloseAllPopups();
        }

        public void Clear()
        {
            ColorIndex.Set(0);
            // Only the colour is reset here; the other ids keep their last values.
            _emblemData = null;
        }
    }
}
