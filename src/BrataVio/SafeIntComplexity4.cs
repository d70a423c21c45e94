/*
 * ISafeIntComplexity implementation whose Length is always 4.
 */
namespace BrataVio
{
    public class SafeIntComplexity4 : ISafeIntComplexity
    {
        public SafeIntComplexity4()
        {

        }

        public int Length
        {
            get
            {
                return 4;
            }
        }
    }
}
