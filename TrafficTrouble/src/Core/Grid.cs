using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using WellaNor.States;
using TrafficTrouble.States;

namespace TrafficTrouble.Core
{
    /// <summary>
    /// Stores the state of a level, where each car is positioned.
    /// </summary>
    public class Grid
    {
        public LevelCompletionState CompletionState { get; set; }
        
        /// <summary>
        /// The level's difficulty.
        /// </summary>
        public LevelDifficulty Difficulty { get; private set; }

        /// <summary>
        /// The level's number, where a lower number means it's easier for players to complete.
        /// </summary>
        public int Number { get; private set; }

        /// <summary>
        /// The size of each side of the grid.  Int's are used because (for now) grids are square.
        /// </summary>
        public int Size { get; private set; }

        /// <summary>
        /// An array of all of the grid's cars. Please don't modify the values in here, as car values are public to allow to them to be read easier.
        /// </summary>
        public Car[] Cars { get; private set; }

        public Grid(LevelDifficulty difficulty, int number, int size, params Car[] cars)
        {
            Difficulty = difficulty;
            Number = number;
            Size = size;
            Cars = cars;
            CompletionState = LevelCompletionState.None;
        }
        public Grid(LevelDifficulty difficulty, int number, LevelCompletionState completionState, int size, params Car[] cars) 
            : this(difficulty, number, size, cars)
        {
            CompletionState = completionState;
        }

        /// <summary>
        /// Checks to see if the given grid location contains a car, and returns that car if it finds one.
        /// Returns null if none found.
        /// </summary>
        public Car GetCarAt(int x, int y)
        {
            foreach (var car in Cars)
                if (car.ContainsLocation(x, y))
                    return car;
            return null;
        }

        /// <summary>
        /// Returns whether or not the given spot on the grid contains a car.
        /// </summary>
        public bool IsEmpty(int x, int y)
        {
            return GetCarAt(x, y) == null;
        }

        public bool ContainsCar(int x, int y)
        {
            return !IsEmpty(x, y);
        }

        /// <summary>
        /// Adds the specified car to the grid.  This should only rarely be used, unless you know that the car is a valid addition.
        /// In other words, don't use this unless you know what you are doing.
        /// </summary>
        public void AddCar(Car car)
        {
            var temp = new List<Car>(Cars);
            temp.Add(car);
            Cars = temp.ToArray();
        }

        /// <summary>
        /// Returns the two ends of open space in the row (Y value) of the given car.
        /// The first coord of the returned tuple is the lower index of open space, the second is the higher index.
        /// This means that if car.X = 2, car.Y = 3, and car.Length = 2, with no cars as blockers, the result will be
        /// (0, 5).  It will never be higher than 5, because the car's length is 2, and 5 - 3 = 2;
        /// The method never returns where the given car is at.
        /// </summary>
        public Tuple<int, int> GetEmptyExtentsInRow(Car car)
        {
            var lower = car.X;
            var upper = car.X;
            Car temp = null;

            // Walks outward while the next square is empty or part of this car. The bound check
            // comes first, so GetCarAt is never asked about a square off the grid. Upper starts at
            // car.X and steps over the car's own squares, ending on the last empty square past its
            // far end.
            while (lower > 0 && ((temp = this.GetCarAt(lower - 1, car.Y)) == car || (temp == null)))
                lower--;
            while (upper < Size - 1 && ((temp = this.GetCarAt(upper + 1, car.Y)) == car || (temp == null)))
                upper++;
            return new Tuple<int, int>(lower, upper);
        }

        /// <summary>
        /// The same as GetEmptyExtentsInRow, but the extents are vertical instead of horizontal.
        /// </summary>
        public Tuple<int, int> GetEmptyExtentsInColumn(Car car)
        {
            var lower = car.Y;
            var upper = car.Y;
            Car temp = null;

            while (lower > 0 && ((temp = this.GetCarAt(car.X, lower - 1)) == car || (temp == null)))
                lower--;
            while (upper < Size - 1 && ((temp = this.GetCarAt(car.X, upper + 1)) == car || (temp == null)))
                upper++;
            return new Tuple<int, int>(lower, upper);
        }

