using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using WellaNor.States;

namespace TrafficTrouble.States {
    /// <summary>
    /// Dialog drawn over the level. It darkens the game screen, shows the text above a row of
    /// equal-width buttons along the bottom, and switches back to GameState with the index of the
    /// tapped button.
    /// </summary>
    public class DialogState : State {
        /* The color a button is highlighted in
         */
        protected const float HIGHLIGHT_FACTOR = 0.4f;

        /* The color used to darken the game screen
         */
        protected const float DARKEN_FACTOR = 0.6f;

        /* The text to display in the dialog
         */
        protected String DialogText { get; private set; }

        /* An array of texts to be displayed on the buttons.
         */
        protected String[] ButtonText { get; private set; }

        /* The location where the dialog is displayed.
         */
        protected Point DialogLoc { get; private set; }

        /* Size of one button.
         */
        protected Point ButtonSize { get; private set; }

        /* Location of the top left corner of each button.
         */
        protected Point[] ButtonLocs { get; private set; }

        /* Actual rectangle on the screen where the dialog would be placed
         */
        protected Rectangle DialogRect { get; private set; }
        /* Actual rectangles on the screen where the buttons are placed
         */
        protected Rectangle[] ButtonRects { get; private set; }

        /* Text is drawn onto the screen with the origin being in its top left corner.
         * This position takes care of this.
         */
        protected Vector2 DialogTextLoc { get; private set; }

        /* If the text on a button is smaller than the button its drawn onto it
         * is to be placed centered. This array holds the location where a text actually
         * is displayed on the screen.
         */
        protected Vector2[] ButtonTextLocs { get; private set; }

        /* Text is displayed using SpriteFonts. This specifies the font to use.
         */
        protected SpriteFont TextFont { get; private set; }

        /* When a button is pressed its highlighted to confirm the press.
         * This texture serves for this purpose.
         */
        protected Texture2D GameDarkening { get; private set; }
        protected Texture2D ButtonHighlight { get; private set; }

        /* The texture of the dialog background
         */
        protected Texture2D DialogBackground { get; private set; }

        /* The texture used for the border of the dialog and the buttons
         */
        protected Texture2D DialogBorder { get; private set; }

        /* The width and height of the dialog
         */
        protected int Width { get; private set; }
        protected int Height { get; private set; }

        /* The color for the dialog background rectangle
         */
        protected Color DialogBackgroundColor {
            get { return Color.Black; }
        }

        /* The color for the dialog border lines and the button's border lines
         */
        protected Color DialogBorderColor {
            get { return Color.White; }
        }

        /* The height ratio of the button size to the dialog height
         */
        protected float ButtonToDialogHeightRatio { get; private set; }

        /* A reference to the gamestate for drawing
         */
        protected GameState GameState { get; private set; }

        private int ButtonCount {
            get { return ButtonText.Length; }
        }

        /// <summary>
        /// buttonText must hold at least one entry, because ComputeLocs divides the width by the
        /// button count. Each 1x1 texture is stretched over whatever rectangle it is drawn to, so
        /// one colour per texture is enough.
        /// </summary>
        public DialogState(Object id, GraphicsDevice device, SpriteFont textFont, int width, int height, String dialogText, params String[] buttonText) : base(id) {
            GameDarkening = new Texture2D(device, 1, 1);
            // Multiplying a Color by a float scales all four channels, alpha included, so this
            // pixel is partly transparent.
            GameDarkening.SetData<Color>(new Color[] { Color.White * DARKEN_FACTOR });
            ButtonHighlight = new Texture2D(device, 1, 1);
            ButtonHighlight.SetData<Color>(new Color[] { Color.White * HIGHLIGHT_FACTOR });
            DialogBackground = new Texture2D(device, 1, 1);
            DialogBackground.SetData<Color>(new Color[] { DialogBackgroundColor });
            DialogBorder = new Texture2D(device, 1, 1);
            DialogBorder.SetData<Color>(new Color[] { DialogBorderColor });

            TextFont = textFont;
            DialogText = dialogText;
            ButtonText = buttonText;
            Width = width;
            Height = height;
            int numlines = dialogText.Split(new Char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).Length; // Remove empty entries in case that last line ends in newline (might result from linebreak wrap)
            // The button row takes one share of the height and each text line another. With two
            // lines the ratio is 1/3, so a 300-pixel dialog gets 100-pixel buttons.
            ButtonToDialogHeightRatio = 1.0f / (numlines + 1);

            // Layout reads TextFont, the texts, Width, Height and the ratio, so it must run after
            // all of them are set.
            ComputeLocs();
        }

        protected override void GetSwitchedTo(Object prevStateID, Object[] data) {
            // Only a switch from GameState supplies the GameState that Draw uses. The cast throws
            // if prevStateID is not a Type.
            if ((Type)prevStateID == typeof(GameState))
                GameState = (GameState)data[0];
        }


