/*
 * Collects points in insertion order and turns each consecutive pair into a LineShape segment.
 * PointsToLines builds a new list on each access by uniting the segments from two point lists, and
 * clear empties the stored points.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace MirrorMatch
{
    class Path
    {
        private List<Vector2> pointList;
        public Path()
        {
            pointList = new List<Vector2>();
        }
        public void addPoint(Vector2 point)
        {
            pointList.Add(point);
        }
        public List<LineShape> PointsToLines
        {
            get
            {
                // Union drops duplicate segments according to LineShape's equality, and a new list
                // is built on every access.
                return new List<LineShape>(pointsToLines(pointList).Union(pointsToLines(getPoints(0))));
            }
        }
        /// <summary>
        /// n points give n-1 segments, and fewer than two points give an empty list. For example,
        /// points A, B, C give AB and BC.
        /// </summary>
        private List<LineShape> pointsToLines(List<Vector2> pointList)
        {
            List<LineShape> lines = new List<LineShape>();
            if (pointList.Count > 1)
            {
                for (int i = 0; i < pointList.Count-1; i++)
                {
                    lines.Add(new LineShape(pointList.ElementAt(i), pointList.ElementAt(i + 1)));
                }
            }
            return lines;
        }

        private List<Vector2> getPoints(int nrOfEdges)
        {
            List<Vector2> chPoints = new List<Vector2>();
            List<LineShape> lines = pointsToLines(pointList);
            
            return chPoints;
        }
        public void clear()
        {
            pointList.Clear();
        }
    }
}
