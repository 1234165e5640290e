/*
 * Builds an Alliance.UpdateSettings request from the given settings and, once the request
 * succeeds, copies those settings into the local user's alliance model. The constructor fills one
 * Input object and may replace its NewMembersEnabled with the current local value. It then hands
 * the object to Init. OnOkPartial later reads that same object, so the values sent and the values
 * applied are the same.
 */
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Commands
{
    public class UpdateAllianceSettingsCmd : AllianceCmd<UpdateAllianceSettingsCmd.Input>
    {
        public class Input
        {
            [Json("d")]
            public string Description;
            [Json("e")]
            public string ExtendedDescription;
            [Json("r")]
            public int? RequiredMemberLevel;
            [Json("n")]
            public bool NewMembersEnabled;
            [Json("l")]
            public Language? Language;
            [Json("a")]
            public AllianceAcademyData AcademyData;
        }

        private readonly Input _input;

        /// <summary>
        /// The defaults of -1 and Language.None mark "leave unchanged" for OnOkPartial, but they
        /// are still stored in Input like any other value.
        /// </summary>
        public UpdateAllianceSettingsCmd(string description, string extentedDescription, int requiredMemberLevel = -1,
            bool newMembersEnabled = true, Language language = Language.None, AllianceAcademyData academyData = null)
        {
            _input = new Input
            {
                Description = description,
                ExtendedDescription = extentedDescription,
                RequiredMemberLevel = requiredMemberLevel,
                NewMembersEnabled = newMembersEnabled,
                Language = language,
                AcademyData = academyData
            };

            // The user is opened for reading only inside this using block. Whenever a description
            // is supplied, the newMembersEnabled argument is dropped and the flag already stored
            // on the alliance is kept, so a description edit carries the existing flag.
            using (var user = AppModel.ReadUser())
            {
                if (_input.Description != null)
                {
                    _input.NewMembersEnabled = user.Alliance.Membership.NewMembersEnabled;
                }
            }

            // Init is called last, after the NewMembersEnabled adjustment, with the same Input
            // that OnOkPartial reads.
            Init("Alliance.UpdateSettings", _input);
        }

        /// <summary>
        /// Only non-null fields that are not the constructor defaults (level -1, Language.None)
        /// overwrite local state. NewMembersEnabled is a plain bool and is
        /// always written.
        /// </summary>
        protected override void OnOkPartial()
        {
            using (var user = AppModel.EditUser())
            {
                if (_input.Description != null)
                    user.Alliance.Appearance.Description = _input.Description;
                if (_input.ExtendedDescription != null)
                    user.Alliance.Appearance.ExtendedDescription = _input.ExtendedDescription;

                // Example: new UpdateAllianceSettingsCmd("Hi", null) on success sets only
                // Description. It skips the null extended description, the -1 level, Language.None
                // and the null academy data, and rewrites NewMembersEnabled with the value copied
                // in the constructor.
                if (_input.RequiredMemberLevel != null && _input.RequiredMemberLevel != -1)
                    user.Alliance.Membership.RequiredMemberLevel = _input.RequiredMemberLevel;

                if (_input.Language != null && _input.Language != Language.None)
                    user.Alliance.Membership.Language = _input.Language.Value;

                if (_input.AcademyData != null)
                    user.Alliance.SetAcademyData(_input.AcademyData);

                user.Alliance.Membership.NewMembersEnabled = _input.NewMembersEnabled;
            }
        }
    }
}
