/*
 * Describes a share operation: the permissions it requires, a settable Callback, and the Action
 * that GetShareAction returns.
 */
using System;
using System.Collections.Generic;

namespace Assets.Core.Dependencies.Social.Facebook
{
    public interface IShareAction
    {
        IEnumerable<string> RequiredPermissions { get; }
        Action Callback { get; set; }
        Action GetShareAction();
    }
}
