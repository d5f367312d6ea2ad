/*
 * Holds one ray hit: a float T, the entity hit, and a normal that the setter scales to unit
 * length.
 */
using System;
using Microsoft.Xna.Framework;

namespace MirrorMatch
{
    class RayIntersection
    {
        Vector2 m_normal;
        public float T {get;set;}

        public Entity IntersectingEntity { get; set; }
        public Vector2 Normal { get { return this.m_normal; } set { this.m_normal = value; this.m_normal.Normalize();} }

        public RayIntersection()
        {
        }

    }
}
