/*
 * Produces a repeatable pseudo-random sequence: each Next call advances a 32-bit state by
 * multiply-and-add and returns part of it, reduced below max.
 */
namespace Assets.Core.Model.Gameplay.Misc
{
    internal class SocialPseudoRandom
    {
        private uint _next;
        private readonly uint _max;

        public SocialPseudoRandom(uint seed = 1, uint max = 32768)
        {
            _next = seed;
            _max = max;
        }

        public uint Next()
        {
            _next = _next * 1103515245 + 12345;
            // Dividing by 65536 drops the low 16 bits, and % _max keeps results in 0.._max-1. A
            // max of zero makes this throw DivideByZeroException. With seed 1 and max 32768, the
            // state becomes 1103527590 and the first result is 16838.
            return (_next / 65536) % _max;
        }

    }
}