        /* Computes the locations of the graphical elements that need to be draw onto the screen
         * using the set values of this dialog. This has to be done when the text of the dialog/buttons change
         */
        private void ComputeLocs() {
            ButtonLocs = new Point[ButtonCount];
            ButtonRects = new Rectangle[ButtonCount];
            ButtonTextLocs = new Vector2[ButtonCount];

            Point size = new Point(Width, Height);
            // Integer division: a width of 301 with two buttons gives 150-pixel buttons, which
            // cover 300 pixels.
            ButtonSize = new Point(size.X / ButtonCount, (int)(size.Y * ButtonToDialogHeightRatio));
            // Centres the dialog on the screen. For example, screen width 480 and dialog width 400
            // give X = 40.
            DialogLoc = new Point((Game.Width - size.X) / 2, (Game.Height - size.Y) / 2);
            DialogRect = new Rectangle(DialogLoc.X, DialogLoc.Y, size.X, size.Y);

            Vector2 lengthDialogText = TextFont.MeasureString(DialogText);
            // Centres the text in the area above the button row, not in the whole dialog.
            DialogTextLoc = new Vector2(DialogLoc.X, DialogLoc.Y) + (new Vector2(Width, Height - ButtonSize.Y) - lengthDialogText) / 2;

            Vector2[] lengthButtonText = new Vector2[ButtonCount];
            for (int i = 0; i < ButtonCount; i++) {
                // Buttons sit side by side along the bottom edge of the dialog.
                ButtonLocs[i] = new Point(DialogLoc.X + i * ButtonSize.X, DialogLoc.Y + (Height - ButtonSize.Y));
                ButtonRects[i] = new Rectangle(ButtonLocs[i].X, ButtonLocs[i].Y, ButtonSize.X, ButtonSize.Y);

                lengthButtonText[i] = TextFont.MeasureString(ButtonText[i]);
                ButtonTextLocs[i] = new Vector2(ButtonLocs[i].X, ButtonLocs[i].Y) + (new Vector2(ButtonSize.X, ButtonSize.Y) - lengthButtonText[i]) / 2;
            }
        }

        /// <summary>
        /// Holds -1 when no press is active. Draw highlights this index.
        /// </summary>
        int PressedButton = -1; // The button index of the current releasing press

        /// <summary>
        /// A press records the button under it, moving off that button clears it, and a release
        /// counts only on the button the press began on. All touches are handled in turn against
        /// the same PressedButton.
        /// </summary>
        protected override void Update(Double gameTime) {
            foreach (TouchLocation touchLoc in Touch.Touches) {
                int k = -1;
                for (int i = 0; i < ButtonCount; i++) {
                    if (Util.Contains(ButtonRects[i], touchLoc.Position)) {
                        k = i;
                        break;
                    }
                }

                // Let's see if a fingers is pressed on a button.
                // If so, this fingers' ID will be saved for this button
                if (touchLoc.State == TouchLocationState.Pressed) PressedButton = k;
            
                // Or the finger could have moved off the button so let's reset
                else if (touchLoc.State == TouchLocationState.Moved && k != PressedButton) PressedButton = -1;

                // Almost confirmed. Let's see if the pressed could have been confirmed
                else if (touchLoc.State == TouchLocationState.Released && PressedButton != -1 && PressedButton == k) {
                    PressedButton = -1;
                    // k arrives as data[0], and GameState treats 0 as the confirming answer.
                    SwitchToState(typeof(GameState), k); // Notify GameState which button was pressed
                }
            }

            base.Update(gameTime);
        }

        protected override void Draw(SpriteBatch spriteBatch) {
            // The level is drawn first so the darkening and the dialog lie on top of it.
            GameState.Draw(spriteBatch, this); // Draws the level underneath

            // Draw unler layer
            spriteBatch.Draw(GameDarkening, new Rectangle(0, 0, Game.Width, Game.Height), Color.White);
            // The highlight goes after the background but before the borders and text, so they
            // stay visible over it.
            spriteBatch.Draw(DialogBackground, DialogRect, Color.White);
            if (PressedButton != -1)
                spriteBatch.Draw(ButtonHighlight, ButtonRects[PressedButton], Color.White);

            // Draw borders
            spriteBatch.Draw(DialogBorder, new Rectangle(DialogLoc.X, DialogLoc.Y, 1, Height), Color.White);
            spriteBatch.Draw(DialogBorder, new Rectangle(DialogLoc.X, DialogLoc.Y, Width, 1), Color.White);
            spriteBatch.Draw(DialogBorder, new Rectangle(DialogLoc.X, DialogLoc.Y + Height - 1, Width, 1), Color.White);
            spriteBatch.Draw(DialogBorder, new Rectangle(DialogLoc.X + Width - 1, DialogLoc.Y, 1, Height), Color.White);
            // This line separates the text from the button row. The loop below adds the lines
            // between buttons, starting at the second button.
            spriteBatch.Draw(DialogBorder, new Rectangle(ButtonLocs[0].X, ButtonLocs[0].Y, Width, 1), Color.White);
            for (int i = 1; i < ButtonCount; i++)
                spriteBatch.Draw(DialogBorder, new Rectangle(ButtonLocs[i].X, ButtonLocs[i].Y, 1, ButtonSize.Y), Color.White);


            // Draw text
            spriteBatch.DrawString(TextFont, DialogText, DialogTextLoc, Color.White);
            for (int i = 0; i < ButtonCount; i++)
                spriteBatch.DrawString(TextFont, ButtonText[i], ButtonTextLocs[i], Color.White);
        }
    }
}
