using System;
using FarseerGames.FarseerPhysics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FarseerGames.AdvancedSamplesXNA.ScreenSystem
{
    /// <summary>
    /// The base of every screen. While DebugViewEnabled, Draw shows each body of the simulator
    /// as a marker (red when static) and each spring as a line, and while the simulator's
    /// EnableDiagnostics is on, also the body count and the last step's time.
    /// </summary>
    public abstract class GameScreen
    {
        private Texture2D _pixel;

        public ScreenManager ScreenManager { get; internal set; }
        public PhysicsSimulator PhysicsSimulator { get; set; }
        public bool DebugViewEnabled { get; set; }

        public virtual void LoadContent()
        {
            _pixel = new Texture2D(ScreenManager.GraphicsDevice, 1, 1);
            _pixel.SetData(new Color[] { Color.White });
        }

        public virtual void UnloadContent()
        {
            _pixel.Dispose();
        }

        public virtual void Update(GameTime gameTime)
        {
        }

        public virtual void Draw(GameTime gameTime)
        {
            if (!DebugViewEnabled)
            {
                return;
            }
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.SpriteFont;
            spriteBatch.Begin();
            foreach (Body body in PhysicsSimulator.BodyList)
            {
                spriteBatch.Draw(_pixel, body.Position, null, body.IsStatic ? Color.Red : Color.Lime, body.Rotation,
                    new Vector2(0.5f), 5, SpriteEffects.None, 0);
            }
            foreach (FixedLinearSpring spring in PhysicsSimulator.SpringList)
            {
                Vector2 line = spring.WorldAttachPoint - spring.Body.Position;
                spriteBatch.Draw(_pixel, spring.Body.Position, null, Color.Yellow, (float)Math.Atan2(line.Y, line.X),
                    new Vector2(0, 0.5f), new Vector2(line.Length(), 2), SpriteEffects.None, 0);
            }
            if (PhysicsSimulator.EnableDiagnostics)
            {
                // Two lines just above the frame rate, in the bottom-left corner.
                Vector2 position = new Vector2(4, ScreenManager.GraphicsDevice.Viewport.Height - 3 * font.LineSpacing - 2);
                spriteBatch.DrawString(font, string.Format("Bodies: {0}\nStep: {1:0.000} ms", PhysicsSimulator.BodyList.Count,
                    PhysicsSimulator.UpdateTime), position, Color.Yellow);
            }
            spriteBatch.End();
        }
    }
}
