using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace WellaNor.States
{
    /// <summary>
    /// What am I... what are states? States are mechanics that handle the switching between different...
    /// ...states of the game itself. For example, Super Smash Bros. redirects the game from the title/start...
    /// ...up screen to the Stage Selecting screen to the battle itself to the post-game statistics...
    /// ...screen, each managed by a State. States are something Java has, but C# does not, so I...
    /// ...implemented it myself. Simple, really.
    /// </summary>
    [DebuggerNonUserCode()]
    public abstract class State
    {
        //To serve as a reference point for global interactions.
        public static Dictionary<Object, State> States = new Dictionary<Object, State>();
        private static State CurrentState = null;
        /// <summary>
        /// Input snapshots are static and shared by all states, so whichever state's base Update
        /// runs last sets the baseline. Both start at the input state seen when this type is first
        /// used.
        /// </summary>
        private static KeyboardState prevKeyboard = Keyboard.GetState();
        private static MouseState prevMouse = Microsoft.Xna.Framework.Input.Mouse.GetState();
        private static ContentManager ContentManager;
        private Dictionary<Object, Object> Content;
        /// <summary>
        /// The registry keeps the ID it saw at registration, so changing ID later does not re-key
        /// the entry. SwitchToState still passes the current value as prevStateID.
        /// </summary>
        public Object ID { get; set; }
        /// <summary>
        /// Starts up the States so that they can start reading data from the Content folder as well.
        /// </summary>
        /// <param name="contentManager">Your Content Manager.</param>
        public static void Initialize(ContentManager contentManager)
        {
            ContentManager = contentManager;
        }
        public State(Object ID)
        {
            this.ID = ID;
            Content = new Dictionary<object, object>();
        }
        /// <summary>
        /// Adds a state to the list of states.
        /// </summary>
        /// <param name="state">The State object.</param>
        public static void RegisterState(State state)
        {
            // Dictionary.Add throws if the ID is already registered or is null. Only the first
            // registered state becomes current automatically. Registering does not load content or
            // call Initialize.
            States.Add(state.ID, state); //Adds the ID as a key, so as to allow other parts of the Game to call upon...
            //...a state in specific.
            //If the first state, it should be the current state.
            if (States.Count == 1) CurrentState = state;
        }
        /// <summary>
        /// Updates the current State.
        /// </summary>
        /// <param name="gameTime">The XNA game time.</param>
        public static void UpdateState(double gameTime)
        {
            // Does nothing until a state has been registered.
            if (CurrentState != null) CurrentState.Update(gameTime);
        }
        /// <summary>
        /// Draws the current State.
        /// </summary>
        /// <param name="g">A SpriteBatch.</param>
        public static void DrawState(SpriteBatch g)
        {
            if (CurrentState != null) CurrentState.Draw(g);
        }
        /// <summary>
        /// Loads the content of all states.
        /// </summary>
        public static void LoadStateContent()
        {
            // Only states registered before this call get LoadContent. Any state registered later
            // must be loaded separately.
            foreach (State s in States.Values) s.LoadContent();
        }
        /// <summary>
        /// Gets the current state.
        /// </summary>
        /// <returns>The current state.</returns>
        public static State GetCurrentState()
        {
            return CurrentState;
        }
        /// <summary>
        /// Initializes States.
        /// </summary>
        public static void InitializeStates()
        {
            foreach (State s in States.Values) s.Initialize();
        }
        protected virtual void Update(double gameTime)
        {
            // Overrides must call base.Update after reading input. Calling it first makes the
            // snapshot equal to the live state, so every WasPressed, WasReleased and WasDragged
            // check that frame returns false.
            prevKeyboard = Keyboard.GetState();
            prevMouse = Microsoft.Xna.Framework.Input.Mouse.GetState();
        }
        protected virtual void Draw(SpriteBatch g) { }
        protected virtual void Initialize() { }
        protected virtual void GetSwitchedTo(object prevStateID, Object[] data) { }
        /// <summary>
        /// Switches to another state.
        /// </summary>
        /// <param name="id">The ID of the state to Switch to.</param>
        protected void SwitchToState(Object id)
        {
            // This resolves to the params overload with a null array, so GetSwitchedTo gets null
            // data rather than an empty array.
            SwitchToState(id, null);
        }
        protected void SwitchToState(Object id, params object[] data)
        {
            if (States.ContainsKey(id))
            {
                // CurrentState changes before GetSwitchedTo runs, so GetCurrentState inside that
                // callback already returns the new state. Switching to the caller's own ID calls
                // GetSwitchedTo on the caller itself.
                CurrentState = States[id];
                CurrentState.GetSwitchedTo(this.ID, data);
            }
            else throw new ArgumentException("No state registered with an ID of " + id + ". "
                + @"(WellaNor.States.State.SwitchTo(int)).", "id");
        }
        protected virtual void LoadContent() { }
        /// <summary>
        /// Loads a texture and stores it, allowing it to be used later.
        /// </summary>
        /// <param name="textureName">The name of the Texture in the Content Pipeline.</param>
        /// <param name="texID">The object that will act as a key.</param>
        protected void LoadTexture(String textureName, Object texID)
        {
            // State.Initialize(ContentManager) must run before any load, because the static
            // ContentManager is null until then. Add throws if texID is already used within this
            // state.
            Content.Add(texID, ContentManager.Load<Texture2D>(textureName));
        }
        /// <summary>
        /// Returns a texture loaded by a state.
        /// </summary>
        /// <param name="texID">The object that acts as the Key of the Texture.</param>
        /// <returns>A Texture.</returns>
        protected Texture2D GetTexture(Object texID)
        {
            // Throws KeyNotFoundException for an unknown key, and InvalidCastException if the
            // entry is not a Texture2D.
            return (Texture2D)Content[texID];
        }
        /// <summary>
        /// Loads content of an unspecified type and stores it for later use.
        /// </summary>
        /// <typeparam name="T">The type to load.</typeparam>
        /// <param name="contentName">The name of the content itself.</param>
        /// <param name="contentID">The content key.</param>
        protected void LoadContent<T>(String contentName, Object contentID)
        {
            // Keys share one dictionary with textures, so a texture and other content cannot use
            // the same key.
            Content.Add(contentID, ContentManager.Load<T>(contentName));
        }
        /// <summary>
        /// Gets content stored and loaded by a State.
        /// </summary>
        /// <typeparam name="T">The type to load.</typeparam>
        /// <param name="contentID">The content key.</param>
        /// <returns></returns>
        protected T GetContent<T>(Object contentID)
        {
            //I really don't have a choice here but to typecast any Objects returned, in...
            //...order to prevent Exceptions. And Content.Add(Obj, Obj) accepts (content...
            //...instanceof T), anyways.
            return (T)Content[contentID];
        }
        protected static class Key
        {
            public static bool IsDown(Keys key)
            {
                // Reads the live keyboard each call, not the snapshot, so results can change
                // within a single frame.
                return Keyboard.GetState().IsKeyDown(key);
            }
            public static bool IsUp(Keys key)
            {
                return !IsDown(key);
            }
            public static bool WasPressed(Keys key)
            {
                // Example: with the key up at the last snapshot and down now, this returns true.
                // It stays false while the key is held until the next snapshot.
                return IsDown(key) && prevKeyboard.IsKeyUp(key);
            }
            public static bool WasReleased(Keys key)
            {
                return IsUp(key) && prevKeyboard.IsKeyDown(key);
            }
            //I decided against an AllPressed/AllReleased system; it's much too complex...
            //...and honestly, when can ANYONE press every single key.... ;)
        }
        public enum MouseButton
        {
            Left, //0
            Middle, //1
            Right, //2
        }
        protected static class Mouse
        {
            public static bool IsDown(MouseButton button)
            {
                switch (button)
                {
                    case MouseButton.Left:
                        return Microsoft.Xna.Framework.Input.Mouse.GetState().LeftButton == ButtonState.Pressed;
                    case MouseButton.Middle:
                        return Microsoft.Xna.Framework.Input.Mouse.GetState().MiddleButton == ButtonState.Pressed;
                    case MouseButton.Right:
                        return Microsoft.Xna.Framework.Input.Mouse.GetState().RightButton == ButtonState.Pressed;
                    default:
                        // Reached only when a MouseButton is cast from an integer outside 0 to 2.
                        throw new Exception("You reached a logically impossible point in the "
                            + "program. (WellaNor.States.State.Mouse.IsDown(WellaNor.States.State.MouseButton)."
                            + "");
                }
            }
            public static bool IsUp(MouseButton button)
            {
                return !IsDown(button);
            }
            public static bool WasPressed(MouseButton button)
            {
                if (!IsDown(button)) return false;
                else
                {
                    switch (button)
                    {
                        case MouseButton.Left:
                            return prevMouse.LeftButton == ButtonState.Released;
                        case MouseButton.Middle:
                            return prevMouse.MiddleButton == ButtonState.Released;
                        case MouseButton.Right:
                            return prevMouse.RightButton == ButtonState.Released;
                        default:
                            throw new Exception("You reached a logically impossible point in the "
                                + "program. (WellaNor.States.State.Mouse.WasPressed(WellaNor.States.State.MouseButton)."
                                + "");
                    }
                }
            }
            public static bool WasReleased(MouseButton button)
            {
                if (IsDown(button)) return false;
                else
                {
                    switch (button)
                    {
                        case MouseButton.Left:
                            return prevMouse.LeftButton == ButtonState.Pressed;
                        case MouseButton.Middle:
                            return prevMouse.MiddleButton == ButtonState.Pressed;
                        case MouseButton.Right:
                            return prevMouse.RightButton == ButtonState.Pressed;
                        default:
                            throw new Exception("You reached a logically impossible point in the "
                                + "program. (WellaNor.States.State.Mouse.WasReleased(WellaNor.States.State.MouseButton)."
                                + "");
                    }
                }
            }
            public static bool WasMoved()
            {
                return Microsoft.Xna.Framework.Input.Mouse.GetState().X != prevMouse.X ||
                    Microsoft.Xna.Framework.Input.Mouse.GetState().Y != prevMouse.Y;
            }
            public static Vector2 Movement
            {
                get
                {
                    // Example: with the previous position at (100, 50) and the current one at
                    // (103, 48), the result is (3, -2).
                    return new Vector2(
                        Microsoft.Xna.Framework.Input.Mouse.GetState().X - prevMouse.X,
                        Microsoft.Xna.Framework.Input.Mouse.GetState().Y - prevMouse.Y);
                }
            }
            public static bool WasDragged(MouseButton button)
            {
                // A drag needs the button down both now and at the last snapshot, plus a change in
                // position.
                if (IsUp(button) || !WasMoved()) return false;
                else
                {
                    switch (button)
                    {
                        case MouseButton.Left:
                            return prevMouse.LeftButton == ButtonState.Pressed;
                        case MouseButton.Middle:
                            return prevMouse.MiddleButton == ButtonState.Pressed;
                        case MouseButton.Right:
                            return prevMouse.RightButton == ButtonState.Pressed;
                        default:
                            throw new Exception("You reached a logically impossible point in the "
                                + "program. (WellaNor.States.State.Mouse.WasDragged(WellaNor.States.State.MouseButton)."
                                + "");
                    }
                }
            }
            public static bool WasScrolled()
            {
                return Microsoft.Xna.Framework.Input.Mouse.GetState().ScrollWheelValue != prevMouse.ScrollWheelValue;
            }
            public static Int32 Scroll
            {
                get
                {
                    // ScrollWheelValue is cumulative, so only the difference matters. Example:
                    // going from 240 to 360 gives 120, and going back down gives a negative value.
                    return Microsoft.Xna.Framework.Input.Mouse.GetState().ScrollWheelValue - prevMouse.ScrollWheelValue;
                }
            }
            public static Vector2 Location
            {
                get
                {
                    return new Vector2(
                        Microsoft.Xna.Framework.Input.Mouse.GetState().X,
                        Microsoft.Xna.Framework.Input.Mouse.GetState().Y);
                }
            }
        }
        protected static class Touch
        {
            public static TouchCollection Touches
            {
                get
                {
                    return TouchPanel.GetState();
                }
            }
            public static List<GestureSample> Gestures
            {
                get
                {
                    // ReadGesture removes each gesture from the queue. A second read in the same
                    // frame returns an empty list, so keep the result instead of reading the
                    // property twice.
                    List<GestureSample> gestures = new List<GestureSample>();
                    while (TouchPanel.IsGestureAvailable) gestures.Add(TouchPanel.ReadGesture());
                    return gestures;
                }
            }
        }
    }
}
