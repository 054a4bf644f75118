using System.Collections.Generic;
using System.Linq;
using FarseerGames.AdvancedSamplesXNA.ScreenSystem;
using FarseerGames.FarseerPhysics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace FarseerGames.AdvancedSamplesXNA.EffectScreen
{
    /// <summary>
    /// The physics screen drawn over the board: the game adds the objects to its lists, and
    /// this screen moves them, lets the mouse drag them, and sets off the mines and grenades.
    /// </summary>
    public class EffectMain : GameScreen
    {
        private const float GRAVITY = 200;         //  px/s^2, down the screen
        private const float BLAST_RADIUS = 80;     //  px
        private const float BLAST_IMPULSE = 150;   //  px/s
        private const float PICK_SPRING = 50;
        private const float PICK_DAMPING = 10;

        public List<ObjectBlock> _boxes = new List<ObjectBlock>();
        public List<ObjectFlag> _flags = new List<ObjectFlag>();
        public List<ObjectNumber> _numbers = new List<ObjectNumber>();
        public List<ObjectMine> _mines = new List<ObjectMine>();
        public List<Grenade> _grenades = new List<Grenade>();
        /// <summary>Where mines went off; the game opens the 3x3 cells around each and empties the list.</summary>
        public List<Vector2> _mineExplodedVecs = new List<Vector2>();

        public bool isInfoView;
        /// <summary>Pulls the object held by the left button toward the cursor; null while nothing is held.</summary>
        public FixedLinearSpring _mousePickSpring;

        private bool _lastLeftPressed;
        private Texture2D _grenadeTexture;

        public override void LoadContent()
        {
            base.LoadContent();
            PhysicsSimulator = new PhysicsSimulator(new Vector2(0, GRAVITY));
            _grenadeTexture = ScreenManager.ContentManager.Load<Texture2D>("Content/Game/field_bomb_black");
        }

        /// <summary>Every object in drawing order, so the last one found under a point is the topmost.</summary>
        private IEnumerable<EffectObject> Objects()
        {
            return _boxes.Concat<EffectObject>(_numbers).Concat(_flags).Concat(_mines).Concat(_grenades);
        }

        private Texture2D PictureOf(EffectObject effectObject)
        {
            return effectObject.Texture ?? _grenadeTexture;
        }

        public override void Update(GameTime gameTime)
        {
            // The mouse drag comes first: a press that catches an object is then ignored by the game.
            MouseState mouseState = Mouse.GetState();
            Vector2 cursor = new Vector2(mouseState.X, mouseState.Y);
            bool leftPressed = mouseState.LeftButton == ButtonState.Pressed;
            if (leftPressed && !_lastLeftPressed)
            {
                EffectObject picked = null;
                foreach (EffectObject effectObject in Objects())
                {
                    if (!effectObject.Body.IsStatic && effectObject.Contains(cursor, PictureOf(effectObject)))
                    {
                        picked = effectObject;
                    }
                }
                if (picked != null)
                {
                    _mousePickSpring = new FixedLinearSpring(picked.Body, cursor, PICK_SPRING, PICK_DAMPING);
                    PhysicsSimulator.Add(_mousePickSpring);
                }
            }
            else if (leftPressed && _mousePickSpring != null)
            {
                _mousePickSpring.WorldAttachPoint = cursor;
            }
            else if (!leftPressed && _mousePickSpring != null)
            {
                PhysicsSimulator.Remove(_mousePickSpring);
                _mousePickSpring = null;
            }
            _lastLeftPressed = leftPressed;

            float seconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
            PhysicsSimulator.Update(seconds);

            // Backwards, since a fuse that ends removes its object from the list.
            for (int i = _mines.Count - 1; i >= 0; --i)
            {
                _mines[i].Update(seconds);
            }
            for (int i = _grenades.Count - 1; i >= 0; --i)
            {
                _grenades[i].Update(seconds);
            }
        }

        /// <summary>Pushes every moving body within the blast radius straight away from the centre.</summary>
        private void Explode(Vector2 centre)
        {
            foreach (Body body in PhysicsSimulator.BodyList)
            {
                Vector2 away = body.Position - centre;
                float distance = away.Length();
                if (!body.IsStatic && 0 < distance && distance < BLAST_RADIUS)
                {
                    body.ApplyImpulse(away / distance * BLAST_IMPULSE);
                }
            }
        }

        public void Mine_OnTimeout(ObjectMine mine)
        {
            _mineExplodedVecs.Add(mine.Body.Position);
            Explode(mine.Body.Position);
            PhysicsSimulator.Remove(mine.Body);
            _mines.Remove(mine);
        }

        public void Grenade_OnTimeout(Grenade grenade)
        {
            Explode(grenade.Body.Position);
            PhysicsSimulator.Remove(grenade.Body);
            _grenades.Remove(grenade);
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            spriteBatch.Begin();
            foreach (EffectObject effectObject in Objects())
            {
                effectObject.Draw(spriteBatch, PictureOf(effectObject));
            }
            if (isInfoView)
            {
                spriteBatch.DrawString(ScreenManager.SpriteFont, string.Format("Blocks: {0}\nFlags: {1}\nNumbers: {2}\nMines: {3}\nGrenades: {4}",
                    _boxes.Count, _flags.Count, _numbers.Count, _mines.Count, _grenades.Count), new Vector2(12, 55), Color.Yellow);
            }
            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
