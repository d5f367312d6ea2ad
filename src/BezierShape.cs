using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MirrorMatch
{
    /// <summary>
    /// Cubic Bezier wall, drawn as 30 straight segments and hit-tested by recursive subdivision
    /// against the control-point hull.
    /// </summary>
    class BezierShape : IShape
    {
        /// <summary>
        /// The control points of the bezier shape
        /// </summary>
        Vector2[] v;

        List<LineShape> lineList;

        BezierShape[] splitCurves;
        ConvexHull2D4 hull;

        List<LineShape> debugLines = new List<LineShape>();

        public BezierShape(Vector2 v0, Vector2 v1, Vector2 v2, Vector2 v3)
        {
            v = new Vector2[4];
            v[0] = v0;
            v[1] = v1;
            v[2] = v2;
            v[3] = v3;

            lineList = getLineList(30);
        }

        public void texturize(Texture2D texture)
        {
            foreach (LineShape line in lineList)
            {
                line.texturize(texture);
            }
        }

        public void draw(SpriteBatch spriteBatch)
        {
            foreach (LineShape line in lineList)
            {
                line.draw(spriteBatch);
            }

            foreach (LineShape line in debugLines)
            {
                line.texturize(ResourceManager.Instance.GetTexture("default_line"));
                line.draw(spriteBatch);
            }
        }

        /// <summary>
        /// Returns a list of line segments which approximates the bezier curve
        /// </summary>
        /// <param name="nrOfEdges"></param>
        /// <returns></returns>
        private List<LineShape> getLineList(int nrOfEdges)
        {
            // With 30 edges dt is 1/30, so points sit at t = 0, 1/30, ... 29/30; t = 1 is never
            // sampled here.
            float dt = 1f / nrOfEdges;
            List<Vector2> points = new List<Vector2>();

            // Power-basis coefficients, so that A t^3 + B t^2 + C t + v0 equals the Bernstein form
            // of the curve.
            Vector2 C = new Vector2(3 * (v[1].X - v[0].X), 3 * (v[1].Y - v[0].Y));
            Vector2 B = new Vector2(3 * (v[2].X - v[1].X) - C.X, 3 * (v[2].Y - v[1].Y) - C.Y);
            Vector2 A = new Vector2(v[3].X - v[0].X - C.X - B.X, v[3].Y - v[0].Y - C.Y - B.Y);

            for (int i = 0; i < nrOfEdges; i++)
            {
                float t = dt * i;
                float x = A.X * (float)Math.Pow(t, 3) + B.X * (float)Math.Pow(t, 2) + C.X * t + v[0].X;
                float y = A.Y * (float)Math.Pow(t, 3) + B.Y * (float)Math.Pow(t, 2) + C.Y * t + v[0].Y;

                points.Add(new Vector2(x, y));
            }

            List<LineShape> lines = new List<LineShape>();

            // Last line segment
            for (int i = 0; i < nrOfEdges; i++)
            {
                // The final segment ends exactly at v[3] because the sampling loop stops short of
                // t = 1.
                if (i == nrOfEdges-1)
                    lines.Add(new LineShape(points.ElementAt(i), v[3]));
                else
                    lines.Add(new LineShape(points.ElementAt(i), points.ElementAt(i + 1)));
            }

            return lines;
        }

        /// <summary>
        /// Built lazily and cached; the control points never change after construction.
        /// </summary>
        public ConvexHull2D4 convexHull()
        {
            if (hull == null)
                hull = new ConvexHull2D4(v[0], v[1], v[2], v[3]);

            return hull;
        }

        public Vector2[] getBoundingVolume()
        {
            Vector2[] o = new Vector2[4];
            o[0] = v[0];
            o[1] = v[1];
            o[2] = v[2];
            o[3] = v[3];

            return o;
        }

        /// <summary>
        /// Divide and conquer algorithm to determine if a ray intersected the bezier curve
        /// </summary>
        /// <param name="ray"></param>
        /// <returns></returns>
        public RayIntersection intersects(Ray ray)
        {
            if (RayConvexHull2D4Overlap(ray, convexHull()))
            {
                BezierShape[] splitCurves = split();

                // Default division limit is 11
                int divideLimit = 11;

                RayIntersection hitData = new RayIntersection();
                // Starts at the maximum so the first leaf reached always records a hit.
                hitData.T = Single.MaxValue;

                if (goDeeper(ray, splitCurves, divideLimit - 1, hitData))
                    return hitData;
            }

            return null;
        }

        /// <summary>
        /// Recursive function which divides the bezier curve until the hitcurve is small enough to be considered flat.
        /// 
        /// divideLimit is there to avoid infinite recursion if the curve contains a singularity (in which case the bezier curve
        /// won't be approximated anymore and recursion will keep going indefinitely).
        /// </summary>
        /// <param name="ray"></param>
        /// <param name="possibleHits"></param>
        /// <param name="divideLimit"></param>
        /// <param name="hitData"></param>
        /// <returns></returns>
        private bool goDeeper(Ray ray, BezierShape[] possibleHits, int divideLimit, RayIntersection hitData)
        {
            bool intersectionFound = false;

            if (divideLimit > 0)
            {
                // Both halves are visited rather than stopping at the first hit, so the leaf
                // nearest the ray origin wins.
                for (int i = 0; i < possibleHits.Count(); ++i)
                {
                    if (RayConvexHull2D4Overlap(ray, possibleHits[i].convexHull()))
                    {
                        if (goDeeper(ray, possibleHits[i].split(), divideLimit - 1, hitData))
                        {
                            intersectionFound = true;
                        }
                    }
                }
            }
            // the curve is now considered flat (impossible to determine with infinite precision, but this is the best we can do)
            else if (divideLimit == 0)
            {
                // The average of the four control points stands in for the hit point on a piece
                // this small.
                Vector2 midPoint = (possibleHits[0].v[0] + possibleHits[0].v[1] + possibleHits[0].v[2] + possibleHits[0].v[3]) / 4;
                if ((midPoint - ray.Origin).Length() < hitData.T)
                {
                    LineShape hitCurveSimulation = new LineShape(possibleHits[0].v[0], possibleHits[0].v[3]);
                    Vector2 dir = hitCurveSimulation.direction();

                    // Perpendicular of the chord from v[0] to v[3]; its sign is settled later by
                    // the ray's facing check.
                    hitData.Normal = new Vector2(dir.Y, -dir.X);
                    hitData.Normal.Normalize();
                    hitData.T = (midPoint - ray.Origin).Length();
                }

                // Reports a hit even when a closer one was already stored, so callers learn only
                // that something was hit.
                intersectionFound = true;
            }

            return intersectionFound;
        }

        /// <summary>
        /// True when the forward ray crosses any hull edge, with a 0.001 margin on the edge
        /// parameter so hits at corners are not lost. Edges parallel to the ray are skipped.
        /// </summary>
        private bool RayConvexHull2D4Overlap(Ray ray, ConvexHull2D4 hull)
        {
            float intersectionT;
            float intersectionLineT;
            Vector2 lineDirection;
            foreach (LineShape line2 in hull.LineList)
            {
                lineDirection = line2.Destination - line2.Origin;

                if (Vector2.Dot(new Vector2(lineDirection.Y, -lineDirection.X), ray.Direction) != 0)
                {
                    intersectionT = Vector2.Dot(new Vector2(lineDirection.Y, -lineDirection.X), line2.Origin - ray.Origin) / Vector2.Dot(new Vector2(lineDirection.Y, -lineDirection.X), ray.Direction);
                    intersectionLineT = Vector2.Dot(new Vector2(ray.Direction.Y, -ray.Direction.X), line2.Origin - ray.Origin) / Vector2.Dot(new Vector2(lineDirection.Y, -lineDirection.X), ray.Direction);

                    // Only hits strictly ahead of the origin count, so a ray leaving a surface is
                    // not caught at T = 0.
                    if (intersectionT > 0 && intersectionLineT >= -0.001 && intersectionLineT <= 1.001)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Splits the curve into two separate BezierShape objects. Used in the divide and conquer algorithm.
        /// </summary>
        /// <returns></returns>
        private BezierShape[] split()
        {
            if (splitCurves == null)
            {
                LineShape[] lines = new LineShape[3];

                lines[0] = new LineShape(v[0], v[1]);
                lines[1] = new LineShape(v[1], v[2]);
                lines[2] = new LineShape(v[2], v[3]);

                LineShape[] lines2 = new LineShape[2];

                lines2[0] = new LineShape(lines[0].Center, lines[1].Center);
                lines2[1] = new LineShape(lines[1].Center, lines[2].Center);

                LineShape line = new LineShape(lines2[0].Center, lines2[1].Center);

                Vector2 middlePoint = line.Center;

                // Create two bezier spline splits from the control points
                splitCurves = new BezierShape[2];

                splitCurves[0] = new BezierShape(v[0], lines[0].Center, lines2[0].Center, middlePoint);
                splitCurves[1] = new BezierShape(middlePoint, lines2[1].Center, lines[2].Center, v[3]);
            }
            
            return splitCurves;
        }
    }
}
