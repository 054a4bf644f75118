using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace FarseerGames.AdvancedSamplesXNA.ScreenSystem
{
    /// <summary>
    /// Holds the screens. Each frame every screen is updated, then drawn over what the game
    /// itself drew.
    /// </summary>
    public class ScreenManager : DrawableGameComponent
    {
        private List<GameScreen> _screens = new List<GameScreen>();

        public ScreenManager(Game game)
            : base(game)
        {
        }

        /// <summary>The game's own content; its RootDirectory is left as the game has it.</summary>
        public ContentManager ContentManager
        {
            get { return Game.Content; }
        }

        public SpriteBatch SpriteBatch { get; private set; }

        /// <summary>The one font of the frame rate, the physics diagnostics and the info view.</summary>
        public SpriteFont SpriteFont { get; private set; }

        protected override void LoadContent()
        {
            SpriteBatch = new SpriteBatch(GraphicsDevice);
            SpriteFont = ContentManager.Load<SpriteFont>("Content/Fonts/Debug");
        }

        public void AddScreen(GameScreen screen)
        {
            screen.ScreenManager = this;
            screen.LoadContent();
            _screens.Add(screen);
        }

        public void RemoveScreen(GameScreen screen)
        {
            screen.UnloadContent();
            _screens.Remove(screen);
        }

        public override void Update(GameTime gameTime)
        {
            foreach (GameScreen screen in _screens)
            {
                screen.Update(gameTime);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (GameScreen screen in _screens)
            {
                screen.Draw(gameTime);
            }
        }
    }
}
