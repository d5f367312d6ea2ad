using System.Collections.Generic;
using Microsoft.Xna.Framework;


//This should be a quad tree that holds level level Static Entities
//to attempt to lower the time complexity of ray intersection queries.
namespace MirrorMatch
{
    /// <summary>
    /// Quadtree over an axis-aligned box, each node split into four equal quadrants.
    /// </summary>
    class QuadTree
    {
        private QuadTree[] children = new QuadTree[4];

        private Vector2 min;
        private Vector2 max;

        private List<Entity> entities;  //This is unused at the moment

        public QuadTree(Vector2 min, Vector2 max)
        {
            this.min = min;
            this.max = max;

            //Set all null by default
            for(int i = 0; i < 4; i++)
            {
                this.children[i] = null;
            }

            this.entities = new List<Entity>(); //This is somewhat needless at the moment
        }

        /// generate_tree
        /// 
        /// INPUTS:
        /// min Min corner of the bounding box to split
        /// max Max corner of bounding box to split
        /// 
        /// RETURNS:
        /// QuadTree:
        ///     Returns a tree that has children bounding boxes which are filled
        ///     recursively up to depth.
        ///     
        private static QuadTree generate(Vector2 min, Vector2 max, int depth)
        {
            // Depth counts levels: depth 1 gives a leaf, depth 0 or less gives null.
            if (depth <= 0)
                return null;

            QuadTree tree = new QuadTree(min,max);

            Vector2 middle = (min + max) / 2.0f;

            // Children are ordered top-left, top-right, bottom-left, bottom-right when y grows
            // downward.
            tree.children[0] = generate(new Vector2(min.X, min.Y), new Vector2(middle.X, middle.Y), depth - 1);
            tree.children[1] = generate(new Vector2(middle.X, min.Y), new Vector2(max.X, middle.Y), depth - 1);
            // With depth 3 this builds 1 + 4 + 16 = 21 nodes.
            tree.children[2] = generate(new Vector2(min.X, middle.Y), new Vector2(middle.X, max.Y), depth - 1);
            tree.children[3] = generate(new Vector2(middle.X, middle.Y), new Vector2(max.X, max.Y), depth - 1);

            return tree;
        }
    }
}
