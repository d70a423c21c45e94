/*
 * Component kinds as int constants 0 to 3; ComponentCount equals the number of kinds above it.
 */
namespace Assets.Scripts.Logic.Component
{
	public static class Kind
	{
		public const int Buff = 0;
		public const int Move = 1;
		public const int Health = 2;
		public const int Combat = 3;

		public const int ComponentCount = 4;
	}
}
