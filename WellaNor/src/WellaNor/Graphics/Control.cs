using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WellaNor.Graphics
{
    /// <summary>
    /// A Control is a graphical component that can interact with a player in some way or another.
    /// </summary>
    public class Control
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public Texture2D Background { get; set; }
        public Texture2D Foreground { get; set; }
        /// <summary>
        /// Guides are read from row 0 and column 0 of tex; the first run of non-transparent pixels
        /// marks the span that stretches. The pixels are read back from the texture on every call.
        /// </summary>
        protected void Draw9Patch(SpriteBatch g, Texture2D tex, int width, int height)
        {
            //First, generate an array of colors.
            Color[] colors = new Color[tex.Width * tex.Height];
            tex.GetData(colors);

            int texLeftPosition = -1;
            int texRightPosition = -1;
            int texTopPosition = -1;
            int texBottomPosition = -1;

            //Filling texLeftPosition and texRightPosition in
            for (int x = 0; x < tex.Width; x++)
            {
                // A transparent pixel must follow the guide within the row; the run ends at the
                // first one.
                Color currColor = GetTexColor(colors, x, 0, tex.Width);
                //If the color's Alpha is NOT zero, and the leftmost position has not yet been...
                //...taken, then take this point as the leftmost black pixel.
                if (currColor.A > 0 && texLeftPosition == -1)
                    texLeftPosition = x;
                if (currColor.A == 0 && texLeftPosition != -1)
                {
                    // Last opaque column of the run.
                    texRightPosition = x - 1;
                    break;
                }
            }
            //Filling texTopPosition and texBottomPosition in
            for (int y = 0; y < tex.Height; y++)
            {
                Color currColor = GetTexColor(colors, 0, y, tex.Width);
                //If the color's Alpha is NOT zero, and the topmost position has not yet been...
                //...taken, then take this point as the topmost black pixel.
                if (currColor.A > 0 && texTopPosition == -1)
                    texTopPosition = y;
                if (currColor.A == 0 && texTopPosition != -1)
                {
                    texBottomPosition = y - 1;
                    break;
                }
            }

            //Inside the one-pixel guide border: the columns and rows before the guides, the guided span, and after it.
            int[] texXs = { 1, texLeftPosition, texRightPosition + 1, tex.Width - 1 };
            int[] texYs = { 1, texTopPosition, texBottomPosition + 1, tex.Height - 1 };
            //On screen the outer columns and rows keep their size, and the guided span stretches over the rest.
            int[] drawXs = { X, X + texXs[1] - texXs[0], X + width - (texXs[3] - texXs[2]), X + width };
            int[] drawYs = { Y, Y + texYs[1] - texYs[0], Y + height - (texYs[3] - texYs[2]), Y + height };
            // i picks the column and j the row, covering all nine cells.
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    g.Draw(tex, new Rectangle(drawXs[i], drawYs[j], drawXs[i + 1] - drawXs[i], drawYs[j + 1] - drawYs[j]),
                        new Rectangle(texXs[i], texYs[j], texXs[i + 1] - texXs[i], texYs[j + 1] - texYs[j]), Color.White);
        }
        protected Color GetTexColor(Color[] texture, int x, int y, int width)
        {
            // Row-major: (3, 2) in a 7 px wide texture is 3 + 2 * 7 = 17.
            return texture[x + (y * width)];
        }
    }
}
