/*
 * Base player entity that owns health, energy, a trailing tail, sprites and a HUD, and reacts to
 * laser hits. The constructor lays out a chain of tail points behind the spawn position. Each
 * Update makes that chain follow the player and derives two offset paths that taper toward the
 * tail end, which TailLines exposes as line shapes. A laser hit flows from onIntersection through
 * IntersectionResponse, which adjusts health and score and may call PlayerDeath, which then
 * respawns the player. LoadContent must run before Draw, since it creates the sprites and the HUD.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MirrorMatch
{
    class Player : Entity
    {
        public const int MAX_HEALTH = 100;
        public const int MAX_ENERGY = 100;



        /// <summary>
        /// With tailLength 70 and 50 points, neighbouring tail points sit 1.4 units apart.
        /// </summary>
        protected const int nrOfEdges = 50;
        protected const float tailLength = 70f; //Måste vara längre än den kortaste raycasten.
        protected const float tailOffset = 10f;
        protected float health;
        protected float energy;
        protected float energyRechargeSpeed = 1f;
        public float energyDrainSpeed = 1.5f;
        protected float healthDrain = 1.7f;

        protected Vector2 direction;
        protected Vector2 speed;



        protected List<TailPoint> tail;
        protected List<float> offsetLength;
        protected Path pathLeft;
        protected Path pathRight;
        protected Sprite laserSprite;
        protected Sprite playerSprite;
        protected bool shooting;
        protected float collisionRadius;
        protected HUD hud;

        public string Id { get; private set; }

        public List<Vector2> offsetPoints { get; set; }


        protected Vector2 spawnPoint;
        private bool updatePosition;
        public ScoreData scoreData { get; set; }

        public Player(Vector2 spawnPosition, string playerId, ScoreData scoreData)
            : base()
        {
            this.UpdatePosition = false;
            this.spawnPoint = spawnPosition;
            this.scoreData = scoreData;




            this.Id = playerId;

            this.Position = spawnPosition;

            this.direction = new Vector2(1, 1);
            this.direction.Normalize();
            this.pathLeft = new Path();
            this.pathRight = new Path();

            this.health = MAX_HEALTH;
            this.energy = MAX_ENERGY;

            this.collisionRadius = 13f;
            this.offsetLength = new List<float>();
            this.offsetPoints = new List<Vector2>();
            this.tail = new List<TailPoint>();
            this.tail.Add(new TailPoint(Position, null));
            // Each point records the previous one as its parent; the first point has none.
            this.tail.Add(new TailPoint(Position - direction * tailLength / nrOfEdges, this.tail.ElementAt(0)));
            for (int i = 2; i < nrOfEdges; i++)
            {
                this.tail.Add(new TailPoint(this.tail.ElementAt(i - 1).Position - direction * tailLength / nrOfEdges, this.tail.ElementAt(i - 1)));
                // Holds one width per point i = 2..49, 48 values in all. Update reads them as
                // offsetLength[i - 2].
                this.offsetLength.Add(tailOffset / i);

            }
        }

        public virtual void LoadContent()
        {
            this.laserSprite = new Sprite(ResourceManager.Instance.GetTexture("lazor"));
            // The origin is set at the texture's left middle so a laser sprite extends outward
            // from its start point, which LaserRay.draw relies on.
            int h = this.laserSprite.Texture.Height / 2;
            this.laserSprite.Origin = new Vector2(0, h);
            this.laserSprite.UseGlobalScaling = true;
            this.laserSprite.Tint = Color.OrangeRed;

            Texture2D t = ResourceManager.Instance.GetTexture("mouse");
            this.playerSprite = new Sprite(t);
            this.playerSprite.Scale = new Vector2(0.125f, 0.125f);
            this.playerSprite.Origin = new Vector2(t.Width / 2, t.Height / 2);
            this.playerSprite.UseGlobalScaling = true;


            this.hud = new HUD();
            this.hud.init(MirrorMatch.Instance.WindowWidth, MirrorMatch.Instance.WindowHeight, 40);

        }

        public virtual void Update(GameTime gameTime)
        {
            // The first two points are pinned: one at the player and one tailLength / nrOfEdges
            // behind it along direction. The rest follow.
            this.tail.ElementAt(0).Position = this.Position;
            this.tail.ElementAt(1).Position = (this.Position - this.direction * tailLength / nrOfEdges);
            this.offsetPoints.Clear();

            for (int i = 2; i < this.tail.Count; i++)
            {
                Vector2 lastDirection = this.tail.ElementAt(i - 2).Position - this.tail.ElementAt(i - 1).Position;
                Vector2 currentDirection = this.tail.ElementAt(i - 1).Position - this.tail.ElementAt(i).Position;
                currentDirection.Normalize();
                // Each later point is pulled to exactly 1.4 units from its predecessor, along the
                // line toward its old position, so the chain drags behind like a rope.
                this.tail.ElementAt(i).Position = this.tail.ElementAt(i - 1).Position - currentDirection * tailLength / nrOfEdges;
                Vector2 offsetDirection = this.tail.ElementAt(i - 1).ParentPosition - this.tail.ElementAt(i - 1).Position;
                // Mapping (x, y) to (y, -x) gives a perpendicular to the segment toward the
                // parent. The pair of points on either side of point i-1 sits offsetLength[i-2]
                // away, from 5 at point 1 down to about 0.2 at point 48.
                offsetDirection = new Vector2(offsetDirection.Y, -offsetDirection.X);
                offsetDirection.Normalize();
                offsetDirection *= this.offsetLength.ElementAt(i - 2);
                this.offsetPoints.Add(this.tail.ElementAt(i - 1).Position + offsetDirection);
                this.offsetPoints.Add(this.tail.ElementAt(i - 1).Position - offsetDirection);
            }
            this.pathLeft.clear();
            // offsetPoints alternates sides, with even indices on one side and odd on the other.
            // Each path therefore takes 48 points and ends at the tail tip, closing the taper.
            for (int i = 0; i < nrOfEdges - 2; i++)
            {
                this.pathLeft.addPoint(this.offsetPoints[i * 2]);
            }
            this.pathLeft.addPoint(this.tail.Last().Position);


            this.pathRight.clear();
            for (int i = 0; i < nrOfEdges - 2; i++)
            {
                this.pathRight.addPoint(this.offsetPoints[i * 2 + 1]);
            }
            this.pathRight.addPoint(this.tail.Last().Position);
        }
        public override void Draw(SpriteBatch spriteBatch)
        {
            this.playerSprite.Draw(spriteBatch, this.Position, this.Radian);
            Texture2D tmpPoint = ResourceManager.Instance.GetTexture("point");
            foreach (Vector2 v in this.offsetPoints)
            {
                // The debug dots are scaled by ScalingFactor in both position and size, matching
                // the HUD's scaling.
                spriteBatch.Draw(tmpPoint, v * MirrorMatch.ScalingFactor, tmpPoint.Bounds, Color.White, 0, new Vector2(tmpPoint.Width / 2, tmpPoint.Height / 2), new Vector2(2f, 2f) * MirrorMatch.ScalingFactor, SpriteEffects.None, 0);
            }

            // Dividing the float values by the int maxima yields fractions; for example, 42.5 /
            // 100 = 0.425.
            this.hud.draw(this.Position, MirrorMatch.ScalingFactor, this.health / MAX_HEALTH, this.energy / MAX_ENERGY);
        }
        public override RayIntersection intersects(Ray ray)
        {
            // Ray-circle test that assumes a unit ray direction: tca is the distance along the ray
            // to the point nearest the center, and d2 is the squared miss distance.
            Vector2 p = this.Position - ray.Origin;
            float tca = Vector2.Dot(p, ray.Direction);
            float pDotP = Vector2.Dot(p, p);
            float r2 = this.collisionRadius * this.collisionRadius;
            // Rejects a circle behind the ray when the origin lies outside it.
            if (tca < 0 && pDotP > r2)
                return null;

            float d2 = pDotP - tca * tca;
            if (d2 > r2)
                return null;

            float thc = (float)Math.Sqrt(r2 - d2);
            float t0;
            // A ray starting inside the circle gets no hit for this circle. Example: center (30,
            // 0), radius 13 and a ray from the origin along (1, 0) give tca 30, d2 0, thc 13 and T
            // 17.
            if (pDotP > r2)
            {
                t0 = tca - thc;
            }
            else
            {
                t0 = tca + thc;
                return null;
            }
            RayIntersection intersection = new RayIntersection();
            intersection.T = t0;
            // The normal points from the center to the hit point and has length collisionRadius
            // rather than 1; in the example above, (17, 0) - (30, 0) = (-13, 0).
            intersection.Normal = ray.Origin + ray.Direction * t0 - this.Position;
            intersection.IntersectingEntity = this;
            return intersection;
        }

        public override void onIntersection(LaserRay ray, RayIntersection intersection)
        {
            // Each hit costs 1.7 health. From 100, 58 hits leave about 1.4, and the 59th drops
            // health below 0, which triggers death.
            float newHealth = this.health - healthDrain;
            this.IntersectionResponse(ray.OwnerID, newHealth);
        }

        public virtual void IntersectionResponse(string rayOwnerId, float newHealth)
        {
            this.health = newHealth;
            this.UpdateHealth = true;

            float scoreModifier = 0;

            // On a killing hit the overshoot is added, so health going from 1.4 to -0.3 gives a
            // modifier of 2.0. Hitting oneself subtracts the modifier from one's own score.
            if (this.health <0)
                scoreModifier = healthDrain - this.health;
                else scoreModifier = healthDrain;

            if (rayOwnerId == this.Id)
                this.scoreData.RegisterScore(rayOwnerId, -scoreModifier);
            else
                this.scoreData.RegisterScore(rayOwnerId, scoreModifier);


            if (this.health < 0)
                PlayerDeath(rayOwnerId);


        }

        public virtual void PlayerDeath(string killerId)
        {
            this.health = 0;


            // The victory goes to the killer only when it is another player; Respawn runs in both
            // cases.
            if (killerId != Id)
                this.scoreData.RegisterVictory(killerId);



                this.Respawn();


        }

        protected virtual void Respawn()
        {
            // UpdatePosition, UpdateHealth and RecentlyDied are set here and never cleared in this
            // class.
            this.Position = spawnPoint;
            this.UpdatePosition = true;

            this.UpdateHealth = true;
            this.RecentlyDied = true;

            this.health = MAX_HEALTH;
            this.energy = MAX_ENERGY;
        }



        public override Vector2[] getBoundingVolume()
        {
            // Corners of the axis-aligned square of side 2 × collisionRadius around the player.
            Vector2[] bounds = new Vector2[4];
            bounds[0] = new Vector2(Position.X - collisionRadius, Position.Y - collisionRadius);
            bounds[1] = new Vector2(Position.X - collisionRadius, Position.Y + collisionRadius);
            bounds[2] = new Vector2(Position.X + collisionRadius, Position.Y - collisionRadius);
            bounds[3] = new Vector2(Position.X + collisionRadius, Position.Y + collisionRadius);
            return bounds;
        }
        public List<LineShape> TailLines
        {
            get
            {
                // Union also drops any lines that LineShape's equality treats as duplicates.
                return new List<LineShape>(this.pathLeft.PointsToLines.Union(pathRight.PointsToLines));
            }
        }
        public List<TailPoint> Tail
        {
            get
            {
                return this.tail;
            }
        }
        public Vector2 Direction
        {
            get
            {
                return this.direction;
            }
            set
            {
                this.direction = value;
            }
        }
        public float Radian
        {
            // Subtracting π/2 makes a direction of (0, 1) give a rotation of 0.
            get { return (float)Math.Atan2(this.direction.Y, this.direction.X) - (float)Math.PI / 2; }
        }

        public bool UpdatePosition
        {
            get { return updatePosition; }
            set { updatePosition = value; }
        }
        private bool updateHealth;

        public bool UpdateHealth
        {
            get { return updateHealth; }
            set { updateHealth = value; }
        }

        private bool recentlyDied;

        public bool RecentlyDied
        {
            get { return recentlyDied; }
            set { recentlyDied = value; }
        }

        public bool Shooting
        {
            get
            {
                return this.shooting;
            }
        }
        public float Health
        {
            get
            {
                return health;
            }
            set
            {
                health = value;
            }
        }


    }
}
