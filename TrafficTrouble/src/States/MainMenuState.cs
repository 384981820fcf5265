/*
 * Shows the main menu: a full-screen background and three equal buttons stacked in the screen's
 * centre, the first labelled Play and the third Quit. Update and Draw each recompute the same
 * layout from the button texture's size and the screen size, so a change to one must be copied to
 * the other. Touches set two shared fields, one for the button under the finger while it is down
 * and one for the button under it on release. Update acts when the two agree.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using WellaNor.States;
using Microsoft.Xna.Framework;

namespace TrafficTrouble.States
{
    public class MainMenuState : State
    {
        private const float ButtonMargin = 50f;

        /// <summary>
        /// The index of the button last under a pressed or moving touch, or -1 for none; Draw
        /// highlights it.
        /// </summary>
        private int buttonPressed = -1;
        /// <summary>
        /// The index of the button under the most recent released touch, or -1.
        /// </summary>
        private int button = -1;

        public MainMenuState()
            : base(typeof(MainMenuState))
        {
        }

        /// <summary>
        /// Each asset is stored under a Content value, which GetTexture and GetContent later use to
        /// fetch it.
        /// </summary>
        protected override void LoadContent()
        {
            base.LoadTexture("MainMenu/MenuButton", Content.ButtonTex);
            base.LoadTexture("MainMenu/MenuButtonHighlight", Content.ButtonHighlightTex);
            base.LoadContent<SpriteFont>("MainMenu/MenuFont", Content.ButtonFont);
            base.LoadTexture("LevelSelection/Background", Content.Background);
        }

        protected override void Update(double gameTime)
        {
            float buttonWidth = GetTexture(Content.ButtonTex).Width;
            float buttonHeight = GetTexture(Content.ButtonTex).Height;
            // Three buttons plus the two gaps between them. For example, 100-pixel buttons on an
            // 800-pixel screen give a 400-pixel menu with its top at 200, and rows at 200-300,
            // 350-450 and 500-600.
            float menuHeight = buttonHeight * 3 + ButtonMargin * 2;
            float left = (Game.Width - buttonWidth) / 2;
            float top = (Game.Height - menuHeight) / 2;

            foreach (var touch in Touch.Touches)
            {
                int touchedButton = -1;
                // A touch outside the column or in a gap leaves touchedButton at -1, which clears
                // the highlight while dragging.
                if (touch.Position.X >= left && touch.Position.X < left + buttonWidth)
                {
                    if (touch.Position.Y >= top && touch.Position.Y < top + buttonHeight)
                        touchedButton = 0;
                    else if (touch.Position.Y >= top + buttonHeight + ButtonMargin && touch.Position.Y < top + buttonHeight * 2 + ButtonMargin)
                        touchedButton = 1;
                    else if (touch.Position.Y >= top + (buttonHeight + ButtonMargin) * 2 && touch.Position.Y < top + (buttonHeight + ButtonMargin) * 2 + buttonHeight)
                        touchedButton = 2;
                }

                if (touch.State == TouchLocationState.Pressed || touch.State == TouchLocationState.Moved)
                    buttonPressed = touchedButton;
                else if (touch.State == TouchLocationState.Released)
                    button = touchedButton;

                // This acts only when the release lands on the same button the last press or move
                // was over. Both fields reset to -1 afterwards so that one release fires once.
                if (button == 0 && buttonPressed == 0)
                {
                    SwitchToState(typeof(LevelSelectionState));
                    buttonPressed = button = -1;
                }
                else if (button == 2 && buttonPressed == 2)
                {
                    Game.ExitGame();
                    buttonPressed = button = -1;
                }
            }

            base.Update(gameTime);
        }

        protected override void Draw(SpriteBatch g)
        {
            g.Draw(GetTexture(Content.Background), new Rectangle(0, 0, Game.Width, Game.Height), Color.White);

            float buttonWidth = GetTexture(Content.ButtonTex).Width;
            float buttonHeight = GetTexture(Content.ButtonTex).Height;
            float menuHeight = buttonHeight * 3 + ButtonMargin * 2;
            float left = (Game.Width - buttonWidth) / 2;
            float top = (Game.Height - menuHeight) / 2;

            g.Draw(GetTexture(Content.ButtonTex), new Vector2(left, top), Color.White);
            g.Draw(GetTexture(Content.ButtonTex), new Vector2(left, top + buttonHeight + ButtonMargin), Color.White);
            g.Draw(GetTexture(Content.ButtonTex), new Vector2(left, top + (buttonHeight + ButtonMargin) * 2), Color.White);
            // The highlight uses the same row spacing as the buttons, so index 0, 1 or 2 lands on
            // the matching button.
            if (buttonPressed != -1)
                g.Draw(GetTexture(Content.ButtonHighlightTex), new Vector2(left, top + (buttonHeight + ButtonMargin) * buttonPressed), Color.White);

            var font = GetContent<SpriteFont>(Content.ButtonFont);
            var playSize = font.MeasureString("Play");
            var quitSize = font.MeasureString("Quit");
            // Labels are centred on the screen width, which matches the buttons because left
            // centres them too, and are centred vertically within their row.
            g.DrawString(font, "Play", new Vector2((Game.Width - playSize.X) / 2, top + buttonHeight / 2 - playSize.Y / 2), Color.White);
            g.DrawString(font, "Quit", new Vector2((Game.Width - quitSize.X) / 2, top + (buttonHeight + ButtonMargin) * 2 + buttonHeight / 2 - playSize.Y / 2), Color.White);
        }

        private enum Content
        {
            ButtonTex,
            ButtonHighlightTex,
            ButtonFont,
            Background
        }
    }
}
