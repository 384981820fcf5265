/*
 * Checks the puzzle rules without a running Game: grids are parsed from in-memory level text with
 * format version 1, cars are moved and checked, and grids and the static History are written to a
 * stream and read back. The hint search is checked against known minimum solutions and against
 * every shipped level, and the Tuple and BitField helpers are checked directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using TrafficTrouble;
using TrafficTrouble.Core;
using Xunit;

/// <summary>
/// The rules the game rests on, without graphics.
/// </summary>
public class RuleTests
{
    static StreamReader Reader(string text)
    {
        // Gives FromStream the same kind of reader a level file would.
        return new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(text)));
    }

    // Player car (1,2)-(2,2); a vertical car on column 4 blocks row 2; a vertical car at (0,4).
    static Grid Small()
    {
        return Grid.FromStream(Reader("Easy 3\n6 3 1\n1 2 2 H\n4 0 3 V\n0 4 2 V\n"), 1);
    }

    [Fact]
    public void CarsSlideOnlyOverEmptySquaresOfTheirLine()
    {
        Grid grid = Small();
        Car player = grid.Cars[0], column = grid.Cars[2];
        // Clamping to the row's free run: if it ends at square 3, the left end can be at most 3 -
        // (2 - 1) = 2.
        player.MoveAsFarAsAllowed(5);
        Assert.Equal(new Point(2, 2), player.GridCoords); // stopped by the car on column 4
        // -3 is clamped up to the first free square, the grid edge at 0.
        player.MoveAsFarAsAllowed(-3);
        Assert.Equal(new Point(0, 2), player.GridCoords); // stopped by the grid's edge
        // The car at (0,4) aims for 0, but the player car now on (0,2) holds its top at 3.
        column.MoveAsFarAsAllowed(0);
        Assert.Equal(new Point(0, 3), column.GridCoords); // stopped by the player car, along its column only
        Assert.Same(column, grid.GetCarAt(0, 4));
        Assert.True(grid.IsEmpty(0, 5));
        // The extents come as Tuples, which compare and print their items even when one is null.
        Assert.True(new TrafficTrouble.Tuple<string, int>(null, 1) == new TrafficTrouble.Tuple<string, int>(null, 1));
        Assert.False(new TrafficTrouble.Tuple<string, int>(null, 1).Equals(new TrafficTrouble.Tuple<string, int>("a", 1)));
        Assert.Equal("[, 1]", new TrafficTrouble.Tuple<string, int>(null, 1).ToString());
    }

    [Fact]
    public void GridAndHistoryRoundTripThroughTheSaveFormat()
    {
        Grid grid = Small();
        History.Reset();
        History.AddMove(new HistoryItem(grid.Cars[0], new Point(1, 2), new Point(0, 2)));
        History.AddMove(new HistoryItem(grid.Cars[2], new Point(0, 4), new Point(0, 3)));
        MemoryStream stream = new MemoryStream();
        // The writer leaves the stream open so it can be rewound and read.
        using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, true))
        {
            grid.WriteToStream(writer, 1);
            History.WriteToStream(writer, 1);
        }
        stream.Position = 0;
        Grid read = Grid.FromStream(new StreamReader(stream), 1);
        // History must be read by the same reader just after the grid, so a second reader skips
        // the grid again; the moves are bound to the cars of read.
        stream.Position = 0;
        StreamReader reader = new StreamReader(stream);
        Grid.FromStream(reader, 1);
        History.ReadFromStream(reader, 1, read);

        // == compares grid contents, and the HashSet check needs Equals and GetHashCode to agree.
        Assert.True(read == grid);
        Assert.Equal("+------+\n|....a.|\n|....a.|\n|.AA.a.|\n|......|\n|b.....|\n|b.....|\n+------+", read.ToString());
        Assert.Contains(read, new System.Collections.Generic.HashSet<Grid> { grid });
        Assert.False(read == null);
        Assert.Equal(LevelDifficulty.Easy, read.Difficulty);
        Assert.Equal(3, read.Number);
        // GetLastMove removes the move it returns: last written first, then the earlier one, then
        // an exception once History is empty.
        HistoryItem last = History.GetLastMove();
        Assert.Same(read.Cars[2], last.Car);
        Assert.Equal(new Point(0, 3), last.End);
        Assert.Same(read.Cars[0], History.GetLastMove().Car);
        Assert.Throws<NoHistoryException>(() => History.GetLastMove());
    }

    [Fact]
    public void AnUnknownFormatVersionIsRefused()
    {
        // Version 2 must raise exactly Exception, as Assert.Throws checks the exact type.
        Assert.Throws<Exception>(() => Grid.FromStream(Reader("Easy 3\n6 0 0\n"), 2));
        Assert.Throws<Exception>(() => History.ReadFromStream(Reader("0"), 2, Small()));
        Assert.Throws<Exception>(() => Small().WriteToStream(new StreamWriter(new MemoryStream()), 2));
    }

    /// <summary>
    /// Takes hints until there are none; returns how many moves that took.
    /// </summary>
    static int SolveByHints(Grid grid)
    {
        int moves = 0;
        // Each hint is applied by setting its car to End; moves counts the hints until GetHint
        // gives null.
        for (HistoryItem? hint = grid.GetHint(); hint != null; hint = grid.GetHint(), moves++)
            hint.Value.Car.GridCoords = hint.Value.End;
        return moves;
    }

    [Fact]
    public void HintFollowsAShortestSolution()
    {
        // 4x4: the vertical car must go down, for which the car below it must first go left: 3 moves.
        Grid grid = Grid.FromStream(Reader("Beginner 1\n4 3 1\n0 1 2 H\n2 0 2 V\n2 3 2 H\n"), 1);
        Point[] before = grid.Cars.Select(c => c.GridCoords).ToArray();
        // The search must leave every car where it found it.
        grid.GetHint();
        Assert.Equal(before, grid.Cars.Select(c => c.GridCoords)); // the search puts the cars back
        Assert.Equal(3, SolveByHints(grid));
        // In the 4-wide grid the length-2 player car ends with its right end at the edge: 2 + 2 =
        // 4.
        Assert.Equal(new Point(2, 1), grid.Cars[0].GridCoords);
        Assert.Null(grid.GetHint()); // solved

        // A vertical car of length 4 fills column 3, so there is no solution and GetHint gives
        // null, just as it does when solved.
        Grid blocked = Grid.FromStream(Reader("Beginner 1\n4 2 1\n0 1 2 H\n3 0 4 V\n"), 1);
        Assert.Null(blocked.GetHint());
    }

    [Fact]
    public void EveryShippedLevelIsSolvableAndHarderThanTheLast()
    {
        int lastMoves = 0, lastCars = 0;
        foreach (LevelDifficulty difficulty in Enum.GetValues(typeof(LevelDifficulty)))
        {
            Grid level = Grid.FromFile(difficulty, 1);
            Assert.Equal(difficulty, level.Difficulty);
            int moves = SolveByHints(level);
            // Difficulties in enum order must each need more hint moves than the one before and
            // have at least as many cars.
            Assert.True(moves > lastMoves && level.Cars.Length >= lastCars, difficulty + ": " + moves + " moves");
            // Once solved, the player car's right end reaches x = 6.
            Assert.Equal(6, level.Cars[0].X + level.Cars[0].Length);
            lastMoves = moves;
            lastCars = level.Cars.Length;
        }
    }

    [Fact]
    public void BitFieldReadsEachIndexOnly()
    {
        BitField bits = new BitField(10);
        bits[0] = true;
        bits[3] = true;
        bits[9] = true;
        // Clearing bit 3 must leave bits 0 and 9 set, and the later bit 6 must not touch the
        // others.
        bits[3] = false;
        bits[6] = true;
        for (int i = 0; i < 10; i++)
            Assert.Equal(i == 0 || i == 6 || i == 9, bits[i]);
    }
}
