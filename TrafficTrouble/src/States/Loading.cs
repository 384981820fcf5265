using WellaNor.States;
using WellaNor.Graphics;
using TrafficTrouble.Core;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace TrafficTrouble.States
{
    /// <summary>
    /// A very quick state which flips to the main menu state automatically.
    /// Also acts as a loading screen while the content manager loads in the game.
    /// </summary>
    public class LoadingState : State
    {
        string[] LevelNames;
        Grid[] Levels;
        public Grid GameLevel;
        /// <summary>
        /// When this is set, GameLevel is handed to GameState instead of going to the main menu.
        /// </summary>
        public bool SwitchToGameState = false;

        /// <summary>
        /// Initializes a new instance of the LoadingState class.
        /// </summary>
        public LoadingState()
            : base(typeof(LoadingState))
        {
            // Levels takes its size from LevelNames, so both arrays keep the same length. Here
            // both are empty.
            LevelNames = new string[0];
            Levels = new Grid[LevelNames.Length];
        }

        /// <summary>
        /// Loads content.
        /// </summary>
        protected override void LoadContent()
        {
            // The texture is keyed to this state, and Draw fetches it with the same key.
            LoadTexture("Loading/LoadingScreen", this);
        }

        /// <summary>
        /// Called to update the state.
        /// </summary>
        /// <param name="gameTime">The amount of time that has passed since the last update.</param>
        protected override void Update(double gameTime)
        {
            // Is this loading state being used to load in a level for the game?
            if (SwitchToGameState)
                SwitchToState(typeof(GameState), GameLevel);
            else
                SwitchToState(typeof(MainMenuState));

            base.Update(gameTime);
        }

        /// <summary>
        /// The image is stretched to the full Game.Width by Game.Height, whatever its own size.
        /// </summary>
        protected override void  Draw(SpriteBatch g)
        {
            // Fill the screen with the loading screen.
            g.Draw(GetTexture(this), new Rectangle(0, 0, Game.Width, Game.Height), Color.White);
        }
    }
}
