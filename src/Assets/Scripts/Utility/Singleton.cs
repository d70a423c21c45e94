/*
 * Gives each subclass T exactly one instance, created by its parameterless constructor during
 * static initialization and returned by Instance.
 */
namespace Assets.Scripts.Utility
{
	public abstract class Singleton<T> where T : Singleton<T>, new()
	{
		private static readonly T _instance = new T();

        public static T Instance
		{
			get
			{
				return _instance;
			}
		}

		protected Singleton()
		{            
		}
	}
}
