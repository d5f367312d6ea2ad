using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace MirrorMatch
{
    /// <summary>
    /// Defines a two-dimensional ray defined from a starting position and direction.
    /// </summary>
    class Ray
    {
        private Vector2 direction;

        public Vector2 Origin { get; set; }
        /// <summary>
        /// Stored normalized, so distances measured along the ray are true lengths.
        /// </summary>
        public Vector2 Direction
        {
            get
            {
                return direction;
            }
            set
            {
                direction = value;
                direction.Normalize();
            }
        }

        /// <summary>
        /// Static entities are searched through the tree limited by maxDistanceStatic; every
        /// dynamic entity is tested one by one and none of them is limited by that distance.
        /// </summary>
        public RayIntersection findClosestIntersection(float maxDistanceStatic = Single.MaxValue)
        {
            // First check static entities
            RayIntersection closestIntersection = GameObjectManager.GetInstance().StaticTree.getClosestIntersection(this, maxDistanceStatic);

            // Go through all dynamic entities (everything that uses IShape)
            foreach (Entity ent in GameObjectManager.GetInstance().DynamicEntities)
            {
                RayIntersection ri = ent.intersects(this);
                if (ri != null)
                {
                    if (closestIntersection == null || ri.T < closestIntersection.T)
                    {
                        closestIntersection = ri;
                    }
                }
            }

            if (closestIntersection != null)
            {
                // If the angle between the collision normal and incoming ray < 90 degrees then flip the normal
                if (Vector2.Dot(closestIntersection.Normal, Direction) > 0)
                    closestIntersection.Normal = -closestIntersection.Normal;
            }

            return closestIntersection;

        }

        public Ray(Vector2 startPosition, Vector2 direction)
        {
            Origin = startPosition;
            Direction = direction;
        }
    }
}
