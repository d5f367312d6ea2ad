/*
 * Wraps a shape as an entity that draws, ray-tests and reports its bounds through that shape. It
 * applies the wall texture to the shape when it is built.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MirrorMatch
{
    class Wall : Entity
    {
        IShape shape;

        public Wall(IShape shape)
        {
            this.shape = shape;
            // Needs the wall texture loaded in ResourceManager first, or the lookup throws.
            shape.texturize(ResourceManager.Instance.GetTexture("wall"));
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            shape.draw(spriteBatch);
        }

        public override RayIntersection intersects(Ray ray)
        {
            RayIntersection ri = shape.intersects(ray);
            // Marks the hit with this wall so the caller knows which entity the ray struck.
            if (ri != null)
                ri.IntersectingEntity = this;

            return ri;
        }

        public override void onIntersection(LaserRay ray, RayIntersection intersection) { }

        public override Vector2[] getBoundingVolume()
        {
            return shape.getBoundingVolume();
        }
    }
}
