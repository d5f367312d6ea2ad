/*
 * Drives the player controlled on this machine. Each Update reads the controller for aim, movement
 * and firing, and spends or recharges energy. It then either recalculates the beam or extends an
 * aim line to the first obstacle, and finally pushes the player out of nearby geometry. Collision
 * uses eight fixed rays, one per axis and diagonal, re-anchored at the player on every update.
 * Draw shows the beam while shooting and the aim line otherwise.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace MirrorMatch
{
    class LocalPlayer : Player
    {
        /// <summary>
        /// Unit directions: four axis-aligned and four diagonal, with components of ±1/√2.
        /// </summary>
        protected Ray[] intersectors;
        private Beam b;
        private LineShape aim;
        private InGameController controls;

        public LocalPlayer(Vector2 spawnPosition, string playerId, InGameController controller, ScoreData scoreData)
            : base(spawnPosition, playerId, scoreData)
        {
            this.controls = controller;
            this.intersectors = new Ray[]{
                new Ray(this.Position, new Vector2(0,-1)),new Ray(this.Position, new Vector2(0,1)),
                new Ray(this.Position, new Vector2(-1,0)),new Ray(this.Position, new Vector2(1,0)),
                new Ray(this.Position, new Vector2(-0.70710678118654752440084436210485f,-0.70710678118654752440084436210485f)),
                new Ray(this.Position, new Vector2(0.70710678118654752440084436210485f,-0.70710678118654752440084436210485f)),
                new Ray(this.Position, new Vector2(-0.70710678118654752440084436210485f,0.70710678118654752440084436210485f)),
                new Ray(this.Position, new Vector2(0.70710678118654752440084436210485f,0.70710678118654752440084436210485f)),
            };
            this.aim = new LineShape(this.Position, this.Position + new Vector2(100, 10));
        }

        public Beam beam
        {
            get { return this.b; }
            set { this.b = value; }
        }

        public override void LoadContent()
        {
            base.LoadContent();
            // The beam needs laserSprite, which base.LoadContent creates just before, so this
            // order is required.
            this.beam = new Beam(this.laserSprite, this.Id);
            this.aim.texturize(ResourceManager.Instance.GetTexture("lazor"));
            this.aim.Sprite.Tint = new Color(0.7f, 0.7f, 0.7f);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            this.direction = this.controls.AimDirection(this.Position);
            this.direction.Normalize();
            this.speed = Vector2.Zero;
            if (this.controls.MoveLeft())
                this.speed.X -= 1;
            if (this.controls.MoveRight())
                this.speed.X += 1;
            if (this.controls.MoveUp())
                this.speed.Y -= 1;
            if (this.controls.MoveDown())
                this.speed.Y += 1;
            // Held keys give a vector such as (1, -1); normalizing and then scaling by 3 makes
            // diagonal movement as fast as straight movement, 3 units per update.
            if (this.speed.Length() > 0)
            {
                this.UpdatePosition = true;
                this.speed.Normalize();
                this.speed = this.speed * 3;
            }
            this.Position = this.Position + this.speed;
            if (this.controls.Fire())
            {
                this.shooting = true;
                // Firing costs energyDrainSpeed per update. Starting from 100 at 1.5 per update,
                // the 67th update drops energy below 0, so it is clamped to 0 and shooting stops.
                // While Fire stays held, energy stays at 0, so the button must be released before
                // energy recharges.
                this.energy -= this.energyDrainSpeed;
                if (this.energy < 0)
                {
                    this.energy = 0;
                    this.shooting = false;
                }
            }
            else
            {
                this.shooting = false;
                this.energy += this.energyRechargeSpeed;
                if (this.energy > MAX_ENERGY)
                    this.energy = MAX_ENERGY;
            }
            if (this.shooting)
            {
                // debugColoring is true only while the beam is being recalculated.
                KdTree.debugColoring = true;
                this.direction.Normalize();
                this.beam.recalculate(this.Position, this.direction, 100f);
                KdTree.debugColoring = false;
            }

            else
            {
                this.aim.Origin = this.Position;
                this.direction.Normalize();
                Ray cast = new Ray(this.Position, this.direction);
                // When not shooting, the aim line runs to the first hit, or 100000 units out if
                // nothing is hit.
                RayIntersection result = cast.findClosestIntersection(float.MaxValue);
                if (result == null)
                {
                    this.aim.Destination = this.Position + this.direction * 100000f;
                }
                else
                    this.aim.Destination = this.Position + this.direction * result.T;
                this.aim.recalculateSize();
            }
            collideWithEntities();
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (this.shooting)
            {
                this.beam.draw(spriteBatch);
            }
            else
                this.aim.draw(spriteBatch);
            base.Draw(spriteBatch);
            
        }
        public override void onIntersection(LaserRay ray, RayIntersection intersection)
        {
            base.onIntersection(ray, intersection);
        }
        /// <summary>
        /// Depth is collisionRadius minus the hit distance, so a wall 10 units away with radius 13
        /// gives depth 3. The deepest of the eight hits wins, and only a depth above 0.01 moves the
        /// player, by that hit's Normal scaled by the depth.
        /// </summary>
        public void collideWithEntities()
        {
            RayIntersection best = null;
            float bestDepth = -1;
            foreach (Ray r in intersectors)
            {
                r.Origin = this.Position;
                RayIntersection intersection = r.findClosestIntersection(float.MaxValue);
                if (intersection != null)
                {
                    float d = this.collisionRadius - intersection.T;
                    if (d > bestDepth)
                    {
                        best = intersection;
                        bestDepth = d;
                    }
                }
            }
            if (bestDepth > 0.01)
            {
                this.Position = this.Position + best.Normal * bestDepth;
            }
        }//end collideWithEntities
    }
}
