/*
 * Draws a one-pixel white frame around a line of text. The size comes from the shared font's
 * measurement plus a margin of 5 px on the left and right only, so text measuring 60x20 gives a
 * 70x20 box with the text drawn at Location + (5,0). SetContent must run before any button is
 * built, because the constructor sets Text, and that measures with the shared font. Setting
 * Location or Text recomputes Size and the text position, and Draw uses both.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TrafficTrouble.Core
{
    /// <summary>
    /// A bordered box with a line of text, drawn like an IconButton without its icon.
    /// </summary>
    public class TextButton
    {
        /// <summary>
        /// Shared by every button: one white pixel, stretched into each border line by Draw.
        /// </summary>
        private static Texture2D BorderTex;
        private static SpriteFont TextFont;

        private static Vector2 Margin { get { return new Vector2(5, 0); } }

        public static void SetContent(GraphicsDevice device, SpriteFont textFont)
        {
            TextFont = textFont;
            BorderTex = new Texture2D(device, 1, 1);
            BorderTex.SetData(new Color[] { Color.White });
        }

        private Vector2 _loc;
        public Vector2 Location
        {
            get { return _loc; }
            set
            {
                _loc = value;
                // The text position is derived from Location, so it must be recomputed here as
                // well as when the text changes.
                computeSize();
            }
        }
        private string _text;
        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                computeSize();
            }
        }
        private Vector2 size;
        public Vector2 Size { get { return size; } }

        public TextButton(string text)
        {
            // Location is still (0,0) here, so the text sits at (5,0) until Location is set.
            Text = text;
        }

        private Vector2 TextLoc;

        private void computeSize()
        {
            size = TextFont.MeasureString(Text) + 2 * Margin;
            TextLoc = Location + Margin;
        }

        public void Draw(SpriteBatch g)
        {
            // Borders
            g.Draw(BorderTex, new Rectangle((int)Location.X, (int)Location.Y, 1, (int)Size.Y), Color.White);
            g.Draw(BorderTex, new Rectangle((int)Location.X, (int)Location.Y, (int)Size.X, 1), Color.White);
            g.Draw(BorderTex, new Rectangle((int)Location.X + (int)Size.X - 1, (int)Location.Y, 1, (int)Size.Y), Color.White);
            g.Draw(BorderTex, new Rectangle((int)Location.X, (int)Location.Y + (int)Size.Y - 1, (int)Size.X, 1), Color.White);

            g.DrawString(TextFont, Text, TextLoc, Color.White);
        }
    }
}
