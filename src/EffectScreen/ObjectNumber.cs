/*
 * A dug number given a falling body, with its picture chosen by the value passed to Load.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics;

namespace FarseerGames.AdvancedSamplesXNA.EffectScreen
{
    /// <summary>A number dug out of its cell, falling from it.</summary>
    public class ObjectNumber : EffectObject
    {
        public ObjectNumber(Vector2 centre)
            : base(centre)
        {
        }

        public void Load(int value, GraphicsDevice graphicsDevice, PhysicsSimulator physicsSimulator, ContentManager content)
        {
            // A value of 3 loads field_number_3; the value only picks the picture.
            Texture = content.Load<Texture2D>("Content/Game/field_number_" + value);
            // Not static, so gravity starts it falling at once.
            CreateBody(physicsSimulator, false);
        }
    }
}
