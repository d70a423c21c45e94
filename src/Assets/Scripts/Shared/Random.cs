/*
 * Deterministic generator: each call advances a 32-bit seed with a multiply-add step that wraps
 * modulo 2^32, so equal seeds give equal sequences.
 */
namespace Assets.Scripts.Shared
{
    public class Random
    {
        private uint _seed;

        public Random()
        {
            _seed = 666;
        }

        public Random(uint seed)
        {
            _seed = seed;
        }

        public void SetSeed(uint seed)
        {
            _seed = seed;
        }

        public uint GetRandom()
        {
            _seed = 8253737 * _seed + 2395403;
            return _seed;
        }

        public uint GetRandom(uint minValue, uint maxValue)
        {
            _seed = 8253737 * _seed + 2395403;
            uint delta = maxValue - minValue;
            if (delta == 0) return 0;
            // The result lies in [minValue, maxValue), with maxValue excluded.
            return _seed%(maxValue - minValue) + minValue;
        }
    }
}
