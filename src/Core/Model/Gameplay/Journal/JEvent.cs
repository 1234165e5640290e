/*
 * Base for journal events: a serialized time, plus an Apply that edits the user.
 */
using System;

namespace Assets.Core.Model.Gameplay.Journal{
    public abstract class JEvent :
        IJournalEvent{
        [Json.Json("t")]
        protected DateTime Time;
        public abstract void Apply(UserEditGuard user);  
    }
}
