using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics;

namespace FarseerGames.AdvancedSamplesXNA.EffectScreen
{
    /// <summary>The closed tile of an opened cell, knocked off the board.</summary>
    public class ObjectBlock : EffectObject
    {
        private const float KNOCK_SPEED = 100;  //  px/s
        private const float SPIN_SPEED = 6;     //  rad/s

        public ObjectBlock(Vector2 centre)
            : base(centre)
        {
        }

        /// <summary>
        /// The block flies away from the cursor, spinning the way it flies. The cursor must not be
        /// the cell's centre.
        /// </summary>
        public void Load(GraphicsDevice graphicsDevice, PhysicsSimulator physicsSimulator, ContentManager content, Vector2 cursor)
        {
            Texture = content.Load<Texture2D>("Content/Game/field_close");
            CreateBody(physicsSimulator, false);
            Vector2 away = Vector2.Normalize(_position - cursor);
            Body.ApplyImpulse(away * KNOCK_SPEED);
            Body.AngularVelocity = (away.X < 0) ? -SPIN_SPEED : SPIN_SPEED;
        }
    }
}
