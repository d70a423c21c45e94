/*
 * Pairs a grid cell (X and Y as shorts) with a fixed-point position. The integer constructors set
 * the position to the cell index plus FixedPoint.Float05 on each axis. The vector constructor
 * floors the position to find the cell and keeps the position exactly as given.
 */
using Mathfp;

namespace Assets.Scripts.Logic.PathFinder
{
    public struct Waypoint
    {
        public short X;
        public short Y;

        public FixedPointVector2 Position;

        public Waypoint(int x, int y)
        {
            X = (short)x;
            Y = (short)y;

            Position = new FixedPointVector2((FixedPoint)X + FixedPoint.Float05, (FixedPoint)Y + FixedPoint.Float05);
        }

        public Waypoint(FixedPointVector2 position)
        {
            X = (short)position.X.Floor();
            Y = (short)position.Y.Floor();

            Position = position;
        }

        public Waypoint(short x, short y)
        {
            X = x;
            Y = y;

            Position = new FixedPointVector2((FixedPoint)x + FixedPoint.Float05, (FixedPoint)y + FixedPoint.Float05);
        }

        public override string ToString()
        {
            return "(" + X + ", " + Y + ")";
        }
    }
}
