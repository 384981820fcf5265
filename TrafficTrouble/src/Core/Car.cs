using Microsoft.Xna.Framework;

namespace TrafficTrouble.Core
{
    /// <summary>
    /// A car on a grid. It slides along its row when it is horizontal, along its column when it is vertical.
    /// </summary>
    public class Car
    {
        private Grid grid;

        /// <summary>
        /// The car's number in its level, by which History saves and finds it.
        /// </summary>
        public byte ID { get; private set; }
        public int Length { get; private set; }
        public bool Vertical { get; private set; }
        public bool Horizontal { get { return !Vertical; } }
        public bool PlayerCar { get; private set; }

        /// <summary>
        /// The grid square of the car's top or left end.
        /// </summary>
        public Point GridCoords { get; set; }
        public int X { get { return GridCoords.X; } }
        public int Y { get { return GridCoords.Y; } }

        public Car(Grid grid, byte id, int length, bool vertical, int x, int y, bool playerCar)
        {
            this.grid = grid;
            ID = id;
            Length = length;
            Vertical = vertical;
            GridCoords = new Point(x, y);
            PlayerCar = playerCar;
        }

        /// <summary>
        /// Returns whether the given grid square is one of the squares the car stands on.
        /// </summary>
        public bool ContainsLocation(int x, int y)
        {
            // A car covers Length squares from its top or left end, so a horizontal car at (2,3)
            // of length 2 covers (2,3) and (3,3).
            if (Horizontal)
                return y == Y && x >= X && x < X + Length;
            return x == X && y >= Y && y < Y + Length;
        }

        /// <summary>
        /// Returns the grid squares the car stands on.
        /// </summary>
        public Point[] GetContainingLocations()
        {
            Point[] locations = new Point[Length];
            for (int i = 0; i < Length; i++)
                locations[i] = Horizontal ? new Point(X + i, Y) : new Point(X, Y + i);
            return locations;
        }

        /// <summary>
        /// Moves the car toward the given position on its axis (X if horizontal, Y if vertical),
        /// as far as the empty squares of its row or column allow.
        /// </summary>
        public void MoveAsFarAsAllowed(int position)
        {
            Tuple<int, int> extents = Horizontal ? grid.GetEmptyExtentsInRow(this) : grid.GetEmptyExtentsInColumn(this);
            // The extents count the car's own squares as empty and end on the last empty square,
            // not the last start. Subtracting Length - 1 keeps the far end inside, so extents
            // (0,5) with Length 2 allow positions 0 to 4.
            position = MathHelper.Clamp(position, extents.Item1, extents.Item2 - (Length - 1));
            GridCoords = Horizontal ? new Point(position, Y) : new Point(X, position);
        }

        public override string ToString()
        {
            // For example "3 (2,3) 2H".
            return ID + " (" + X + "," + Y + ") " + Length + (Vertical ? "V" : "H");
        }
    }
}
