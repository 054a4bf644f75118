using System;
using FarseerGames.FarseerPhysics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FarseerGames.AdvancedSamplesXNA.EffectScreen
{
    /// <summary>
    /// The common part of the physics screen's objects: a body, and the picture drawn centred
    /// on it at its rotation.
    /// </summary>
    public abstract class EffectObject
    {
        public Vector2 _position;
        public Body Body;
        public Texture2D Texture;

        protected EffectObject(Vector2 position)
        {
            _position = position;
        }

        protected void CreateBody(PhysicsSimulator physicsSimulator, bool isStatic)
        {
            Body = new Body();
            Body.Position = _position;
            Body.IsStatic = isStatic;
            physicsSimulator.Add(Body);
        }

        internal void Draw(SpriteBatch spriteBatch, Texture2D texture)
        {
            spriteBatch.Draw(texture, Body.Position, null, Color.White, Body.Rotation,
                new Vector2(texture.Width / 2f, texture.Height / 2f), 1, SpriteEffects.None, 0);
        }

        /// <summary>Whether the point lies on the picture as it is drawn.</summary>
        internal bool Contains(Vector2 point, Texture2D texture)
        {
            Vector2 local = Vector2.Transform(point - Body.Position, Matrix.CreateRotationZ(-Body.Rotation));
            return Math.Abs(local.X) <= texture.Width / 2f && Math.Abs(local.Y) <= texture.Height / 2f;
        }
    }
}
