using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MirrorMatch
{
    class OnlinePlayer : Player
    {
        public OnlinePlayer(Vector2 spawnPosition, string playerId, ScoreData scoreData)
            : base(spawnPosition, playerId, scoreData)
        {
            // Energy never drains or recharges here, so it stays at 0.
            energy = 0;
            energyDrainSpeed = 0f;
            energyRechargeSpeed = 0f;
            
        }
        public override void onIntersection(LaserRay ray, RayIntersection intersection)
        {
            base.onIntersection(ray, intersection);

            // Base death handling has already registered the victory and reset health to
            // MAX_HEALTH; a hit that leaves health at exactly 0 is no death.
            if (this.health < 0)
            {
                this.scoreData.RegisterVictory(ray.OwnerID);
            }
        }
    }
}
