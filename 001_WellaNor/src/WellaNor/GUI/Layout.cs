using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WellaNor.GUI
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
                Color currColor = GetTexColor(colors, x, 0, tex.Width);
                //If the color's Alpha is NOT zero, and the leftmost position has not yet been...
                //...taken, then take this point as the leftmost black pixel.
                if (currColor.A > 0 && texLeftPosition == -1)
                    texLeftPosition = x;
                if (currColor.A == 0 && texLeftPosition != -1)
                {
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
        }
        protected Color GetTexColor(Color[] texture, int x, int y, int width)
        {
            return texture[x + (y * width)];
        }
    }
}
