// A plain stand-in for the Farseer Physics 2 engine, which no package registry serves. It holds
// only what the game calls: bodies of unit mass moved by gravity, forces, impulses and springs
// that pull a body toward a fixed point. There is no collision detection: bodies pass through
// each other and through the board.
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;

namespace FarseerGames.FarseerPhysics
{
    public class PhysicsSimulator
    {
        public Vector2 Gravity;
        public List<Body> BodyList = new List<Body>();
        public List<FixedLinearSpring> SpringList = new List<FixedLinearSpring>();

        /// <summary>While true, Update records in UpdateTime how long its step took.</summary>
        public bool EnableDiagnostics;
        /// <summary>Milliseconds that the last step took while EnableDiagnostics was on.</summary>
        public double UpdateTime;

        private Stopwatch _stopwatch = new Stopwatch();

        public PhysicsSimulator(Vector2 gravity)
        {
            Gravity = gravity;
        }

        public void Add(Body body)
        {
            BodyList.Add(body);
        }

        public void Remove(Body body)
        {
            BodyList.Remove(body);
        }

        public void Add(FixedLinearSpring spring)
        {
            SpringList.Add(spring);
        }

        public void Remove(FixedLinearSpring spring)
        {
            SpringList.Remove(spring);
        }

        public void Update(float seconds)
        {
            _stopwatch.Restart();
            foreach (FixedLinearSpring spring in SpringList)
            {
                spring.Update();
            }
            foreach (Body body in BodyList)
            {
                if (!body.IsStatic)
                {
                    body.Step(Gravity, seconds);
                }
            }
            if (EnableDiagnostics)
            {
                UpdateTime = _stopwatch.Elapsed.TotalMilliseconds;
            }
        }
    }

    public class Body
    {
        public Vector2 Position;
        public float Rotation;
        public Vector2 LinearVelocity;
        public float AngularVelocity;
        /// <summary>A static body does not move; the forces applied to it wait until ClearForce.</summary>
        public bool IsStatic;

        private Vector2 _force;

        public void ApplyForce(Vector2 force)
        {
            _force += force;
        }

        public void ApplyImpulse(Vector2 impulse)
        {
            LinearVelocity += impulse;
        }

        public void ClearForce()
        {
            _force = Vector2.Zero;
        }

        internal void Step(Vector2 gravity, float seconds)
        {
            LinearVelocity += (gravity + _force) * seconds;
            Position += LinearVelocity * seconds;
            Rotation += AngularVelocity * seconds;
            _force = Vector2.Zero;
        }
    }

    /// <summary>Pulls its body toward a point of the world, damped by the body's velocity.</summary>
    public class FixedLinearSpring
    {
        public Body Body;
        public Vector2 WorldAttachPoint;
        public float SpringConstant;
        public float DampingConstant;

        public FixedLinearSpring(Body body, Vector2 worldAttachPoint, float springConstant, float dampingConstant)
        {
            Body = body;
            WorldAttachPoint = worldAttachPoint;
            SpringConstant = springConstant;
            DampingConstant = dampingConstant;
        }

        internal void Update()
        {
            Body.ApplyForce(SpringConstant * (WorldAttachPoint - Body.Position) - DampingConstant * Body.LinearVelocity);
        }
    }
}
