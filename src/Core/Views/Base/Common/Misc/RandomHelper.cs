/*
 * Turns a seed into a value in [0, max) using one linear congruential step.
 */
namespace Assets.Core.Views.Base.Common.Misc
{
	public static class RandomHelper
	{
		public static uint GetSimplePseudoRandom(uint seed, int max)
		{
			// The uint arithmetic wraps modulo 2^32, and dividing by 65536 keeps the upper 16
			// bits.
			var forTwoIntValue = seed*1103515245 + 12345;
			var val = forTwoIntValue/65536;
			return (uint)(val%max);
		}
	}
}
