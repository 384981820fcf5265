using System;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using TrafficTrouble.Core;
using TrafficTrouble.States;
using WellaNor.States;

namespace TrafficTrouble {
    public class Game : Microsoft.Xna.Framework.Game {
        private const string SAVE_GAME_FILE = "CURRENT_GAME.SAV"; // The name of the file to save the current game in
        public const byte LEVEL_FORMAT_VERSION = 1; // The current format of .ttl files that a Game can read from.

        /* A version number indicating the format of the level files
         * safed in strings. This is used to load .ttl files because they have been
         * written in different versions from which they cannot be loaded anyways, and
         * it should be able to save the current game in different versions as the device 
         * may be entirely replaced or the windows phone crashes, thus opening the possibility 
         * that the game resumes in a different version than the one used to save.
         * This must be changed whenever the format of .ttl files changes.
         */

        /* The game to execute
         */
        public static Game TrafficTroubleGame;

        /* The object used to configure the graphics.
         */
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        /* The width of the device in pixels.
        */
        public static int Width;

        /* The height of the device in pixels.
        */
        public static int Height;

        static Boolean takingScreenshot = false;
        static RenderTarget2D screenshot;
        static Action<Texture2D> screenshotCallback;

        public Game() {
            TrafficTroubleGame = this;
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            IsMouseVisible = true;
            // 333333 ticks of 100 ns is about 33.3 ms, so Update runs about 30 times a second.
            TargetElapsedTime = TimeSpan.FromTicks(333333);
            InactiveSleepTime = TimeSpan.FromSeconds(1);

            // Setup touch gestures
            TouchPanel.EnabledGestures = GestureType.Tap | GestureType.DoubleTap | GestureType.HorizontalDrag | GestureType.VerticalDrag | GestureType.Flick | GestureType.DragComplete;

        }

        protected override void Initialize() {
            graphics.PreferredBackBufferWidth = Width = 480;
            graphics.PreferredBackBufferHeight = Height = 800;
            graphics.ApplyChanges();

            IconButton.SetContent(GraphicsDevice, Content.Load<SpriteFont>("Game/ButtonIconFont"), Content.Load<SpriteFont>("Game/ButtonTextFont"));
            // TextButton needs its font before any TextButton is constructed.
            TextButton.SetContent(GraphicsDevice, Content.Load<SpriteFont>("Game/ButtonTextFont"));
            State.Initialize(Content);
            State.RegisterState(new LoadingState());
            State.RegisterState(new MainMenuState());
            State.RegisterState(new LevelSelectionState(GraphicsDevice));
            State.RegisterState(new GameState());

            // With Width 480 this dialog is 360 by 180 pixels.
            State.RegisterState(new DialogState(Dialog.Reset,
                GraphicsDevice, Content.Load<SpriteFont>("Dialog/TextFont"),
                                            (int)(Width * 3 / 4.0f), (int)(Width * 3 / 8.0f),
                                            "Are you sure you want to\nreset the level? Your history\nwill be lost.", "Reset", "Cancel"));
            // With Width 480 this dialog is 420 by 180 pixels.
            State.RegisterState(new DialogState(Dialog.BackToMenu,
                GraphicsDevice, Content.Load<SpriteFont>("Dialog/TextFont"),
                                            (int)(Width * 7 / 8.0f), (int)(Width * 3 / 8.0f),
                                            "Are you sure you want to leave\nthe level and return to the main\nmenu? Your history will be lost.", "Proceed to Menu", "Return to Game"));

            State.RegisterState(new DialogState(Dialog.BackToLevelSelection,
                GraphicsDevice, Content.Load<SpriteFont>("Dialog/TextFont"),
                                            (int)(Width * 3 / 4.0f), (int)(Width * 3 / 8.0f),
                                            "Are you sure you want to leave\nthe level and return to level\nselection? Your history will\nbe lost.", "Proceed to Level Selection", "Return to Game"));

            // Load saved game data
            LoadSavedGameData();

            base.Initialize();
        }

        protected override void LoadContent() {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            State.LoadStateContent();
            State.InitializeStates();
        }

        protected override void UnloadContent() { }

        protected override void Update(GameTime gameTime) {
            if (Keyboard.GetState().IsKeyDown(Keys.Escape)) Exit();
            
            State.UpdateState(gameTime.ElapsedGameTime.TotalSeconds);

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime) {
            GraphicsDevice.Clear(Color.Black);

            // When a screenshot was asked for, this one frame is drawn into the render target
            // instead of the screen.
            if (takingScreenshot)
                GraphicsDevice.SetRenderTarget(screenshot);

            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend); // Use AlphaBlend to display non-black parts as transluscent
            State.DrawState(spriteBatch);
            spriteBatch.End();