        /// <summary>
        /// Finds the first move of a shortest solution from the cars' current places, by a breadth-first search over the
        /// positions that slides of one car reach. The level is solved when every player car's far end is on the grid's edge.
        /// Returns null when the level is already solved or cannot be solved. The cars are put back where they were.
        /// </summary>
        public HistoryItem? GetHint()
        {
            // Each state is a string with one char per car, in Cars order, holding X * Size + Y.
            // That value is unique per square since Y < Size; for example, (2,3) on a size 6 grid
            // gives 15.
            Func<Point[], string> key = position => new string(position.Select(p => (char)(p.X * Size + p.Y)).ToArray());
            var start = Cars.Select(c => c.GridCoords).ToArray();
            // Maps each state reached to the first move from the start that led to it, with the
            // start itself mapped to null.
            var firstMoves = new Dictionary<string, HistoryItem?> { { key(start), null } };
            var queue = new Queue<Point[]>();
            queue.Enqueue(start);
            HistoryItem? hint = null;
            while (queue.Count > 0)
            {
                var position = queue.Dequeue();
                // The cars are moved to the dequeued state so the extent and solved checks below
                // see it.
                for (int i = 0; i < Cars.Length; i++)
                    Cars[i].GridCoords = position[i];
                var firstMove = firstMoves[key(position)];
                // With no player car, All is true, so the start counts as solved and null comes
                // back. Breadth-first order makes the first solved state dequeued one with the
                // fewest moves.
                if (Cars.Where(c => c.PlayerCar).All(c => (c.Horizontal ? c.X : c.Y) + c.Length == Size))
                {
                    hint = firstMove;
                    break;
                }
                for (int i = 0; i < Cars.Length; i++)
                {
                    var car = Cars[i];
                    var extents = car.Horizontal ? GetEmptyExtentsInRow(car) : GetEmptyExtentsInColumn(car);
                    // Every start the car could slide to in one move, using the same clamp as
                    // Car.MoveAsFarAsAllowed.
                    for (int p = extents.Item1; p <= extents.Item2 - (car.Length - 1); p++)
                    {
                        var next = (Point[])position.Clone();
                        next[i] = car.Horizontal ? new Point(p, car.Y) : new Point(car.X, p);
                        var nextKey = key(next);
                        // Skipping the car's current place avoids an empty move, and a state
                        // already seen keeps its first, shorter path.
                        if (next[i] != position[i] && !firstMoves.ContainsKey(nextKey))
                        {
                            // Moves out of the start record themselves; later states inherit the
                            // first move of the state they came from.
                            firstMoves.Add(nextKey, firstMove ?? new HistoryItem(car, position[i], next[i]));
                            queue.Enqueue(next);
                        }
                    }
                }
            }
            // This runs after the break too, so the cars end where they started.
            for (int i = 0; i < Cars.Length; i++)
                Cars[i].GridCoords = start[i];
            return hint;
        }

        public override string ToString()
        {
            var rtn = "";
            for (int i = 0; i < Size; i++)
                rtn += new string('.', Size);
            char playerChar = 'A', carChar = 'a';
            foreach (var car in Cars)
            {
                foreach (var loc in car.GetContainingLocations())
                    rtn = Util.ReplaceCharAt(rtn, loc.X + Size * loc.Y, car.PlayerCar ? playerChar : carChar);
                if (car.PlayerCar)
                    playerChar++;
                else
                    carChar++;
            }
            rtn = rtn.Insert(0, "+" + new string('-', Size) + "+\n");
            for (int i = 0; i < Size; i++)
            {
                // Each finished line, the top border included, is Size + 3 chars, so row i starts
                // at (3 + Size) * (i + 1). For Size 6, row 0's bars go at 9 and 16.
                rtn = rtn.Insert((3 + Size) * (i + 1), "|");
                rtn = rtn.Insert((3 + Size) * (i + 1) + 1 + Size, "|\n");
            }
            rtn = rtn + "+" + new string('-', Size) + "+";
            return rtn;
        }

        public static bool operator ==(Grid g1, Grid g2)
        {
            // Grids are equal when their drawings match: same size and car squares, with letters
            // given in the same order. Difficulty, Number, CompletionState and car IDs are not
            // compared.
            return ReferenceEquals(g1, g2) || (!ReferenceEquals(g1, null) && !ReferenceEquals(g2, null) && g1.ToString() == g2.ToString());
        }

        public static bool operator !=(Grid g1, Grid g2)
        {
            return !(g1 == g2);
        }

        public override bool Equals(Object obj)
        {
            if(!(obj is Grid))
                return false;
            return this == (Grid)obj;
        }

        public override int GetHashCode()
        {
            // Hashes the same string the equality uses, so equal grids hash alike.
            return ToString().GetHashCode();
        }
        
        public static Grid FromFile(LevelDifficulty difficulty, int number)
        {
            // For example, Easy and 3 give "Easy/Easy3".
            return FromFile(difficulty + "/" + difficulty + number);
        }
        
        /// <summary>
        /// Gets a Grid from a file.  All grids are stored in the "Levels" directory.  Please don't end the file name with the ".ttl" extension,
        /// if you want to indicate foldering, use a forward slash.  "Easy/level1" would be valid, "Easy/leve2.ttl" would not.
        /// </summary>
        public static Grid FromFile(string levelFileName)
        {
            Grid rtn = null;
            using(var levelStreamObject = LevelFileStream.GetLevelStream(levelFileName))
            using (var fileStream = levelStreamObject.FileStream)
            using (var streamReader = new StreamReader(fileStream))
            {
                rtn = FromStream(streamReader, levelStreamObject.FormatVersion);
            }
            return rtn;
        }
     

