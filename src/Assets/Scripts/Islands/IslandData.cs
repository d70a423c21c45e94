/*
 * Holds an island's ID and name, fixed at construction, plus a minimum league that stays settable
 * afterward.
 */
namespace Assets.Scripts.Islands
{
	public class IslandData : IIslandData
	{
		public IslandData(IslandIdEnum id, string name, byte minimumLeague)
		{
			Id = id;
			Name = name;
			MinimumLeague = minimumLeague;
		}

		public IslandIdEnum Id { get; private set; }

		public string Name { get; private set; }

		public byte MinimumLeague { get; set; }
	}
}
