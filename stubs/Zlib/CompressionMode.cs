// Stand-in for the Zlib library's stream direction (Zlib.CompressionMode); the game only reads.
namespace Zlib
{
    public enum CompressionMode
    {
        Decompress
    }
}
