/*
 * Plays the real game frame by frame, feeding touches through MouseTouchScreen.Touch and then
 * calling RunOneFrame so the game sees them. Each test starts from NewGame, which clears the
 * static State.States and builds and runs one frame of a fresh Game after the constructor deletes
 * any saved game. Tap and Drag turn screen points into press, move and release events, each in its
 * own frame. Assertions read the current state, static History and private fields through
 * reflection. Script runs game.Run with scheduled actions for tests that need the game to exit.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using TrafficTrouble;
using TrafficTrouble.Core;
using TrafficTrouble.States;
using WellaNor.States;
using Xunit;
using Game = TrafficTrouble.Game;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The game, played through a real Game with touches through the touch-screen stand-in.
/// </summary>
public class GameTests
{
    // The grid is 6 squares of 80 px, from y = 160; the buttons are at the top and bottom of the screen.
    static readonly Vector2 Play = new Vector2(240, 260), Quit = new Vector2(240, 540), FirstLevel = new Vector2(60, 140);
    static readonly Vector2 Undo = new Vector2(45, 45), Reset = new Vector2(240, 35), Hint = new Vector2(450, 35);
    static readonly Vector2 Back = new Vector2(35, 765), Menu = new Vector2(445, 765);
    static readonly Vector2 FirstAnswer = new Vector2(150, 475), SecondAnswer = new Vector2(330, 475);

    // Games are kept, never disposed nor finalized: once one is, Mesa crashes in the next Game.Run() (seen here).
    static readonly List<Game> Games = new List<Game>();
    /// <summary>
    /// The Game under test; the resume test replaces it with a second one.
    /// </summary>
    Game game;

    /// <summary>
    /// The isolated store the tests check for the saved game file CURRENT_GAME.SAV.
    /// </summary>
    static IsolatedStorageFile Store { get { return IsolatedStorageFile.GetUserStoreForApplication(); } }

    static Game NewGame()
    {
        // State.States is static and indexed by state type, so without clearing it a new Game
        // could find the previous Game's screens.
        State.States.Clear();
        Game game = new Game();
        Games.Add(game);
        // One frame brings up the first screen, which StartsOnTheMainMenuIn480x800 checks at once.
        game.RunOneFrame();
        return game;
    }

    public GameTests()
    {
        // A saved game makes the next start resume a level, as the resume test shows, so it is
        // removed to start every test on the main menu.
        if (Store.FileExists("CURRENT_GAME.SAV")) Store.DeleteFile("CURRENT_GAME.SAV");
        game = NewGame();
    }

    static Vector2 Square(int x, int y)
    {
        // Centre of a grid square, e.g. (3,2) gives (280, 360).
        return new Vector2(x * 80 + 40, 160 + y * 80 + 40);
    }

    void Frames(int count)
    {
        for (int i = 0; i < count; i++) game.RunOneFrame();
    }

    void Tap(Vector2 at)
    {
        // Press and release go in separate frames so the game sees the finger down before it
        // lifts.
        MouseTouchScreen.Touch(TouchLocationState.Pressed, at);
        Frames(1);
        MouseTouchScreen.Touch(TouchLocationState.Released, at);
        Frames(1);
    }

    void Drag(Vector2 from, Vector2 by, Action halfway = null)
    {
        MouseTouchScreen.Touch(TouchLocationState.Pressed, from);
        Frames(1);
        // Four equal steps, e.g. by (-112,0) moves to -28, -56, -84 and -112 px. The halfway
        // action runs after the second step's frame while the finger is still down.
        for (int i = 1; i <= 4; i++)
        {
            MouseTouchScreen.Touch(TouchLocationState.Moved, from + by * i / 4);
            Frames(1);
            if (i == 2 && halfway != null) halfway();
        }
        MouseTouchScreen.Touch(TouchLocationState.Released, from + by);
        Frames(1);
    }

    Color[] Screenshot()
    {
        Color[] pixels = null;
        // The callback gets the next drawn frame, which Frames(1) produces. The size check runs
        // inside the callback, and pixels stays null if the callback never ran.
        Game.StartGetScreenshot(texture =>
        {
            Assert.Equal(new Point(480, 800), new Point(texture.Width, texture.Height));
            pixels = new Color[texture.Width * texture.Height];
            texture.GetData(pixels);
        });
        Frames(1);
        return pixels;
    }

    static object Private(object owner, string name)
    {
        // Looks for a non-public instance field first, then a property of that name; a name that
        // is neither fails on the missing property.
        FieldInfo field = owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
        return field != null ? field.GetValue(owner)
            : owner.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
    }

    static GameState GameScreen { get { return (GameState)State.States[typeof(GameState)]; } }

    /// <summary>
    /// Text such as "Moves: 02" from the game screen's private move counter button.
    /// </summary>
    static string MovesShown { get { return ((TextButton)Private(GameScreen, "NumMovesButton")).Text; } }

    /// <summary>
    /// Main menu, Play, the Beginner level (player car at (3,2), a car at (5,2) blocks it).
    /// </summary>
    void OpenBeginner()
    {
        // Six frames, as in the selection test, after which every difficulty's first thumbnail is
        // loaded.
        Tap(Play);
        Frames(6);
        Tap(FirstLevel);
    }

    [Fact]
    public void StartsOnTheMainMenuIn480x800()
    {
        Assert.IsType<MainMenuState>(State.GetCurrentState());
        Assert.Equal(480, game.GraphicsDevice.PresentationParameters.BackBufferWidth);
        Assert.Equal(800, game.GraphicsDevice.PresentationParameters.BackBufferHeight);
    }

    [Fact]
    public void QuitEndsTheGame()
    {
        // Press on the first frame, release on the second; if Quit did not end the game, the
        // script would exit on frame 7 and set ExitedByScript.
        Script script = new Script(game, () => MouseTouchScreen.Touch(TouchLocationState.Pressed, Quit),
            () => MouseTouchScreen.Touch(TouchLocationState.Released, Quit));
        game.Components.Add(script);
        game.Run(); // returns only when the game exits
        Assert.False(script.ExitedByScript);
    }

    [Fact]
    public void LevelSelectionShowsEachDifficultyAndSwipesChangeIt()
    {
        Tap(Play);
        Assert.IsType<LevelSelectionState>(State.GetCurrentState());
        Frames(6);
        // One thumbnail array per difficulty.
        Texture2D[][] levels = (Texture2D[][])Private(State.GetCurrentState(), "Thumbnails");
        foreach (Texture2D[] thumbnails in levels)
            Assert.NotNull(thumbnails[0]);
        // A 300 px swipe to the left turns to the next difficulty; after two of its four steps,
        // 150 px, the page is mid-slide.
        Drag(new Vector2(400, 500), new Vector2(-300, 0), () =>
        {
            // Halfway, Easy's thumbnail (20 px in, 100 px down on its page) has come in from the right.
            Color[] pixels = Screenshot(), easy = new Color[95 * 95];
            levels[1][0].GetData(easy);
            // Screen x of Easy's thumbnail, from the private page offset; it must lie fully on
            // screen for the pixel index below to hit the thumbnail.
            int left = 500 + (int)(float)Private(State.GetCurrentState(), "XOffset");
            Assert.InRange(left, 0, 480 - 95);
            // Thumbnail pixel (30,40) should appear at screen (left+30, 100+40) in the 480-px-wide
            // frame.
            Assert.Equal(easy[40 * 95 + 30], pixels[(100 + 40) * 480 + left + 30]); // on the player car
        });
        // Left again, then right: two swipes forward and one back from Beginner leave Easy.
        Drag(new Vector2(400, 500), new Vector2(-300, 0));
        Drag(new Vector2(100, 500), new Vector2(300, 0));
        Tap(FirstLevel);
        Assert.IsType<GameState>(State.GetCurrentState());
        Assert.Equal(LevelDifficulty.Easy, GameScreen.Level.Difficulty);
    }

    [Fact]
    public void DraggingSlidesSnapsAndCountsMoves()
    {
        OpenBeginner();
        // Cars[0] is the player car.
        Car player = GameScreen.Level.Cars[0];
        Drag(Square(3, 2), new Vector2(160, 0)); // blocked by the car at (5,2)
        Assert.Equal(new Point(3, 2), player.GridCoords);
        Assert.Equal(0, History.Length);
        // 1.4 squares of 80 px rounds to one square, so (3,2) becomes (2,2).
        Drag(Square(3, 2), new Vector2(-112, 0)); // 1.4 squares: snaps to one square
        Assert.Equal(new Point(2, 2), player.GridCoords);
        // 400 px is five squares, but only two lie free before x = 0. The two drags that moved the
        // car each add one History entry.
        Drag(Square(2, 2), new Vector2(-400, 0)); // stops at the grid's edge
        Assert.Equal(new Point(0, 2), player.GridCoords);
        Assert.Equal(2, History.Length);
        Assert.Equal("Moves: 02", MovesShown);

        // Undo puts the car back at the start of the last move and lowers the counter.
        Tap(Undo);
        Assert.Equal(new Point(2, 2), player.GridCoords);
        Assert.Equal("Moves: 01", MovesShown);
    }

    [Fact]
    public void ResetAsksThenReloadsOrCancels()
    {
        OpenBeginner();
        Drag(Square(3, 2), new Vector2(-80, 0));
        // With a move made, Reset opens a dialog: the second answer keeps the move, the first
        // reloads the level and clears History.
        Tap(Reset);
        Assert.Equal(Game.Dialog.Reset, State.GetCurrentState().ID);
        Tap(SecondAnswer);
        Assert.IsType<GameState>(State.GetCurrentState());
        Assert.Equal(1, History.Length);
        Tap(Reset);
        Tap(FirstAnswer);
        Assert.Equal(new Point(3, 2), GameScreen.Level.Cars[0].GridCoords);
        Assert.Equal(0, History.Length);
        Assert.Equal("Moves: 00", MovesShown);
    }

    [Fact]
    public void MenuAsksOnlyWhenThereAreMoves()
    {
        OpenBeginner();
        // With no moves, Menu leaves at once; after a move it asks first.
        Tap(Menu);
        Assert.IsType<MainMenuState>(State.GetCurrentState());
        OpenBeginner();
        Drag(Square(3, 2), new Vector2(-80, 0));
        Tap(Menu);
        Assert.Equal(Game.Dialog.BackToMenu, State.GetCurrentState().ID);
        Tap(SecondAnswer);
        Assert.IsType<GameState>(State.GetCurrentState());
        Tap(Menu);
        Tap(FirstAnswer);
        Assert.IsType<MainMenuState>(State.GetCurrentState());
        Assert.Equal(0, History.Length);
    }

    [Fact]
    public void BackLeavesForLevelSelection()
    {
        OpenBeginner();
        // Back with no moves goes straight to level selection; with a move it asks, and the first
        // answer clears History.
        Tap(Back);
        Assert.IsType<LevelSelectionState>(State.GetCurrentState());
        Tap(FirstLevel);
        Drag(Square(3, 2), new Vector2(-80, 0));
        Tap(Back);
        Assert.Equal(Game.Dialog.BackToLevelSelection, State.GetCurrentState().ID);
        Tap(SecondAnswer);
        Assert.IsType<GameState>(State.GetCurrentState());
        Tap(Back);
        Tap(FirstAnswer);
        Assert.IsType<LevelSelectionState>(State.GetCurrentState());
        Assert.Equal(0, History.Length);
        Tap(FirstLevel);
        Assert.Equal(LevelDifficulty.Beginner, GameScreen.Level.Difficulty); // the drag's gestures did not swipe
        Assert.Equal("Moves: 00", MovesShown);
    }

    [Fact]
    public void HintMakesOneMoveThatUndoTakesBack()
    {
        OpenBeginner();
        // Positions indexed like Level.Cars, for comparing after the hint.
        Point[] before = Array.ConvertAll(GameScreen.Level.Cars, c => c.GridCoords);
        Tap(Hint);
        Assert.Equal(1, History.Length);
        Assert.Equal("Moves: 01", MovesShown);
        // Exactly one car changed square.
        Assert.Single(Array.FindAll(GameScreen.Level.Cars, c => c.GridCoords != before[Array.IndexOf(GameScreen.Level.Cars, c)]));
        Tap(Undo);
        Assert.Equal(before, Array.ConvertAll(GameScreen.Level.Cars, c => c.GridCoords));
    }

    [Fact]
    public void LeavingInALevelSavesItAndTheNextStartResumesIt()
    {
        OpenBeginner();
        Drag(Square(3, 2), new Vector2(-80, 0));
        // A script with no actions exits five frames later while the level is open, so the level
        // should be saved and resumed with its move and History.
        game.Components.Add(new Script(game));
        game.Run(); // the script exits the game

        game = NewGame();
        Assert.IsType<GameState>(State.GetCurrentState());
        Assert.Equal(new Point(2, 2), GameScreen.Level.Cars[0].GridCoords);
        Assert.Equal("Moves: 01", MovesShown);
        Tap(Undo);
        Assert.Equal(new Point(3, 2), GameScreen.Level.Cars[0].GridCoords);

        // Leaving through Menu and quitting leaves nothing to resume.
        Tap(Menu);
        game.Components.Add(new Script(game));
        game.Run();
        Assert.False(Store.FileExists("CURRENT_GAME.SAV"));
    }

    [Fact]
    public void TopLeftCornerTogglesTheDebugOverlay()
    {
        OpenBeginner();
        // A tap at the very corner flips the private debugging flag, and a second tap turns it
        // off.
        Tap(new Vector2(5, 5));
        Assert.True((bool)Private(GameScreen, "debugging"));
        // The finger stays down, so the debug drawing has a touched square to show for two frames.
        MouseTouchScreen.Touch(TouchLocationState.Pressed, Square(3, 2));
        Frames(2); // draws the touched square and its car
        Tap(new Vector2(5, 5));
        Assert.False((bool)Private(GameScreen, "debugging"));
    }

    [Fact]
    public void ScreenshotHandsTheNextFrameToTheCallback()
    {
        Color[] pixels = Screenshot();
        // Read at x = 100, y = 230 of the main menu.
        Assert.Equal(new Color(0x3a, 0x5f, 0x8a), pixels[230 * 480 + 100]); // the Play button
    }

    [Fact]
    public void Draw9PatchKeepsCornersAndStretchesTheCentre()
    {
        // 7x7: guides at (3,0) and (0,3); inside the border, columns and rows 1-2 | 3 | 4-5.
        Texture2D tex = new Texture2D(game.GraphicsDevice, 7, 7);
        Color[] data = new Color[49];
        for (int y = 1; y < 6; y++)
            for (int x = 1; x < 6; x++)
                data[y * 7 + x] = x == 3 && y == 3 ? Color.Red : x == 3 || y == 3 ? Color.Green : Color.Blue;
        // Black guide pixels at (3,0) and (0,3) mark the stretching column and row; the rest of
        // the outer border stays transparent.
        data[3] = data[3 * 7] = Color.Black;
        tex.SetData(data);
        RenderTarget2D target = new RenderTarget2D(game.GraphicsDevice, 20, 10);
        game.GraphicsDevice.SetRenderTarget(target);
        game.GraphicsDevice.Clear(Color.Transparent);
        SpriteBatch g = new SpriteBatch(game.GraphicsDevice);
        // Point sampling keeps stretched pixels from blending with their neighbours, so each
        // asserted colour is exact.
        g.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, null, null);
        new Patch().Draw(g, tex, 20, 10);
        g.End();
        game.GraphicsDevice.SetRenderTarget(null);
        Color[] drawn = new Color[200];
        target.GetData(drawn);
        // Into 20x10, the 2x2 blue corners keep their size, the red centre fills columns 2-17 and
        // rows 2-7, and the green edges stretch between the corners; the guide border itself is
        // not drawn, so (0,0) is blue.
        Assert.Equal(Color.Blue, drawn[0]);
        Assert.Equal(Color.Blue, drawn[1 * 20 + 1]);
        Assert.Equal(Color.Green, drawn[0 * 20 + 2]);
        Assert.Equal(Color.Green, drawn[0 * 20 + 17]);
        Assert.Equal(Color.Blue, drawn[9 * 20 + 18]);
        Assert.Equal(Color.Red, drawn[2 * 20 + 2]);
        Assert.Equal(Color.Red, drawn[7 * 20 + 17]);
        Assert.Equal(Color.Green, drawn[8 * 20 + 10]);
    }

    class Patch : WellaNor.Graphics.Control
    {
        /// <summary>
        /// Exposes Control's Draw9Patch to the test.
        /// </summary>
        public void Draw(SpriteBatch g, Texture2D tex, int width, int height) { Draw9Patch(g, tex, width, height); }
    }

    /// <summary>
    /// Runs one action a frame; five frames after the last, exits the game if it still runs.
    /// </summary>
    class Script : GameComponent
    {
        Action[] frames;
        int frame;
        public bool ExitedByScript { get; private set; }

        public Script(Microsoft.Xna.Framework.Game game, params Action[] frames) : base(game) { this.frames = frames; }

        public override void Update(GameTime gameTime)
        {
            // Actions run on frames 0 to n-1, and the exit on frame n+5; with no actions it exits
            // on frame 5.
            if (frame < frames.Length) frames[frame]();
            else if (frame == frames.Length + 5)
            {
                ExitedByScript = true;
                TrafficTrouble.Game.ExitGame();
            }
            frame++;
        }
    }
}