        /// <summary>
        /// Gets a new grid from the given StreamReader. formatVersion indicates the format to read.  Only specific streams from specific versions
        /// will be satisfactory for loading, such as StreamReaders built from level files, or (eventually) from User data.  This prevents ActualVersion
        /// from being invalid on load.  Be aware that XNA's stream generator (IsolatedStorageFile) doesn't throw when a file doesn't exist,
        /// you're expected to test for it being null yourself.
        /// </summary>
        public static Grid FromStream(StreamReader reader, byte formatVersion)
        {
            Grid rtn = null;
            if (formatVersion == 1)
            {
                // Format 1 is a line "difficulty number" with the difficulty matched ignoring
                // case, then a line "size carCount playerCount", then one "x y length H|V" line
                // per car. The first playerCount cars are the player's, and each car's ID is its
                // position among the car lines.
                var initLine = reader.ReadLine().Split(' ');
                var difficulty = (LevelDifficulty)Enum.Parse(typeof(LevelDifficulty), initLine[0], true);
                var number = int.Parse(initLine[1]);
                var sizeLine = reader.ReadLine().Split(' ');  
                var size = int.Parse(sizeLine[0]);
                var carCount = int.Parse(sizeLine[1]);
                var playerCount = int.Parse(sizeLine[2]);
                rtn = new Grid(difficulty, number, size);
                for (var i = 0; i < carCount; i++)
                {
                    var carLine = reader.ReadLine().Split(' ');
                    int x = int.Parse(carLine[0]);
                    int y = int.Parse(carLine[1]);
                    int length = int.Parse(carLine[2]);
                    // Any token starting with v or V is vertical; everything else is horizontal.
                    bool vertical = carLine[3].ToLower().StartsWith("v");
                    rtn.AddCar(new Car(rtn, (byte)i, length, vertical, x, y, i < playerCount));
                }
            }
            else throw new Exception("Unknown level format version number '" + formatVersion + ". (TrafficTrouble.Core.Grid.FromFile(StreamReader, byte)).");
            return rtn;
        }
        
        /// <summary>
        /// Writes the grid to the given writer.
        /// </summary>
        public void WriteToStream(StreamWriter writer, byte formatVersion)
        {
            var numPlayerCars = 0;
            foreach (var c in this.Cars)
                if (c.PlayerCar)
                    numPlayerCars++;
            if (formatVersion == 1)
            {
                writer.WriteLine(Difficulty + " " + Number);
                writer.WriteLine(Size + " " + Cars.Length + " " + (numPlayerCars));
                // Player cars go first because FromStream marks the first playerCount car lines as
                // player cars. IDs after a reload follow this written order.
                foreach (var c in this.Cars)
                    if (c.PlayerCar)
                        writer.WriteLine(c.X + " " + c.Y + " " + c.Length + " " + (c.Vertical ? "V" : "H"));
                foreach (var c in this.Cars)
                    if (!c.PlayerCar)
                        writer.WriteLine(c.X + " " + c.Y + " " + c.Length + " " + (c.Vertical ? "V" : "H"));
            }
            else throw new Exception("Unknown level format version number '" + formatVersion + ". (TrafficTrouble.Core.Grid.WriteToStream(StreamWriter, byte)).");
        }

        public static int GetNumLevelsOfDifficulty(LevelDifficulty difficulty)
        {
            switch (difficulty)
            {
                case LevelDifficulty.Beginner: return 1;
                case LevelDifficulty.Easy: return 1;
                case LevelDifficulty.Medium: return 1;
                case LevelDifficulty.Hard: return 1;
                case LevelDifficulty.Expert: return 1;
                case LevelDifficulty.Master: return 1;
                // Each LevelDifficulty needs a case here; any other value throws.
                default: throw new Exception("Forgot a LevelDifficulty in Grid.GetNumLevelsOfDifficulty(LevelDifficulty).");
            }
        }

        public void RenderToTarget(SpriteBatch g, Vector2 renderTargetSize, Color backgroundColor)
        {
            g.GraphicsDevice.Clear(backgroundColor);
            g.Begin();
            // Only the X of the cell size is used, so cells are square on any target.
            var carSize = (renderTargetSize / Size).X;
            foreach (var car in Cars)
            {
                var tex = ((GameState)State.States[typeof(GameState)]).GetCarTexture(2, car.PlayerCar);
                var carLoc = carSize * new Vector2(car.GridCoords.X, car.GridCoords.Y);
                // Vertical cars use the horizontal sprite turned a quarter turn clockwise about
                // its bottom-left corner, which sits at carLoc, so it covers the column below
                // carLoc.
                if(car.Horizontal)
                    g.Draw(tex, new Rectangle((int)carLoc.X, (int)carLoc.Y, (int)(car.Length * carSize), (int)carSize), Color.White);
                else
                    g.Draw(tex, new Rectangle((int)carLoc.X, (int)carLoc.Y, (int)(car.Length * carSize), (int)carSize), null,
                        Color.White, (float)Math.PI / 2, new Vector2(0, tex.Height), SpriteEffects.None, 0);
            }
            g.End();
        }
    }
}
