/*
 * Contract for drawable shapes that rays can test against and that report a bounding volume as
 * points.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MirrorMatch
{
    interface IShape
    {
        void texturize(Texture2D texture);
        void draw(SpriteBatch spriteBatch);
        RayIntersection intersects(Ray ray);
        Vector2[] getBoundingVolume();
    }
}
