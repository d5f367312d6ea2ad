/*
 * Holds one root LaserRay for the whole beam and forwards recalculation and drawing to it;
 * getLines asks the root to collect its points into a fresh list.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace MirrorMatch
{
    class Beam
    {
        LaserRay root;
        public Beam(Sprite sprite, string ownerId = "Unknown")
        {
            root = new LaserRay(sprite, ownerId);
        }
        public void recalculate(Vector2 originPosition, Vector2 direction, float energy = 100)
        {
            // The root gets float.MaxValue, the largest float, as its last argument, so no finite
            // bound is set at the start of the beam.
            root.recalculate(energy, originPosition, direction, float.MaxValue);
        }
        public void draw( SpriteBatch spriteBatch)
        {
            root.draw(spriteBatch);
        }
        public List<Vector2> getLines()
        {
            List<Vector2> lines = new List<Vector2>();
            this.root.getPoints(lines);
            return lines;
        }
    }
}
