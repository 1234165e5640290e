using Json;

namespace Assets.Core.Model.Network.ViberServer
{
    /// <summary>
    /// Base of every reply of the Viber apps API: the status says whether the call worked.
    /// </summary>
    public class ViberDto
    {
        [Json("status")]
        public ViberErrorCode Status;

        [Json("status_message")]
        public string StatusMessage;
    }
}
