/*
 * Makes a reflective entity from a shape textured with the mirror sprite. It reports ray hits
 * through that shape, marks them with itself, and answers each hit by spawning a reflected child
 * ray.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MirrorMatch
{
    class Mirror : Entity
    {
        private IShape shape;

        public Mirror(IShape shape)
        {
            this.shape = shape;
            shape.texturize(ResourceManager.Instance.GetTexture("mirror"));
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            shape.draw(spriteBatch);
        }

        public override RayIntersection intersects(Ray ray)
        {
            RayIntersection rayInt = shape.intersects(ray);
            // The hitting entity is filled in only on a hit; a null from the shape passes through
            // as a miss.
            if (rayInt != null) rayInt.IntersectingEntity = this;
            return rayInt;
        }

        public override void onIntersection(LaserRay ray, RayIntersection intersection)
        {
            // mirror ray.
            Vector2 dirOntoNorm = intersection.Normal * Vector2.Dot(ray.Direction, intersection.Normal);
            // Uses r = d - 2(d·n)n with a unit normal; for example, d=(1,-1) against n=(0,1) gives
            // dirOntoNorm=(0,-1) and r=(1,1).
            Vector2 mirroredDir = ray.Direction - 2 * dirOntoNorm;
            // The child starts half a unit from the hit point along the normal, off the mirror
            // line.
            Vector2 p = ray.EndPoint + 0.5f * intersection.Normal;
            ray.createChild(p, mirroredDir, 0.95f);
        }

        public override Vector2[] getBoundingVolume()
        {
            return shape.getBoundingVolume();
        }
    }
}
