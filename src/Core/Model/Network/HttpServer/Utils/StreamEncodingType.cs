/*
 * Stream encodings; NoEncoding at 0 is the default, and GZip is 1.
 */
namespace Assets.Core.Model.Network.HttpServer.Utils
{
    public enum StreamEncodingType
    {
        NoEncoding = 0,
        GZip = 1,
    }
}
