/*
 * Models the permission list Facebook returns, where each entry pairs a permission name with a
 * status, and answers which ones are granted. An entry counts only when its status is exactly
 * "granted". Append adds locally granted entries to a list that already has data, so an empty or
 * missing list stays unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using Json;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook
{
    public class FacebookPermission
    {
        #region Fields

        [JsonAttribute("permission")]
        public string Name;

        [JsonAttribute("status")]
        public string Status;

        #endregion
    }

    public class FacebookPermissions
    {
        #region Constants

        public const string Info = "public_profile";
        public const string Friends = "user_friends";
        public const string Publish = "publish_actions";
        public const string Email = "email";

        #endregion

        #region Fields

        [JsonAttribute("data")]
        public List<FacebookPermission> Data;

        #endregion

        #region Methods

        public bool HasPermission(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }

            if (Data == null || Data.Count == 0)
            {
                return false;
            }

            // The name match is exact and case-sensitive, and only the first entry with that name
            // is checked.
            var permission = Data.FirstOrDefault(p => p.Name != null && p.Name.Equals(key));
            return permission != null && permission.Status.Equals("granted");
        }

        public List<string> GetPermissionsList()
        {
            if (Data == null)
            {
                return new List<string>();
            }

            var permissions = new List<string>();

            foreach (var facebookPermission in Data)
            {
                if (facebookPermission.Status.Equals("granted"))
                {
                    // Names are lower-cased here, unlike HasPermission, which compares them as
                    // stored.
                    permissions.Add(facebookPermission.Name.ToLower());
                }
            }

            return permissions;
        }

        public void Append(IEnumerable<string> permissions)
        {
            if (permissions == null)
            {
                return;
            }

            // With no data nothing is appended, so Append cannot build a permission list from
            // scratch.
            if (Data == null || Data.Count == 0)
            {
                return;
            }

            // Keys already granted are skipped, and since each added entry is visible to the next
            // check, passing "email" twice adds at most one entry.
            foreach (var permission in permissions.Where(permission => !HasPermission(permission)))
            {
                Data.Add(new FacebookPermission
                {
                    Name = permission,
                    Status = "granted"
                });
            }
        }

        #endregion
    }
}
