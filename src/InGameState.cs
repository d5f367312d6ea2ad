/*
 * Runs a single-player round on the CircleArena level: the level's entities become the static
 * entities of the shared GameObjectManager, and a LocalPlayer with a human controller scores into
 * this state's ScoreData. LoadContent adds the player to the dynamic entities and Cleanup removes
 * it again, so the two must be paired. Escape leads to the main menu.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MirrorMatch
{
    class InGameState : State
    {
        Level level;
        Player localPlayer;
        Cursor cursor;
        ScoreData scoreData;
        static float scalingFactor;
        public static float ScalingFactor { get { return scalingFactor; } private set { scalingFactor = value; } }

        public InGameState()
        {
            this.level = ResourceManager.Instance.GetLevel("CircleArena");
            this.scoreData = new ScoreData();
       
            GameObjectManager.GetInstance().initStaticTree(Vector2.Zero, this.level.LevelDimensions);
            GameObjectManager.GetInstance().setStaticEntities(this.level.Entities);
            
            this.localPlayer = new LocalPlayer(new Vector2(100.0f, 100.0f), "You",new HumanPcController(), this.scoreData);
            this.localPlayer.energyDrainSpeed = 0.0f;
            this.cursor = new Cursor();

            float scaleX = MirrorMatch.Instance.WindowWidth / this.level.LevelDimensions.X;
            float scaleY = MirrorMatch.Instance.WindowHeight / this.level.LevelDimensions.Y;

            // The smaller axis ratio keeps the whole level on screen: a 1280×720 window and a
            // 1000×1000 level give 1.28 and 0.72, so 0.72.
            MirrorMatch.ScalingFactor = Math.Min(scaleX, scaleY);
            
        }

        public override void LoadContent()
        {
            this.cursor.LoadContent();
            this.localPlayer.LoadContent();

            GameObjectManager.GetInstance().DynamicEntities.Add(this.localPlayer);
        }

        public override void Update(GameTime gameTime)
        {
            if (Keyboard.GetState().IsKeyDown(Keys.Escape))
            {
                this.NextState = new MainMenuState();
            }
            this.localPlayer.Update(gameTime);

            this.level.Update(gameTime);

            // Both boards are printed to the console on every update.
            Console.WriteLine("SCORE BOARD:\n" + this.scoreData.ScoreBoardAsString);
            Console.WriteLine("VICTORY BOARD:\n" + this.scoreData.VictoryBoardAsString);
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Later draws land on top, so the level covers the player where they overlap and the
            // cursor stays above both.
            this.localPlayer.Draw(spriteBatch);
            this.level.Draw(gameTime, spriteBatch);
            this.cursor.Draw(gameTime, spriteBatch);
        }

        public override void Cleanup()
        {
            GameObjectManager.GetInstance().DynamicEntities.Remove(this.localPlayer);
        }
    }
}
