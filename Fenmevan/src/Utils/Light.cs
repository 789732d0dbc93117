using Microsoft.Xna.Framework;
using Fenmevan.Utils.Const;

namespace Fenmevan.Utils
{
    /// <summary>
    /// One light source: where it is, how far it reaches, and its colour (white unless given).
    /// </summary>
    public class Light
    {
        public Vector2 Position { get; set; }
        public int Radius { get; set; }
        public LightType LightType { get; set; }
        public Color Color { get; set; }

        public Light(Vector2 position, int radius, LightType lightType, Color color = default)
        {
            Position = position;
            Radius = radius;
            LightType = lightType;
            Color = color == default ? Color.White : color;
        }
    }
}
