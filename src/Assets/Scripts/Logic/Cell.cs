/*
 * Models one grid cell at fixed X,Y coordinates that holds the game objects in it, plus a reusable
 * array snapshot for iterating a stable copy while the live list changes.
 */
using System.Collections.Generic;
using Assets.Scripts.Logic.Shared;

namespace Assets.Scripts.Logic
{
    public class Cell
    {
        public int X;
        public int Y;
		public int GOBCount;

        public List<GameObjectBase> GameObjects = new List<GameObjectBase>(4);
        public GameObjectBase[] GOBSnapshot = new GameObjectBase[8];

        public Cell(int x, int y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Skips objects already present, so each object is listed at most once.
        /// </summary>
        public void AddGameObject(GameObjectBase obj)
        {
            if (!GameObjects.Contains(obj))
                GameObjects.Add(obj);
        }

        public void RemoveGameObject(GameObjectBase obj)
        {
            if (GameObjects.Contains(obj))
                GameObjects.Remove(obj);
        }

		public bool Equals(Cell other)
		{
			return X == other.X && Y == other.Y;
		}

		public void MakeObjectListSnapshot()
		{
			var count = GameObjects.Count;
			if( count == 0)
			{
				// Nothing to do
			}
			else
			{
				if(count > GOBSnapshot.Length)
                {
					// For example, 10 objects with the default 8 slots allocate a 10-slot array;
					// later smaller counts reuse it, so slots past GOBCount may hold stale
					// objects.
					GOBSnapshot = new GameObjectBase[count];
				}

				GameObjects.CopyTo(GOBSnapshot);
				
			}

			GOBCount = count;

		}

	}
}
