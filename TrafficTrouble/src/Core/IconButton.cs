/*
 * Draws a rectangular button that stacks an icon string above or below a caption, with a one-pixel
 * white border and a translucent fill while pressed. The fonts and textures are static and shared
 * by every button. SetContent must therefore run before any button is built, because building one
 * measures its strings. Setting Location reruns the layout, and ContainsLocation tests touches
 * against the same box.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace TrafficTrouble.Core
{
    public class IconButton
    {
        private static Texture2D BorderTex;
        private static Texture2D HighlightTex;
        private static SpriteFont IconFont;
        private static SpriteFont TextFont;

        private static Vector2 Margin { get { return new Vector2(5, 0); } }

        /// <summary>
        /// Creates the 1x1 textures that Draw stretches into the borders and the highlight. The
        /// highlight is white scaled by 0.4 in every channel, alpha included.
        /// </summary>
        public static void SetContent(GraphicsDevice device, SpriteFont iconFont, SpriteFont textFont)
        {
            IconFont = iconFont;
            TextFont = textFont;
            BorderTex = new Texture2D(device, 1, 1);
            BorderTex.SetData(new Color[] { Color.White });
            HighlightTex = new Texture2D(device, 1, 1);
            HighlightTex.SetData(new Color[] { Color.White * 0.4f });
        }

        private Vector2 _loc;
        public Vector2 Location
        {
            get { return _loc; }
            set
            {
                _loc = value;
                computeSize();
            }
        }
        public string Icon { get; private set; }
        public string Text { get; private set; }
        private Vector2 size;
        public Vector2 Size { get { return size; } }
        public bool TextBelowIcon  { get; private set; }
        public bool IsPressed { get; set; }

        /// <summary>
        /// Both axes start at negative infinity, so the box and string positions are unusable until
        /// Location is assigned.
        /// </summary>
        public IconButton(string icon, string text, bool textBelowIcon)
            : this(icon, text, float.NegativeInfinity, float.NegativeInfinity, textBelowIcon)          
        {
        }
        public IconButton(string icon, string text, Vector2 location, bool textBelowIcon)
        {
            Icon = icon;
            Text = text;
            TextBelowIcon = textBelowIcon;
            Location = location;
            computeSize();
            IsPressed = false;
        }
        public IconButton(string icon, string text, float x, float y, bool textBelowIcon)
            : this(icon, text, new Vector2(x, y), textBelowIcon)
        {
        }

        private Vector2 IconLoc, TextLoc;

        /// <summary>
        /// The box is the wider string's width plus 5 on each side, and the sum of both heights
        /// tall. For example, a 30x40 icon and 60x20 text give a 70x60 box, with the icon at
        /// Location.X+20 and the text at Location.X+5. Each string is centred horizontally, and the
        /// pair is stacked down from Location.Y in the order TextBelowIcon picks.
        /// </summary>
        private void computeSize() 
        {
            var iSize = IconFont.MeasureString(Icon);
            var tSize = TextFont.MeasureString(Text);
            var size = new Vector2(MathHelper.Max(iSize.X, tSize.X), iSize.Y + tSize.Y);
            this.size = size + 2 * Margin;
            TextLoc = IconLoc = new Vector2();
            IconLoc.X = Location.X + (Size.X - iSize.X) / 2;
            TextLoc.X = Location.X + (Size.X - tSize.X) / 2;
            var loc = Location + (Size - size) / 2;
            if (TextBelowIcon)
            {
                IconLoc.Y = loc.Y;
                TextLoc.Y = loc.Y + iSize.Y;
            }
            else
            {
                TextLoc.Y = loc.Y;
                IconLoc.Y = loc.Y + tSize.Y;
            }
        }

        /// <summary>
        /// The left and top edges count as inside; the right and bottom edges do not.
        /// </summary>
        public bool ContainsLocation(Vector2 location)
        {
            return location.X >= Location.X && location.X < Location.X + Size.X &&
                location.Y >= Location.Y && location.Y < Location.Y + Size.Y;
        }

        /// <summary>
        /// The caller must already have begun the SpriteBatch. The highlight is drawn first so the
        /// borders and text paint over it.
        /// </summary>
        public void Draw(SpriteBatch g)
        {
            if(IsPressed)
                g.Draw(HighlightTex, new Rectangle((int)Location.X, (int)Location.Y, (int)Size.X, (int)Size.Y), Color.White);
            
            // Borders
            g.Draw(BorderTex, new Rectangle((int)Location.X, (int)Location.Y, 1, (int)Size.Y), Color.White);
            g.Draw(BorderTex, new Rectangle((int)Location.X, (int)Location.Y, (int)Size.X, 1), Color.White);
            // The right and bottom lines sit one pixel in from the far edge so they stay inside
            // the Size box.
            g.Draw(BorderTex, new Rectangle((int)Location.X + (int)Size.X - 1, (int)Location.Y, 1, (int)Size.Y), Color.White);
            g.Draw(BorderTex, new Rectangle((int)Location.X, (int)Location.Y + (int)Size.Y - 1, (int)Size.X, 1), Color.White);

            g.DrawString(IconFont, Icon, IconLoc, Color.White);
            g.DrawString(TextFont, Text, TextLoc, Color.White);
        }
    }
}
