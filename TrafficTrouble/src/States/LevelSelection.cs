using System;
using System.Linq;

using WellaNor.Graphics;
using WellaNor.States;
using TrafficTrouble.Core;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace TrafficTrouble.States
{
    /// <summary>
    /// State where the user selects the level they would like to play.
    /// </summary>
    public class LevelSelectionState : State
    {
        #region Content
        /// <summary>
        /// Keys for the content loaded in LoadContent.
        /// </summary>
        enum Content
        {
            Background,
            Button,
            ThumbnailOverlay,
            Heading,
            NumberFont,
        }
        #endregion

        #region Constants
        private const int NUM_COLUMNS = 4;
        private const float BUTTON_MARGIN = 20;
        /// <summary>
        /// Each update keeps 95% of the scroll speed, so a flick slows down. A speed of 100 falls
        /// to 0.05 or below after about 150 updates and is then set to zero.
        /// </summary>
        private const float VELOCITY_MULTIPLIER = 0.95f;
        private const float TAP_TO_DRAG_DISTANCE = 10;
        #endregion

        /// <summary>
        /// Furthest scroll per difficulty, so the last row can be brought into view but no further.
        /// It is 0 when all rows fit.
        /// </summary>
        private float[] MaxYPositions;

        /// <summary>
        /// Buttons are square and sized by the outline texture's height.
        /// </summary>
        private float ButtonSize { get { return GetTexture(Content.Button).Height; } }
        private float HeadingHeight { get { return GetTexture(Content.Heading).Height; } }

        #region Fields/Properties
        private GraphicsDevice GraphicsDevice
        {
            get;
            set;
        }
        private LevelDifficulty CurrentDifficulty
        {
            get;
            set;
        }

        /// <summary>
        /// YPosition is how far the rows are scrolled up, in pixels. YVelocity is added to it each
        /// update.
        /// </summary>
        float YVelocity = 0;
        float YPosition = 0;

        /// <summary>
        /// Thumbnails are built one per update, by difficulty and then by number. These fields
        /// track the next one to build.
        /// </summary>
        LevelDifficulty HighestDifficultyLoaded = LevelDifficulty.Beginner;
        int HighestLevelNumberLoaded = 1;
        bool DoneLoading = false;

        /// <summary>
        /// Holds -1 when no level is pressed. A release must land on this same index to open the
        /// level, and any drag clears it.
        /// </summary>
        int LevelNumberTouched = -1;

        /// <summary>
        /// Horizontal drag distance in pixels. If it passes half the screen width, the difficulty
        /// changes when the drag ends.
        /// </summary>
        float XOffset = 0;
        bool ScrollingHorizontally = false;

        private Texture2D[][] Thumbnails
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Initialises a new instance of LevelSelectionState with a given GraphicsDevice.
        /// </summary>
        /// <param name="device">The GraphicsDevice to use for rendering.</param>
        public LevelSelectionState(GraphicsDevice device)
            : base(typeof(LevelSelectionState))
        {
            CurrentDifficulty = LevelDifficulty.Beginner;

            // One slot per level. Slots stay null until Update builds them, and Draw skips null
            // slots.
            Thumbnails = new Texture2D[Difficulty.NumDifficulties][];
            for (int i = 0; i < Difficulty.NumDifficulties; i++)
                Thumbnails[i] = new Texture2D[Grid.GetNumLevelsOfDifficulty((LevelDifficulty)i)];

            GraphicsDevice = device;
        }

        /// <summary>
        /// Called when the state is initialized.
        /// </summary>
        protected override void Initialize()
        {
            MaxYPositions = new float[Difficulty.NumDifficulties];

            for (int i = 0; i < Difficulty.NumDifficulties; i++)
            {
                // Get the number of rows.
                int rows = (int)Math.Ceiling(Grid.GetNumLevelsOfDifficulty((LevelDifficulty)i) / (double)NUM_COLUMNS);

                // Get the height of the screen, minus the header height.
                float usableHeight = Game.Height - HeadingHeight;
                // For example, 30 levels in 4 columns make 8 rows. With 100-pixel buttons and
                // 20-pixel margins that is 960 pixels, so a usable height of 700 allows scrolling
                // by 260.
                MaxYPositions[i] = ((rows) * (ButtonSize + BUTTON_MARGIN)) - usableHeight;
                if (MaxYPositions[i] < 0)
                    MaxYPositions[i] = 0;
            }
        }

        /// <summary>
        /// Called when the state is switched to: the gestures made in other states are not meant for it.
        /// </summary>
        protected override void GetSwitchedTo(object prevStateID, object[] data)
        {
            Touch.Gestures.Clear(); // Reading the gestures takes them from the queue.
        }

        /// <summary>
        /// Called to load content from the content manager.
        /// </summary>
        protected override void LoadContent()
        {
            LoadContent<SpriteFont>("LevelSelection/NumberFont", Content.NumberFont);
            LoadTexture("LevelSelection/Background", Content.Background);
            LoadTexture("LevelSelection/LevelOutline", Content.Button);
            LoadTexture("LevelSelection/LevelThumbnailOverlay", Content.ThumbnailOverlay);
            LoadTexture("LevelSelection/Heading", Content.Heading);
        }

        /// <summary>
        /// Called to update the state.
        /// </summary>
        /// <param name="gameTime">The amount of time that has passed since the last update.</param>
        protected override void Update(double gameTime)
        {
            // Load the next thumbnail.
            if (!DoneLoading)
            {
                // Level numbers start at 1, array slots at 0.
                Thumbnails[(int)HighestDifficultyLoaded][HighestLevelNumberLoaded - 1] = GetThumbnail(HighestDifficultyLoaded, HighestLevelNumberLoaded);
                HighestLevelNumberLoaded++;

                // If we're about to move to the next difficulty, go to the next difficulty.
                if (HighestLevelNumberLoaded > Grid.GetNumLevelsOfDifficulty(HighestDifficultyLoaded))
                {
                    HighestLevelNumberLoaded = 1;

                    // Master is taken as the last difficulty. After its last level, loading stops
                    // for good.
                    if (HighestDifficultyLoaded != LevelDifficulty.Master)
                        HighestDifficultyLoaded++;
                    else
                        DoneLoading = true;
                }
            }

            // Check to see if the user touched a button or value of difficulty.
            TouchCollection touchLocations = Touch.Touches;
            foreach (TouchLocation location in touchLocations)
            {
                // Touch was pressed or released.
                if (location.State == TouchLocationState.Pressed || location.State == TouchLocationState.Released)
                {
                    // Figure out which number the user has touched.
                    int index = IndexFromLoc(location.Position);

                    // A touch that hits no level button but lies below the heading stops any flick
                    // in progress.
                    if (index != -1)
                    {
                        if (location.State == TouchLocationState.Pressed)
                        {
                            LevelNumberTouched = index;
                        }
                        else if (location.State == TouchLocationState.Released)
                        {
                            // The user tapped on the location!
                            if (LevelNumberTouched == index)
                            {
                                // The index starts at 0, while level numbers start at 1.
                                SwitchToState(typeof(GameState), Grid.FromFile(CurrentDifficulty, index + 1));
                            }
                            // Cleared on every release over a button, whether or not it matched.
                            LevelNumberTouched = -1;
                        }
                    }
                    else
                    {
                        // Stop scrolling if the user's touched the screen.
                        if (location.Position.Y >= HeadingHeight)
                            YVelocity = 0;
                    }
                }
            }

            // Process any gestures the user has made.
            foreach (GestureSample gesture in Touch.Gestures)
            {
                // Gestures are read after the raw touches, so a drag in the same update can cancel
                // a press recorded above.
                switch (gesture.GestureType)
                {
                    // XOffset is held at 0 on the first and last difficulty, so there is nothing
                    // to drag in beyond them.
                    case GestureType.HorizontalDrag:
                        // The user's done a horizontal drag. We should scroll horizontally.
                        ScrollingHorizontally = true;

                        // Cancel selection of numbers with horizontal drag
                        LevelNumberTouched = -1;

                        // Offset the XOffset to show the things we want.
                        XOffset += gesture.Delta.X;

                        // Don't allow the user to scroll away if we're at the last difficulty.
                        if ((CurrentDifficulty == 0 && XOffset > 0) || ((int)CurrentDifficulty == Difficulty.NumDifficulties - 1 && XOffset < 0))
                            XOffset = 0;

                        break;

                    case GestureType.Flick:
                        // Is the change bigger than the horizontal change? Scroll vertically.
                        if (Math.Abs(gesture.Delta.Y) > Math.Abs(gesture.Delta.X))
                        {
                            // The sign is flipped because YPosition grows as the rows move up.
                            YVelocity -= gesture.Delta.Y;
                        }
                        // Otherwise, change the difficulty.
                        else
                        {
                            // Move right.
                            if (gesture.Delta.X < 0 && CurrentDifficulty != LevelDifficulty.Master)
                                CurrentDifficulty++;
                            // Move left.
                            else if (gesture.Delta.X > 0 && CurrentDifficulty != LevelDifficulty.Beginner)
                                CurrentDifficulty--;
                            // The flick has changed the difficulty: the drag it ends must not change it again.
                            XOffset = 0;
                        }

                        break;

                    case GestureType.VerticalDrag:
                        // Scroll vertically along with the drag, which cancels the selection of numbers.
                        LevelNumberTouched = -1;
                        // Dragging down gives a positive delta and scrolls back toward the top.
                        YPosition -= gesture.Delta.Y;
                        break;

                    case GestureType.DragComplete:
                        // We were scrolling horizontally.
                        if (ScrollingHorizontally)
                        {
                            ScrollingHorizontally = false;

                            // A drag of more than half the screen width shows the neighbouring
                            // difficulty. On a 480-wide screen, -250 moves to the next one. The
                            // clamp in HorizontalDrag keeps this from passing the first or last
                            // difficulty.
                            if (XOffset <= -Game.Width / 2f)
                                CurrentDifficulty++;
                            else if (XOffset >= Game.Width / 2f)
                                CurrentDifficulty--;

                            XOffset = 0;
                        }
                        break;
                }
            }

            YVelocity *= VELOCITY_MULTIPLIER;
            if (Math.Abs(YVelocity) <= 0.05f)
                YVelocity = 0;
            YPosition += YVelocity;

            // Clamped after the speed is applied, so neither a flick nor a drag scrolls above the
            // first row or past the last.
            if (YPosition < 0)
                YPosition = 0;
            if (YPosition > MaxYPositions[(int)CurrentDifficulty])
                YPosition = MaxYPositions[(int)CurrentDifficulty];

            base.Update(gameTime);
        }

        /// <summary>
        /// Gets a thumbnail.
        /// </summary>
        /// <param name="difficulty">The difficulty of the thumbnail.</param>
        /// <param name="number">The number of the thumbnail.</param>
        /// <returns>The thumbnail at the given difficulty and number.</returns>
        private Texture2D GetThumbnail(LevelDifficulty difficulty, int number)
        {
            // Load in the level.
            Grid grid = Grid.FromFile(difficulty, number);

            // Set up a render target
            RenderTarget2D renderTarget = new RenderTarget2D(GraphicsDevice, GetTexture(Content.ThumbnailOverlay).Width, GetTexture(Content.ThumbnailOverlay).Height);

            SpriteBatch spriteBatch = new SpriteBatch(GraphicsDevice);

            // The level is drawn into an off-screen target the size of the overlay texture.
            GraphicsDevice.SetRenderTarget(renderTarget);

            grid.RenderToTarget(spriteBatch, new Vector2(renderTarget.Width, renderTarget.Height), Color.Black);

            // The target must be unset before GetData, because a render target still set on the
            // device cannot be read.
            GraphicsDevice.SetRenderTarget(null);

            // RenderTarget2D derives from Texture2D, so the target itself becomes the thumbnail.
            Texture2D texture = renderTarget;

            Color[] bytes = new Color[texture.Width * texture.Height];
            // The target was created at the overlay's size, so both arrays have one entry per
            // pixel.
            Color[] overlay = new Color[GetTexture(Content.ThumbnailOverlay).Width * GetTexture(Content.ThumbnailOverlay).Height];

            texture.GetData(bytes);
            GetTexture(Content.ThumbnailOverlay).GetData(overlay);

            for (int i = 0; i < bytes.Length; i++)
            {
                // Each channel is scaled by the overlay's channel: 255 keeps it, 0 clears it, and
                // 128 takes 200 down to 100.
                bytes[i].A = (byte)(bytes[i].A * (overlay[i].A / 255f));
                bytes[i].R = (byte)(bytes[i].R * (overlay[i].R / 255f));
                bytes[i].G = (byte)(bytes[i].G * (overlay[i].G / 255f));
                bytes[i].B = (byte)(bytes[i].B * (overlay[i].B / 255f));
            }

            texture.SetData(bytes);

            return texture;
        }

        /// <summary>
        /// Draws the current difficulty and its neighbours, each shifted by a full screen width, so
        /// XOffset slides them in during a drag. Levels whose thumbnail is not built yet show only
        /// the outline and number.
        /// </summary>
        protected override void  Draw(SpriteBatch g)
        {
	        // Draw the background.
            g.Draw(GetTexture(Content.Background), new Rectangle(0, 0, Game.Width, Game.Height), Color.White);

            // Draw the header.
            g.Draw(GetTexture(Content.Heading), Vector2.Zero, Color.White);

            // Go through the difficulties, drawing from one to the left to one to the right.
            for (int i = Math.Max((int)CurrentDifficulty - 1, 0); i <= (int)CurrentDifficulty + 1 && i < Difficulty.NumDifficulties; i++)
            {
                // Run through the number of rows.
                for (int y = 0; y < Thumbnails[i].Length; y++)
                {
                    // Run through the columns, which are static.
                    for (int x = 0; x < NUM_COLUMNS && y * NUM_COLUMNS + x < Thumbnails[i].Length; x++)
                    {
                        Texture2D thumbnail = Thumbnails[i][y * NUM_COLUMNS + x];

                        // With 100-pixel buttons and 20-pixel margins, column 2 starts at x = 20 +
                        // 2 * 120 = 260.
                        Vector2 drawPosition = new Vector2(BUTTON_MARGIN + x * (ButtonSize + BUTTON_MARGIN), HeadingHeight + BUTTON_MARGIN + y * (ButtonSize + BUTTON_MARGIN) - YPosition) + (new Vector2(i - (int)CurrentDifficulty, 0) * Game.Width);

                        // If the thumbnail has been loaded, draw it.
                        if (thumbnail != null)
                            g.Draw(thumbnail, drawPosition + new Vector2(XOffset, 0), Color.White);

                        // Draw the overlay for the level selection thumbnail.
                        g.Draw(GetTexture(Content.Button), drawPosition + new Vector2(XOffset, 0), Color.White);

                        // Draw the number on top.
                        String text = (IndexFromXY(x, y) + 1).ToString();
                        Vector2 size = GetContent<SpriteFont>(Content.NumberFont).MeasureString(text);
                        Vector2 offset = drawPosition + (((new Vector2(ButtonSize)) - size) / 2) + new Vector2(XOffset, 0);
                        g.DrawString(GetContent<SpriteFont>(Content.NumberFont), text, offset, Color.White);
                    }
                }
            }
        }

        private int IndexFromXY(int x, int y)
        {
            // Row-major order: with 4 columns, x 1 and y 2 give index 9.
            return x + (y * NUM_COLUMNS);
        }

        private Point XYFromIndex(int index)
        {
            return new Point(index % NUM_COLUMNS, index / NUM_COLUMNS);
        }

        /// <summary>
        /// Maps a screen point to a column and row. It returns null on the heading, in a margin, or
        /// outside the rows tested. Columns ignore XOffset, and rows add YPosition back.
        /// </summary>
        private Point? XYFromLoc(Vector2 location)
        {
            // Ignore touches on the heading.
            if (location.Y < HeadingHeight)
                return null;

            // Start from the left and work out which cell horizontally we're at.
            int x = -1;
            int y = -1;

            // Work out which cell horizontally we're at.
            for (int i = 0; i < NUM_COLUMNS; i++)
                if (location.X >= BUTTON_MARGIN + ((ButtonSize + BUTTON_MARGIN) * i) && location.X < (ButtonSize + BUTTON_MARGIN) * (i + 1))
                {
                    // Column i runs from its margin to the next margin. With 100-pixel buttons and
                    // 20-pixel margins, column 1 covers 140 up to 240.
                    x = i;
                    break;
                }

            // Work out exactly how many rows and columns there are available.
            int firstRow = -1;
            // firstRow becomes the first row whose top is not above YPosition minus the usable
            // height, and lastRow the first whose top is not above YPosition plus it. Only rows in
            // that span are tested.
            while (BUTTON_MARGIN + ((ButtonSize + BUTTON_MARGIN) * ++firstRow) < YPosition - (Game.Height - HeadingHeight))
                ;
            int lastRow = firstRow;
            while (BUTTON_MARGIN + ((ButtonSize + BUTTON_MARGIN) * ++lastRow) < YPosition + (Game.Height - HeadingHeight))
                ;

            // Work out which cell vertically we're at.
            for (int i = firstRow; i <= lastRow; i++)
                if (location.Y - HeadingHeight + YPosition >= BUTTON_MARGIN + ((ButtonSize + BUTTON_MARGIN) * i) && location.Y - HeadingHeight + YPosition < (ButtonSize + BUTTON_MARGIN) * (i + 1))
                {
                    y = i;
                    break;
                }

            if (x != -1 && y != -1)
                return new Point(x, y);

            return null;
        }

        private int IndexFromLoc(Vector2 location)
        {
            Point? point = XYFromLoc(location);
            if (point == null) return -1;
            int pos = IndexFromXY(point.Value.X, point.Value.Y);
            // Cells past the last level in a partly filled row count as no button.
            return pos < Grid.GetNumLevelsOfDifficulty(CurrentDifficulty) ? pos : -1;
        }
    }
}
