using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics;

namespace FarseerGames.AdvancedSamplesXNA.EffectScreen
{
    /// <summary>A flag standing where it was put, until the game lets its body fall.</summary>
    public class ObjectFlag : EffectObject
    {
        public ObjectFlag(Vector2 position)
            : base(position)
        {
        }

        public void Load(GraphicsDevice graphicsDevice, PhysicsSimulator physicsSimulator, ContentManager content)
        {
            Texture = content.Load<Texture2D>("Content/Game/field_flag");
            CreateBody(physicsSimulator, true);
        }
    }
}
