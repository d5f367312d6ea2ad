/*
 * A point linked to a parent point, colored black by default; ParentPosition gives the origin when
 * there is no parent.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MirrorMatch
{
    class TailPoint
    {
        public Vector2 Position { get; set; }
        public TailPoint Parent { get; set; }
        public Vector2 ParentPosition { get { if (Parent != null) return Parent.Position; return Vector2.Zero; } }

        public Color color { get; set; }

        

        public TailPoint()
        {
            this.Position = Vector2.Zero;
            this.Parent = null;
            this.color = Color.Black;
        }

        public TailPoint(Vector2 position, TailPoint parent)
        {
            this.Position = position;
            this.Parent = parent;
            this.color = Color.Black;
        }

        /// <summary>
        /// Angle in radians from this point toward its parent; for example a parent at (0,1) seen
        /// from (0,0) gives π/2. Parent must be set.
        /// </summary>
        public float Radian
        {
            get
            {
                return (float)Math.Atan2(Parent.Position.Y - Position.Y, Parent.Position.X - Position.X);
            }
        }


    }
}
