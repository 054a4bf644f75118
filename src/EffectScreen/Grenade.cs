using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics;

namespace FarseerGames.AdvancedSamplesXNA.EffectScreen
{
    /// <summary>
    /// Thrown by a chord: it falls from where it was thrown until its fuse ends. It loads no
    /// picture of its own; the physics screen draws it.
    /// </summary>
    public class Grenade : EffectObject
    {
        public delegate void TimeoutDelegate(Grenade grenade);
        public event TimeoutDelegate OnTimeout;

        private PhysicsSimulator _physicsSimulator;
        private float _fuse = 0.5f;    //  seconds

        public Grenade(Vector2 position, PhysicsSimulator physicsSimulator)
            : base(position)
        {
            _physicsSimulator = physicsSimulator;
        }

        public void Load()
        {
            CreateBody(_physicsSimulator, false);
        }

        public void Update(float seconds)
        {
            _fuse -= seconds;
            if (_fuse <= 0 && OnTimeout != null)
            {
                OnTimeout(this);
            }
        }
    }
}
