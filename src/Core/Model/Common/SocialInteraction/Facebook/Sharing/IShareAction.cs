/*
 * A share operation that lists its required permissions, returns the action to run, and holds a
 * settable Callback.
 */
using System;
using System.Collections.Generic;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook.Sharing
{
    public interface IShareAction
    {
        IEnumerable<string> RequiredPermissions { get; }
        Action Callback { get; set; }
        Action GetShareAction();
    }
}
