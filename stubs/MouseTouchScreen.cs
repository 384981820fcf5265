// Stand-in for the Windows Phone touch screen, a device this desktop build does not have.
// MonoGame's desktop build never turns the mouse into touches, so this component reports the left
// mouse button as one finger to TouchPanel (through its internal AddEvent); gestures come from the same events.
// It never calls TouchPanel.GetState(), which would take the touches from the game.
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace TrafficTrouble
{
    public class MouseTouchScreen : GameComponent
    {
        private static readonly MethodInfo AddEvent = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.Static | BindingFlags.NonPublic,
            null, new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) }, null);

        private MouseState previous;

        public MouseTouchScreen(Microsoft.Xna.Framework.Game game) : base(game) { }

        public override void Update(GameTime gameTime)
        {
            MouseState mouse = Mouse.GetState();
            Vector2 position = new Vector2(mouse.X, mouse.Y);
            bool down = mouse.LeftButton == ButtonState.Pressed, wasDown = previous.LeftButton == ButtonState.Pressed;
            if (down && !wasDown)
                Touch(TouchLocationState.Pressed, position);
            else if (down && (mouse.X != previous.X || mouse.Y != previous.Y))
                Touch(TouchLocationState.Moved, position);
            else if (!down && wasDown)
                Touch(TouchLocationState.Released, position);
            previous = mouse;
        }

        /// <summary>
        /// Reports one finger's touch at a place in the window.
        /// </summary>
        public static void Touch(TouchLocationState state, Vector2 position)
        {
            AddEvent.Invoke(null, new object[] { 0, state, position });
        }
    }
}
