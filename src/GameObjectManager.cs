/*
 * Keeps one shared registry of game entities: a static list that is also indexed in a KdTree, and
 * a dynamic list that callers edit directly. Callers must run initStaticTree before
 * setStaticEntities, because the latter inserts each entity into the tree that the former builds.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace MirrorMatch
{
    class GameObjectManager
    {
        private static GameObjectManager instance;

        private List<Entity> staticEntities;
        private List<Entity> dynamicEntities;
        private KdTree staticTree;

        private GameObjectManager()
        {
            staticEntities = new List<Entity>();
            dynamicEntities = new List<Entity>();
        }

        /// <summary>
        /// Creates the single instance on the first call, and every later call returns that same
        /// object.
        /// </summary>
        public static GameObjectManager GetInstance()
        {
            if (instance == null)
            {
                instance = new GameObjectManager();
            }
            return instance;
        }

        public KdTree StaticTree
        {
            get
            {
                return staticTree;
            }
        }

        public List<Entity> StaticEntities
        {
            get
            {
                return staticEntities;
            }
        }

        public List<Entity> DynamicEntities
        {
            get
            {
                return dynamicEntities;
            }
        }

        /// <summary>
        /// Initializes the static tree.
        /// </summary>
        /// <param name="min">Southwest point to start generating the tree on.</param>
        /// <param name="max">Northeast point to start generating the tree on.</param>
        public void initStaticTree(Vector2 min, Vector2 max)
        {
            staticTree = KdTree.generate(min, max, 7, true);
        }

        /// <summary>
        /// Stores the caller's list itself rather than a copy, so later changes to it show through
        /// StaticEntities; each entity in it is also added to the current tree.
        /// </summary>
        public void setStaticEntities(List<Entity> ent)
        {
            staticEntities = ent;
            foreach (Entity entity in staticEntities)
            {
                staticTree.addEntity(entity);
            }
        }
    }
}
