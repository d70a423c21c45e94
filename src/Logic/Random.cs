namespace Logic
{
    /// <summary>
    /// A linear congruential generator. Int overflow wraps, so equal seeds give equal sequences.
    /// </summary>
    public class Random
    {
        private int _seed;

        public Random()
        {
            // With this fixed default seed, every unseeded instance yields the same sequence.
            _seed = 666;
        }

        public Random(int seed)
        {
            _seed = seed;
        }

        public void SetSeed(int seed)
        {
            _seed = seed;
        }

        public int GetRandom()
        {
            _seed = 8253737 * _seed + 2395403;
            return _seed;
        }

        /// <summary>
        /// Advances the seed exactly as GetRandom() does. Equal bounds throw DivideByZeroException.
        /// </summary>
        public int GetRandom(int minValue, int maxValue)
        {
            _seed = 8253737 * _seed + 2395403;
            // The seed is taken as unsigned, so a negative seed still gives a value in
            // [minValue, maxValue).
            return (int) ((uint) _seed % (uint) (maxValue - minValue)) + minValue;
        }
    }
}
