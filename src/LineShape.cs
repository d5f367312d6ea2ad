using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace MirrorMatch
{
    /// <summary>
    /// represents a line shape from o to d.
    /// Center is the center of the line.
    /// </summary>
    class LineShape : IShape
    {
        private Vector2 o;
        public Vector2 Origin { get { return o; } set { o = value; } }
        private Vector2 d;
        public Vector2 Destination { get { return d; } set { d = value; } }
        private Sprite sprite;
        public Sprite Sprite { get { return sprite; } set { sprite = value; } }

        public LineShape(Vector2 origin, Vector2 destination)
        {
            Origin = origin;
            Destination = destination;
        }

        /// <summary>
        /// Recalculates the size of the line
        /// </summary>
        public void recalculateSize()
        {
            // Sprite is set only by texturize, so this needs texturize to have run first. The
            // height is half the texture height.
            this.Sprite.SetSize((int)(Destination - Origin).Length() + 1, this.Sprite.Texture.Height / 2);
        }

        public Vector2 direction()
        {
            return Destination - Origin;
        }

        public float length()
        {
            return (Destination - Origin).Length();
        }

        public float radian()
        {
            return (float)Math.Atan2(Destination.Y - Origin.Y, Destination.X - Origin.X);
        }

        public Vector2 Center
        {
            get
            {
                // The midpoint of the segment.
                return Origin + (Destination - Origin) / 2;
            }
        }


        /// <summary>
        /// Textures the Line with the default line texture.
        /// </summary>
        public void texturize()
        {
            texturize(ResourceManager.Instance.GetTexture("default_line"));
        }

        /// <summary>
        /// Textures the Line with the provided texture.
        /// </summary>
        /// <param name="texture">Texture to use</param>
        public void texturize(Texture2D texture)
        {
            this.Sprite = new Sprite(texture);
            this.Sprite.UseGlobalScaling = true;
            this.Sprite.Origin = new Vector2(
                    1,
                    texture.Height / 2
                    );
            recalculateSize();
        }

        public void draw(SpriteBatch spriteBatch)
        {
            this.Sprite.Draw(spriteBatch, Origin, radian());
        }

        /// <summary>
        /// Gets the bounding volume of the Shape.
        /// </summary>
        /// <returns>The bounding volume of the Shape as a list of vectors representing vertices.</returns>
        public Vector2[] getBoundingVolume()
        {
            // The two endpoints serve as the bounding volume.
            Vector2[] bv = new Vector2[2];
            bv[0] = Origin;
            bv[1] = Destination;
            return bv;
        }

        public RayIntersection intersects(Ray ray)
        {
            RayIntersection ri = null;

            Vector2 dir = this.Destination - this.Origin;

            // Perpendicular to the segment. Its side depends only on the segment's order, not on
            // where the ray comes from.
            Vector2 normal = new Vector2(dir.Y, -1 * dir.X);
            Vector2 normalNorm = new Vector2(normal.X, normal.Y);
            normalNorm.Normalize();

            // Only an exactly parallel ray is rejected, since the division below would be by zero.
            if (Vector2.Dot(normalNorm, ray.Direction) != 0)
            {
                // t is the distance along the ray to the line, and u is the position along the
                // segment, 0 at Origin and 1 at Destination. For example, segment (0,0)-(10,0) and
                // a ray from (5,-5) heading (0,1) give t = 5 and u = 0.5.
                float t = Vector2.Dot(normal, this.Origin - ray.Origin) / Vector2.Dot(normal, ray.Direction);
                float u = Vector2.Dot(new Vector2(ray.Direction.Y, -ray.Direction.X), this.Origin - ray.Origin) / Vector2.Dot(normal, ray.Direction);
                // A strictly positive t ignores a hit at the ray's own origin. u is inclusive, so
                // the endpoints count as hits.
                if (t > 0 && u >= 0 && u <= 1)
                {
                    ri = new RayIntersection();
                    ri.Normal = normalNorm;
                    ri.T = t;
                }
            }
            return ri;


        }
    }
}
