/*
 * A static mine whose one-second fuse runs down by the seconds passed to Update. From then on,
 * each Update raises OnTimeout, and EffectMain's handler records its spot, blasts nearby bodies
 * and drops it from the list that updates it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics;

namespace FarseerGames.AdvancedSamplesXNA.EffectScreen
{
    /// <summary>A surviving mine that sits on its cell until its fuse ends.</summary>
    public class ObjectMine : EffectObject
    {
        public delegate void TimeoutDelegate(ObjectMine mine);
        public event TimeoutDelegate OnTimeout;

        private float _fuse = 1.0f;    //  seconds

        public ObjectMine(Vector2 centre, PhysicsSimulator physicsSimulator)
            : base(centre)
        {
        }

        public void Load(GraphicsDevice graphicsDevice, PhysicsSimulator physicsSimulator, ContentManager content)
        {
            Texture = content.Load<Texture2D>("Content/Game/field_bomb_red");
            CreateBody(physicsSimulator, true);
        }

        public void Update(float seconds)
        {
            _fuse -= seconds;
            // With no handler attached, the fuse just keeps falling below zero.
            if (_fuse <= 0 && OnTimeout != null)
            {
                OnTimeout(this);
            }
        }
    }
}