            if (takingScreenshot) {
                // Unbinding first lets the callback use the texture. Clearing the request
                // afterwards makes later frames draw to the screen again.
                GraphicsDevice.SetRenderTarget(null);
                takingScreenshot = false;
                screenshotCallback(screenshot);
                screenshot = null;
                screenshotCallback = null;
            }

            base.Draw(gameTime);
        }

        /* Draws the current state onto the GraphicsDevice.
         */

        public void Draw() {
            // Draws a frame outside the game loop with an empty GameTime.
            Draw(new GameTime());
        }

        /* Exits the game.
         */

        public static void ExitGame() {
            TrafficTroubleGame.Exit();
        }

        public static void StartGetScreenshot(Action<Texture2D> callback) {
            // The capture happens at the next Draw, sized by Width and Height.
            takingScreenshot = true;
            screenshot = new RenderTarget2D(TrafficTroubleGame.GraphicsDevice, Game.Width, Game.Height);
            screenshotCallback = callback;
        }

        public enum Dialog {
            Reset, BackToMenu, BackToLevelSelection
        }

        /* Saves the current game before being deactivated or closed.
         */
        protected override void OnExiting(Object sender, EventArgs args) {
            // Both exit and deactivation save, and a later save replaces the earlier one.
            SaveCurrentGameData();

            base.OnExiting(sender, args);
        }

        /* Saves the current game before being deactivated or closed.
         */
        protected override void OnDeactivated(Object sender, EventArgs args) {
            SaveCurrentGameData();

            base.OnDeactivated(sender, args);
        }

        /* Loads the previously saved game after the game is reactivated.
         */
        protected override void OnActivated(Object sender, EventArgs args) {
            // MonoGame activates the game before Initialize registers the states (Initialize loads the saved game then).
            if (State.States.ContainsKey(typeof(GameState)))
                LoadSavedGameData();

            base.OnActivated(sender, args);
        }

        private void SaveCurrentGameData() {
            State currentState = State.GetCurrentState();
            // Delete previously saved game data from save file, whether or not there is a game to save now
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            // The old save is removed first, so leaving from any other state leaves no save file
            // and the next start loads nothing.
            if (store.FileExists(SAVE_GAME_FILE)) store.DeleteFile(SAVE_GAME_FILE);

            // Game only contains actual user progress if it is: Game itself, the reset dialog (no changes in level or history yet) or when a user selects to leave the level
            if (currentState.ID is Type && (Type)currentState.ID == typeof(GameState)
                    || currentState.ID is Dialog && ((Dialog)currentState.ID == Dialog.Reset
                            || (Dialog)currentState.ID == Dialog.BackToLevelSelection || (Dialog)currentState.ID == Dialog.BackToMenu)) {
                // Save game as level file's byte stream
                GameState gs = (GameState)State.States[typeof(GameState)];

                // The file holds one raw version byte, then the level and the history as text in
                // that format. LoadSavedGameData reads them back in the same order.
                using (IsolatedStorageFileStream fileStream = store.CreateFile(SAVE_GAME_FILE)) {
                    fileStream.WriteByte(Game.LEVEL_FORMAT_VERSION);
                    // Disposing the writer flushes the text before the file stream closes.
                    using (StreamWriter stream = new StreamWriter(fileStream)) {
                        gs.Level.WriteToStream(stream, Game.LEVEL_FORMAT_VERSION);
                        History.WriteToStream(stream, Game.LEVEL_FORMAT_VERSION);
                    }
                }
            }
        }

        /// <summary>
        /// Needs GameState and LoadingState already registered. It replaces GameState.Level and
        /// tells LoadingState to go to the game; with no save file nothing changes.
        /// </summary>
        private void LoadSavedGameData() {
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();

            // Load game data from save file
            if (store.FileExists(SAVE_GAME_FILE)) {
                GameState gameState = (GameState)State.States[typeof(GameState)];
                using (IsolatedStorageFileStream fileStream = store.OpenFile(SAVE_GAME_FILE, FileMode.Open)) {
                    // The reader is made only after the version byte is read, so that byte is not
                    // taken as text.
                    Byte version = (Byte)fileStream.ReadByte();

                    using (StreamReader stream = new StreamReader(fileStream)) {
                        // The level is read first because the history is read against that level.
                        gameState.Level = Grid.FromStream(stream, version);
                        History.ReadFromStream(stream, version, gameState.Level);
                    }
                }

                ((LoadingState)State.States[typeof(LoadingState)]).SwitchToGameState = true;
                ((LoadingState)State.States[typeof(LoadingState)]).GameLevel = gameState.Level;
            }
        }
    }
}
