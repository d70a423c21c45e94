// Replacement for the Eppy tuple library: the two- and three-item tuples and Tuple.Create that src/ calls (src/Eppy holds the four-item one).
namespace Eppy
{
    public static class Tuple
    {
        public static Tuple<T1, T2> Create<T1, T2>(T1 item1, T2 item2)
        {
            return new Tuple<T1, T2>(item1, item2);
        }
    }

    /// <summary>
    /// A value type: src/DailyTaskNotifications.cs reads Item1 of FirstOrDefault() on a list of these,
    /// which needs a default value rather than null.
    /// </summary>
    public struct Tuple<T1, T2>
    {
        public Tuple(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        public T1 Item1 { get; }
        public T2 Item2 { get; }
    }

    public sealed class Tuple<T1, T2, T3>
    {
        public Tuple(T1 item1, T2 item2, T3 item3)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
        }

        public T1 Item1 { get; }
        public T2 Item2 { get; }
        public T3 Item3 { get; }
    }
}
