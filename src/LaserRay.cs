/*
 * Models one laser segment and the branch segments spawned from it, forming a tree that is rebuilt
 * each time recalculate runs. recalculate casts the ray, clips it at the first hit and notifies
 * the hit entity. createChild adds a branch from wherever it is asked, and draw and getPoints walk
 * the live branches recursively. The children list persists between recalculations, and only its
 * first nrOfChildren entries count as live.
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
    class LaserRay
    {
        private Ray ray;
        private Sprite sprite;

        public Vector2 Direction
        {
            get
            {
                return this.ray.Direction;
            }
        }
        public Vector2 StartPoint
        {
            get
            {
                return this.ray.Origin;
            }
        }
        public Vector2 EndPoint
        {
            get
            {
                return this.ray.Origin + this.ray.Direction * this.Length;
            }
        }

        public float Length { get; private set; }
        public float Energy { get; private set; }
        public string OwnerID { get; private set; }



        public void recalculate(float energy, Vector2 startPoint, Vector2 direction, float maxDistanceCollidable = float.MaxValue)
        {
            this.Energy = energy;
            // Cleared before the hit entity's onIntersection runs below, so branches created
            // during this recalculation are counted from zero.
            this.nrOfChildren = 0;
            this.ray.Origin = startPoint;
            this.ray.Direction = direction;

            // Used as the length when nothing is hit within maxDistanceCollidable.
            this.Length = 100000f;
            RayIntersection intersection = ray.findClosestIntersection(maxDistanceCollidable);
            if (intersection != null)
            {
                this.Length = intersection.T;
                intersection.IntersectingEntity.onIntersection(this, intersection);

            }
        }

        private List<LaserRay> children = new List<LaserRay>();
        private int nrOfChildren = 0;
        public LaserRay(Sprite sprite, string ownerId = "Unknown")
        {
            this.OwnerID = ownerId;
            this.sprite = sprite;
            this.ray = new Ray(Vector2.Zero, new Vector2(0, 1));
        }

        public void createChild(Vector2 startPosition, Vector2 direction, float energyFactor = 1)
        {
            // Branching stops below 50 energy: with energyFactor 0.5, a 100-energy ray yields a
            // 50-energy child that can branch once more, but that child's 25-energy branch cannot.
            if (this.Energy >= 50)
            {
                nrOfChildren++;
                if (this.children.Count <= this.nrOfChildren)
                {
                    this.children.Add(new LaserRay(this.sprite, this.OwnerID));
                }

                this.children[nrOfChildren - 1].recalculate(this.Energy * energyFactor, startPosition, direction, float.MaxValue);
            }
        }


        public void draw(SpriteBatch spriteBatch)
        {

            for (int i = 0; i < this.nrOfChildren; i++)
            {
                children[i].draw(spriteBatch);
            }
            // The sprite object is shared with every child, so its size is set again right before
            // each draw; the height is fixed at 11.
            this.sprite.SetSize((int)(this.EndPoint - StartPoint).Length(), 11);
            sprite.Draw(spriteBatch, this.StartPoint, getRadian());
        }
        public float getLength()
        {
            // Equals Length times the magnitude of Direction, so it matches Length only when the
            // direction has unit length.
            return (float)Math.Sqrt(Math.Pow(this.EndPoint.X - this.StartPoint.X, 2) + Math.Pow(this.EndPoint.Y - this.StartPoint.Y, 2));
        }
        private float getRadian()
        {
            return (float)Math.Atan2(this.EndPoint.Y - this.StartPoint.Y, this.EndPoint.X - this.StartPoint.X);
        }

        /// <summary>
        /// Appends the start and end of this segment, then those of each live child depth first, so
        /// the points always come in pairs.
        /// </summary>
        public void getPoints(List<Vector2> pointList)
        {
            pointList.Add(this.StartPoint);
            pointList.Add(this.EndPoint);
            for (int i = 0; i < this.nrOfChildren; i++)
            {
                children[i].getPoints(pointList);
            }
        }
    }
}
