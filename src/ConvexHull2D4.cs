using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace MirrorMatch
{
    // A class that holds a convex hull of 4 points. It sorts the points around their center
    // and precalculates the lines that form the edges of the hull.
   
    class ConvexHull2D4
    {
        private List<Vector2> v;
        private List<LineShape> lineList;
        private Vector2 center;

        private class Comparer : IComparer<Vector2>
        {
            private Vector2 m_center;
            public Comparer(Vector2 center)
            {
                m_center = center;
            }
            static float radian(Vector2 v)
            {
                return (float)Math.Atan2(v.Y, v.X);
            }
            public int Compare(Vector2 a, Vector2 b)
            {
                // Sorts by ascending angle of the vector from each point to the center. This is
                // still an order around the center, only shifted half a turn. Points at the same
                // angle compare equal, and their order is then unspecified.
                float result = radian(m_center - b) - radian(m_center - a);
                return Math.Sign(result);
            }
        }

        public ConvexHull2D4(Vector2 v0, Vector2 v1, Vector2 v2, Vector2 v3)
        {
            v = new List<Vector2>(4);
            v.Add(v0);
            v.Add(v1);
            v.Add(v2);
            v.Add(v3);

            // The mean of the four points. It lies inside the hull when the points are convex,
            // which the angular sort depends on.
            center = (v[0] + v[1] + v[2] + v[3]) / 4;

            v.Sort(new Comparer(center)); // sort the array in a counter clockwise direction

            // Edges follow the sorted order, and the last one closes the loop from v[3] back to
            // v[0].
            lineList = new List<LineShape>(4);
            lineList.Add(new LineShape(v[0], v[1]));
            lineList.Add(new LineShape(v[1], v[2]));
            lineList.Add(new LineShape(v[2], v[3]));
            lineList.Add(new LineShape(v[3], v[0]));
        }

        public List<LineShape> LineList
        {
            get
            {
                return lineList;
            }
        }
    }
}
