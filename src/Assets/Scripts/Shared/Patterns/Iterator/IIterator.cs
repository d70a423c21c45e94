/*
 * Untyped forward iteration contract: HasNext tells whether Next can be read.
 */
namespace Assets.Scripts.Shared.Patterns.Iterator
{
    public interface IIterator
    {
        bool HasNext { get; }
        object Next { get; }
    }
}
