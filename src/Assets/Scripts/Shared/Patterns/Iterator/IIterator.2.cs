/*
 * Exposes a cursor as two read-only properties: a HasNext flag and an untyped Next value.
 */
namespace Assets.Scripts.Shared.Patterns.Iterator
{
    public interface IIterator
    {
        bool HasNext { get; }
        object Next { get; }
    }
}
