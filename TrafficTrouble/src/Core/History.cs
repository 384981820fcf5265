using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace TrafficTrouble.Core
{
    /// <summary>
    /// A stack-based collection containing the moves made on the grid.
    /// </summary>
    /// <seealso cref="HistoryItem"/>
    public static class History
    {
        #region Fields/Properties

        /// <summary>
        /// Stays null until Reset runs, so Reset must be called before HasHistory, Length, AddMove
        /// or WriteToStream is used.
        /// </summary>
        static Stack<HistoryItem> history;

        /// <summary>
        /// Value indicating if the history has history saved or not.
        /// </summary>
        public static bool HasHistory { get { return history.Count > 0; } }

        /// <summary>
        /// The number of moves the player has made.
        /// </summary>
        public static int Length { get { return history.Count; } }
        #endregion

        /// <summary>
        /// Removes the last move from the history and returns it.
        /// </summary>
        /// <returns>The last move made.</returns>
        public static HistoryItem GetLastMove()
        {
            // An empty history throws NoHistoryException here rather than letting Pop throw its
            // own exception.
            if(history.Count > 0)
                return history.Pop();
            else
                throw new NoHistoryException("TrafficTrouble.Core.History.GetLastMove()");
        }

        /// <summary>
        /// Adds a move to the history.
        /// </summary>
        /// <param name="move">The move to add to the history.</param>
        public static void AddMove(HistoryItem move)
        {
            // The newest move sits on top, so GetLastMove returns moves in reverse order of play.
            history.Push(move);
        }

        /// <summary>
        /// Resets the history to its initial state.
        /// </summary>
        public static void Reset()
        {
            // A fresh stack is created rather than cleared; ReadFromStream relies on this to start
            // from an empty history.
            history = new Stack<HistoryItem>();
        }

        /// <summary>
        /// Writes a history to a stream in a consistent and reconstructible format.
        /// </summary>
        /// <param name="writer">The writer to write the history to.</param>
        /// <param name="formatVersion">The format version in which to write the history.</param>
        public static void WriteToStream(StreamWriter writer, byte formatVersion)
        {
            // Format 1 is the count, then one line per move. There is no trailing newline.
            if (formatVersion == 1)
            {
                // First write the number of history items there are.
                writer.Write(Length);

                // Next write them all out in order.
                foreach (HistoryItem item in history)
                {
                    // The newline goes before each item, so the count ends up on its own line for
                    // ReadFromStream.
                    writer.WriteLine();
                    // Enumerating a stack yields the newest move first. Moves A, B, C are written
                    // as C, B, A. Fields are separated by single spaces to match the Split in
                    // ReadFromStream.
                    writer.Write(item.Car.ID + " " + item.Start.X + " " + item.Start.Y + " " + item.End.X + " " + item.End.Y);
                }
            }
            else
                throw new Exception("Unknown level format version number '" + formatVersion + ". (TrafficTrouble.Core.History.WriteToStream(StreamWriter, byte)).");
        }

        /// <summary>
        /// Reads a history from a stream in a consistent and reconstructible format.
        /// </summary>
        /// <param name="reader">The reader to read the history from.</param>
        /// <param name="formatVersion">The format version from which to read the history.</param>
        public static void ReadFromStream(StreamReader reader, byte formatVersion, Grid level)
        {
            // The reset happens before the version check, so an unknown version still leaves the
            // history empty.
            Reset();

            if (formatVersion == 1)
            {
                int num = int.Parse(reader.ReadLine());

                // Runs exactly num times. A count of zero or less reads no items.
                while (num-- > 0)
                {
                    // If the stream ends before num lines are read, ReadLine returns null and this
                    // call throws.
                    string[] parts = reader.ReadLine().Split(' ');

                    // The ID must parse as a byte (0 to 255). Any other text throws.
                    byte carID = Byte.Parse(parts[0]);
                    int startX = Int32.Parse(parts[1]);
                    int startY = Int32.Parse(parts[2]);
                    int endX = Int32.Parse(parts[3]);
                    int endY = Int32.Parse(parts[4]);

                    Car carToCheck = null;

                    // Loop through the cars to find the one of the ID.
                    foreach(Car car in level.Cars)
                    {
                        // There is no break, so if several cars share an ID, the last one in
                        // level.Cars is used.
                        if(car.ID == carID)
                            carToCheck = car;
                    }

                    // Throw an exception if we can't find the right car.
                    if (carToCheck == null)
                        throw new Exception("Could not find car with ID of " + carID + ". (TrafficTrouble.Core.History.ReadFromStream(StreamReader, byte, Grid)).");

                    // Add the history item.
                    history.Push(new HistoryItem(carToCheck, new Point(startX, startY), new Point(endX, endY)));
                }

                // Stacks are filo, which is not what we want!
                history = new Stack<HistoryItem>(history);
            }
            else
                throw new Exception("Unknown level format version number '" + formatVersion + ". (TrafficTrouble.Core.History.ReadFromStream(StreamReader, byte, Grid)).");
        }
    }

    /// <summary>
    /// Represents an item in the history.
    /// </summary>
    /// <remarks>
    /// This class is immutable.
    /// </remarks>
    /// <seealso cref="History"/>
    public struct HistoryItem
    {
        private Car _car;
        private Point _start;
        private Point _end;

        /// <summary>
        /// The car that was moved.
        /// </summary>
        public Car Car { get { return _car; } set { _car = value; } }

        /// <summary>
        /// The starting position of the car.
        /// </summary>
        public Point Start { get { return _start; } set { _start = value; } }

        /// <summary>
        /// The ending position of the car.
        /// </summary>
        public Point End { get { return _end; } set { _end = value; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="HistoryItem"/> struct.
        /// </summary>
        /// <param name="car">The car that was moved.</param>
        /// <param name="end">The ending position of the car.</param>
        /// <param name="start">The starting position of the car.</param>
        public HistoryItem(Car car, Point start, Point end)
        {
            // A struct constructor has to assign every field before it returns.
            _car = car;
            _start = start;
            _end = end;
        }

        /// <summary>
        /// Returns a <see cref="String"/> that represents the current <see cref="Object"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="String"/> that represents the current <see cref="Object"/>.
        /// </returns>
        public override string ToString()
        {
            return base.ToString();
        }
    }

    /// <summary>
    /// The exception that is thrown when a request is made to retrieve a move from the history, though no moves have actually been made.
    /// </summary>
    public class NoHistoryException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NoHistoryException"/> class.
        /// </summary>
        /// <param name="source">The source of the function which threw this exception.</param>
        public NoHistoryException(string source)
            : base("The player has made no previous moves. (" + source + ").")
        {

        }
    }
}
