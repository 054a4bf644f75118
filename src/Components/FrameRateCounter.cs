/*
 * Counts frames as they are drawn: each Draw bumps a counter, and once the stopwatch reaches a
 * second, that count becomes the shown rate and both the count and the stopwatch restart. The text
 * uses the screen manager's sprite batch and font.
 */
using System;
using System.Diagnostics;
using FarseerGames.AdvancedSamplesXNA.ScreenSystem;
using Microsoft.Xna.Framework;

namespace FarseerGames.AdvancedSamplesXNA.Components
{
    /// <summary>
    /// Counts the frames drawn in each second of real time and, while View is true, shows the
    /// last second's count in the bottom-left corner.
    /// </summary>
    public class FrameRateCounter : DrawableGameComponent
    {
        private ScreenManager _screenManager;
        private Stopwatch _second = Stopwatch.StartNew();
        private int _frameCounter;
        private int _frameRate;

        public bool View { get; set; }

        public FrameRateCounter(ScreenManager screenManager)
            : base(screenManager.Game)
        {
            _screenManager = screenManager;
        }

        public override void Draw(GameTime gameTime)
        {
            _frameCounter++;
            if (_second.Elapsed >= TimeSpan.FromSeconds(1))
            {
                // Until the first full second has passed, the shown rate stays 0.
                _frameRate = _frameCounter;
                _frameCounter = 0;
                _second.Restart();
            }
            if (View)
            {
                // One line up from the bottom, 2 px clear of the edge: a height of 480 and a line
                // spacing of 14 give y 464.
                Vector2 position = new Vector2(4, GraphicsDevice.Viewport.Height - _screenManager.SpriteFont.LineSpacing - 2);
                _screenManager.SpriteBatch.Begin();
                _screenManager.SpriteBatch.DrawString(_screenManager.SpriteFont, "fps: " + _frameRate, position, Color.Yellow);
                _screenManager.SpriteBatch.End();
            }
        }
    }
}
