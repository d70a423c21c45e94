/*
 * Island record: Id and Name are read-only, MinimumLeague can also be set.
 */
namespace Assets.Scripts.Islands
{
    public interface IIslandData
    {
        IslandIdEnum Id { get; }
        string Name { get; }
        byte MinimumLeague { get; set; }
    }
}
