using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using System.Xml.Serialization;

namespace MirrorMatch

{
    /// <summary>
    /// Provides services that manages and keeps track of game states
    /// </summary>
    class StateManager
    {
        private State activeState;

        public StateManager(State initialState)
        {
            activeState = initialState;
        }

        /// <summary>
        /// Loads all game content that aren't loaded from default
        /// </summary>
        public void LoadContent()
        {
            activeState.LoadContent();
        }

        /// <summary>
        /// Updates the current state. If the current state has ended,
        /// the state will be changed the state specified in NextState.
        /// </summary>
        /// <param name="gameTime"></param>
        public void Update(GameTime gameTime)
        {
            // The switch happens before Update, so the state that set NextState gets no further
            // Update or Draw. The old state is cleaned up before the new one loads its content.
            if (null != activeState.NextState)
            {
                activeState.Cleanup();

                activeState = activeState.NextState;

                activeState.LoadContent();
            }

            activeState.Update(gameTime);
        }

        /// <summary>
        /// Draws the drawable features of the current state.
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="spriteBatch"></param>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            activeState.Draw(gameTime, spriteBatch);
        }

        /// <summary>
        /// Releases game content and memory  that won't be loaded from content managers
        /// </summary>
        public void Cleanup()
        {
            activeState.Cleanup();
        }
    }

    /// <summary>
    /// Provides drawing and texturing services
    /// </summary>
    class Sprite
    {
        private Texture2D texture;
        private Vector2 origin;
        private Vector2 scale;
        private Color tint;
        public bool UseGlobalScaling = false;

        public Texture2D Texture { get { return texture; } private set { texture = value; } }
        public Vector2 Origin { get { return origin; } set { origin = value; } }
        public Vector2 Scale { get { return scale; } set { scale = value; } }
        public Color Tint { get { return tint; } set { tint = value; } }

        public Sprite(Texture2D textureImage = null)
        {
            Texture = textureImage;
            Scale = new Vector2(1, 1);
            Tint = Color.White;
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            Draw(spriteBatch, Vector2.Zero);
        }
        public void Draw(SpriteBatch spriteBatch, Vector2 position)
        {
            Draw(spriteBatch, position, 0);
        }
        public void Draw(SpriteBatch spriteBatch, Vector2 position, float rotation)
        {
            Draw(spriteBatch, position, rotation, new Vector2(0, 0));
        }
        public void Draw(SpriteBatch spriteBatch, Vector2 position, float rotation, Vector2 relativeOrigin)
        {
            // With global scaling both the position and the scale are multiplied by
            // MirrorMatch.ScalingFactor, so positions are in unscaled playfield units; without it
            // they are in screen pixels.
            if(UseGlobalScaling)
                spriteBatch.Draw(Texture, position * MirrorMatch.ScalingFactor + relativeOrigin, Texture.Bounds, Tint, rotation, Origin + relativeOrigin, Scale * MirrorMatch.ScalingFactor, SpriteEffects.None, 0);
            else
                spriteBatch.Draw(Texture, position + relativeOrigin, Texture.Bounds, Tint, rotation, Origin + relativeOrigin, Scale, SpriteEffects.None, 0);
        }
        /// <summary>
        /// Sets Scale so the texture draws at this pixel size; e.g. a 64x32 texture with
        /// SetSize(128, 16) gives a scale of (2, 0.5). This needs a texture, since the constructor
        /// allows null.
        /// </summary>
        public void SetSize(int width, int height)
        {
            Scale = new Vector2((float)width / Texture.Width, (float)height / Texture.Height);   
        }
    }
    class KdTree
    {
        public const bool HORIZONTAL = false;
        public const bool VERTICAL = true;

        private KdTree[] children = new KdTree[2];
        private Vector2 min;
        private Vector2 max;
        private List<Entity> entities;
        private bool direction;

        public static bool debugColoring = false;
        private int debugColor = 0;

        public KdTree(Vector2 min, Vector2 max)
        {
            this.min = min;
            this.max = max;
            for(int i = 0; i < 2; i++)
            {
                children[i] = null;
            }
            entities = new List<Entity>();
        }

        /// <summary>
        /// Generates a KdTree (wrapped in a root node) recursively to a specified depth
        /// </summary>
        /// <param name="min">Cell top left</param>
        /// <param name="max">Cell Bottom Right</param>
        /// <param name="depth">Depth of this Object (i.e. the number of vertical and/or horizontal cuts)</param>
        /// <returns>Root node of the tree</returns>
        public static KdTree generate(Vector2 min, Vector2 max, int depth, bool direction)
        {
            if (depth <= 0)
                return null;
            else
            {
                KdTree tree = new KdTree(min, max);
                tree.direction = direction;
                // VERTICAL cuts the Y range (a top and bottom child); HORIZONTAL cuts the X range.
                if (direction == VERTICAL)
                {
                    tree.children[0] = generate(new Vector2(min.X, min.Y), new Vector2(max.X, (min.Y + max.Y) / 2), depth - 1, !direction);
                    tree.children[1] = generate(new Vector2(min.X, (min.Y + max.Y) / 2), new Vector2(max.X, max.Y), depth - 1, !direction);
                }
                else
                {
                    tree.children[0] = generate(new Vector2(min.X, min.Y), new Vector2((min.X + max.X) / 2, max.Y), depth - 1, !direction);
                    tree.children[1] = generate(new Vector2((min.X + max.X) / 2, min.Y), new Vector2(max.X, max.Y), depth - 1, !direction);
                }
                return tree;
            }
        }

        /// <summary>
        /// Adds an entity to the appropriate node (by its bounding volume)
        /// </summary>
        /// <param name="entity"></param>
        public void addEntity(Entity entity)
        {
            Vector2[] boundingVolume = entity.getBoundingVolume();
            bool outsideMaxX = true;
            bool outsideMinX = true;
            bool outsideMinY = true;
            bool outsideMaxY = true;
            // An entity is rejected only when every bounding-volume point lies beyond the same
            // side of the cell, so a volume whose corners straddle the cell is kept even if no
            // corner lies inside it.
            foreach(Vector2 v in boundingVolume)
            {
                if (v.X <= max.X)
                    outsideMaxX = false;
                if(v.X >= min.X)
                    outsideMinX = false;
                if (v.Y <= max.Y)
                    outsideMaxY = false;
                if (v.Y >= min.Y)
                    outsideMinY = false;
            }

            // Entities that touch this cell are passed to both children, so one entity can end up
            // in many leaves, and each child again drops it if it lies outside.
            if (outsideMaxX || outsideMinX || outsideMinY || outsideMaxY)
                return;
            if (children[0] == null && children[1] == null)
            {
                
                entities.Add(entity);
            }
            else 
            {
                // Inner nodes from generate always have both children, so this assumes the tree
                // came from generate; a single node made with the constructor acts as a leaf.
                children[0].addEntity(entity);
                children[1].addEntity(entity);
            }
        }

        /// <summary>
        /// Returns the closest intersection of a ray (within the KdTree) with an entity, with the specified max distance
        /// </summary>
        /// <param name="ray"></param>
        /// <param name="maxDistance">Max Distance</param>
        /// <returns></returns>
        public RayIntersection getClosestIntersection(Ray ray, float maxDistance = Single.MaxValue)
        {
            // debugColor records how far the query got for drawDebugData: 1 means the ray was
            // tested here, 2 means it crossed this cell's boundary.
            if (debugColoring)
                this.debugColor = 1;
            LineShape top = new LineShape(new Vector2(min.X, min.Y), new Vector2(max.X, min.Y));
            LineShape left = new LineShape(new Vector2(min.X, min.Y), new Vector2(min.X, max.Y));
            LineShape right = new LineShape(new Vector2(max.X, min.Y), new Vector2(max.X, max.Y));
            LineShape bottom = new LineShape(new Vector2(min.X, max.Y), new Vector2(max.X, max.Y));
            // The ray is tested against the four cell edges first; if it crosses none of them the
            // whole subtree is skipped. A ray starting inside a cell crosses at least one edge on
            // its way out.
            RayIntersection topIntersection = top.intersects(ray);
            if (topIntersection == null &&
                left.intersects(ray) == null &&
                bottom.intersects(ray) == null &&
                right.intersects(ray) == null )
                return null;
            if (debugColoring)
                this.debugColor = 2;
            if (children[0] != null && children[1] != null) {
                // Children are visited nearest-first by projecting each cell centre onto the ray
                // direction, so the first non-null child result is returned without comparing it
                // against the other child.
                float c1 = Vector2.Dot((children[0].min + children[0].max) / 2 - ray.Origin, ray.Direction);
                float c2 = Vector2.Dot((children[1].min + children[1].max) / 2 - ray.Origin, ray.Direction);
                if (c1 < c2)
                {
                    RayIntersection result = children[0].getClosestIntersection(ray, maxDistance);
                    if (result != null)
                        return result;
                    result = children[1].getClosestIntersection(ray, maxDistance);
                    if (result != null)
                        return result;
                    return null;
                }
                else
                {
                    RayIntersection result = children[1].getClosestIntersection(ray, maxDistance);
                    if (result != null)
                        return result;
                    result = children[0].getClosestIntersection(ray, maxDistance);
                    if (result != null)
                        return result;
                    return null;
                }
            } else
            {
                RayIntersection current = null;
                foreach (Entity entity in entities)
                {
                    RayIntersection intersection = entity.intersects(ray);
                    if (intersection != null)
                    {
                        if ((current == null || intersection.T < current.T) && intersection.T <= maxDistance)
                        {
                            // A hit is accepted only if its point lies inside this leaf (with a
                            // 0.01 margin), because an entity spanning several leaves is stored in
                            // each of them; a hit beyond this cell is left for a later leaf so the
                            // near-first ordering stays correct.
                            Vector2 intersectionPoint = ray.Origin + ray.Direction * intersection.T;
                            if (intersectionPoint.X >= min.X - 0.01f && intersectionPoint.X <= max.X + 0.01f 
                                && intersectionPoint.Y >= min.Y - 0.01f && intersectionPoint.Y <= max.Y + 0.01f)
                            {
                               current = intersection;
                            }
                        }
                    }
                }
                return current;
            }
        }

        /// <summary>
        /// Draws the debug data, using a sprite batch, of the KdTree
        /// Draws the structure of the tree and the colours it depending on the result of getClosestIntersection
        /// </summary>
        /// <param name="spriteBatch"></param>
        public void drawDebugData(SpriteBatch spriteBatch, int offset = 0)
        {
            Color col = Color.White;
            if (debugColor == 1)
                col = Color.Red;
            else if (debugColor == 2)
                col = Color.Green;
            // The colour is cleared after drawing so each frame shows only that frame's queries.
            debugColor = 0;
            Texture2D texture = ResourceManager.Instance.GetTexture("default_line");
            // Each level is inset by 2 more pixels than its parent so nested cell borders don't
            // draw over each other.
            int miX = (int)min.X + offset;
            int maX = (int)max.X - offset;
            int miY = (int)min.Y + offset;
            int maY = (int)max.Y - offset;
            int height = maY - miY;
            int width = maX - miX;
            spriteBatch.Draw(texture, new Rectangle(miX, miY, 1, height), col);
            spriteBatch.Draw(texture, new Rectangle(miX, miY, width, 1), col);
            spriteBatch.Draw(texture, new Rectangle(maX, miY, 1, height), col);
            spriteBatch.Draw(texture, new Rectangle(miX, maY, width, 1), col);
            foreach (KdTree tree in children)
            {
                if(tree != null)
                    tree.drawDebugData(spriteBatch, offset + 2);
            }
        }
    }

    /// <summary>
    /// The super class of all game states, which involve things such as
    /// menus, game playing, win states, etc.
    /// 
    /// State is an abstract meaning the implementing subclass must define
    /// the methods that it inherits from this abstract class
    /// </summary>
    abstract class State
    {
        State nextState = null;

        public State NextState
        {
            get { return nextState; }
            protected set { nextState = value; }
        }

        /// <summary>
        /// Loads any content of the game state that wasn't loaded via the default
        /// ContentManager
        /// </summary>
        public abstract void LoadContent();

        /// <summary>
        /// Updates the game state
        /// </summary>
        /// <param name="gameTime"></param>
        public abstract void Update(GameTime gameTime);

        /// <summary>
        /// Updates the game state, draws any drawable features
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="spriteBatch"></param>
        public abstract void Draw(GameTime gameTime, SpriteBatch spriteBatch);

        /// <summary>
        /// Releases game state content and memory that won't be unloaded from
        /// the default ContentManager automatically.
        /// </summary>
        public abstract void Cleanup();
    }
    /// <summary>
    /// Keeps track of players' scores, victory limits, victories
    /// </summary>
    class ScoreData
    {
        private Dictionary<string, float> scoreBoard;
        private Dictionary<string, int> victoryBoard;
        private int victoryLimit;

        public ScoreData()
        {
            scoreBoard = new Dictionary<string, float>();
            victoryBoard = new Dictionary<string, int>();
        }
        public ScoreData(params string[] playerIDs) : this()
        {
            foreach (string ID in playerIDs)
            {
                // Dictionary.Add throws on a duplicate ID, so each player ID must be passed only
                // once.
                scoreBoard.Add(ID, 0);
                victoryBoard.Add(ID, 0);
            }
        }

        /// <summary>
        /// Registers the score of a player
        /// </summary>
        /// <param name="playerID">Identifier of the player</param>
        /// <param name="score">Score gained/lost</param>
        public void RegisterScore(string playerID, float score)
        {
            // Unknown players are added on their first score, so the board can grow beyond the IDs
            // given to the constructor.
            if (scoreBoard.ContainsKey(playerID))
                scoreBoard[playerID] += score;
            else scoreBoard.Add(playerID, score);
        }

        /// <summary>
        /// Registers a victory for a given player
        /// </summary>
        /// <param name="playerID">Identifier of the player</param>
        public void RegisterVictory(string playerID)
        {
            if (victoryBoard.ContainsKey(playerID))
                victoryBoard[playerID]++;
            else victoryBoard.Add(playerID, 1);
        }
        public int VictoryLimit
        {
            get
            {
                return victoryLimit;
            }
            set
            {
                // The limit stays 0 until it is set, so PlayerHasWon is true from the start unless
                // VictoryLimit is assigned.
                if (value > 0)
                    victoryLimit = value;
                else throw new ArgumentOutOfRangeException("Victory limit must be larger than zero");
            }
        }
        /// <summary>
        /// Dictionary linking players to a score with their identification.
        /// </summary>
        public Dictionary<string, float> ScoreBoard
        {
            get
            {
                return scoreBoard;
            }
        }
        /// <summary>
        /// Dictionary linking players to their victory count
        /// </summary>
        public Dictionary<string, int> VictoryBoard
        {
            get
            {
                return victoryBoard;
            }
        }

        /// <summary>
        /// Returns a string representing the score board in order of insertion.
        /// </summary>
        public string ScoreBoardAsString
        {
            get
            {
                string result = "";
                // ElementAt on a Dictionary follows its enumeration order, which matches insertion
                // order only while no entries are removed.
                for (int i = 0; i < scoreBoard.Count; i++)
                {
                    KeyValuePair<string, float> pair = scoreBoard.ElementAt(i);
                    result += pair.Key + ": " + pair.Value + " points\n";
                }
                return result;
            }
        }

        /// <summary>
        /// Returns a string representing the victory board in order of insertion.
        /// </summary>
        public string VictoryBoardAsString
        {
            get
            {
                string result = "";
                for (int i = 0; i < victoryBoard.Count; i++)
                {
                    KeyValuePair<string, int> pair = victoryBoard.ElementAt(i);
                    result += pair.Key + ": " + pair.Value + " victories\n";
                }
                return result;
            }
        }

        /// <summary>
        /// Returns the first player encountered with the highest score.
        /// </summary>
        public string HighestScore
        {
            get
            {
                // ElementAt(0) throws on an empty board, so at least one player must be
                // registered. Ties keep the earlier entry because the comparison is strict.
                KeyValuePair<string, float> topScore = scoreBoard.ElementAt(0);
                foreach (KeyValuePair<string, float> pair in scoreBoard)
                {
                    if (pair.Value > topScore.Value)
                        topScore = pair;
                }
                return topScore.Key;
            }
        }
        /// <summary>
        /// Returns the first player encountered with the highest number of victories
        /// </summary>
        public string HighestNumberOfVictories
        {
            get
            {
                KeyValuePair<string, int> topWins = victoryBoard.ElementAt(0);
                foreach (KeyValuePair<string, int> pair in victoryBoard)
                {
                    if (pair.Value > topWins.Value)
                        topWins = pair;
                }
                return topWins.Key;
            }
        }

        /// <summary>
        /// Returns whether the player with the highest number of victories
        /// has reached the victory limit
        /// </summary>
        public bool PlayerHasWon
        {
            get
            {
                // This inherits the empty-board exception from HighestNumberOfVictories.
                string bestPlayer = HighestNumberOfVictories;
                if (victoryBoard[bestPlayer] >= victoryLimit)
                    return true;
                return false;
            }
        }
    }

    abstract class Entity
    {
        private Vector2 position;
        private float orientation;

        public Vector2 Position { get { return position; } set { position = value; } }
        public float Orientation { get { return orientation; } set { orientation = value; } }


        protected Entity()
        {
            Position = new Vector2(0, 0);
            Orientation = 0;
        }

        public abstract Vector2[] getBoundingVolume();

        public abstract void Draw(SpriteBatch spriteBatch);

        /// <summary>
        /// The default entity never blocks a ray; subclasses override this to report a hit distance
        /// T along the ray.
        /// </summary>
        public virtual RayIntersection intersects(Ray ray)
        {
            return null;
        }

        public virtual void onIntersection(LaserRay ray, RayIntersection intersection)
        {
        }
    }
}
