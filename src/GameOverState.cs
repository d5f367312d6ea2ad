/*
 * Shows the score board text of the ScoreData it is given and a button that leads back to the main
 * menu, with the mouse cursor drawn on top. Update switches to MainMenuState once the button
 * reports a click.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace MirrorMatch
{
    class GameOverState : State
    {
        ScoreData scoreData;
        Cursor cursor;
        MenuButton backToMainButton;
       
        public GameOverState(ScoreData scoreData)
        {

            this.scoreData = scoreData;
            SpriteFont titleFont = ResourceManager.Instance.GetFont("arial");
            Color titleColor = new Color(0, 130, 255);
            Color colorBg = Color.White;

            string text = "Back to Main";
            // The button sits 200 px from the right edge and 100 px from the bottom and is 110×50
            // px, so its place follows the window size.
            Rectangle backToMainBoundingRect = new Rectangle(MirrorMatch.Instance.WindowWidth - 200, MirrorMatch.Instance.WindowHeight - 100, 110, 50);
            backToMainButton = new MenuButton(text, titleFont, colorBg, titleColor, backToMainBoundingRect);

            // Blocks the thread building this state for half a second.
            System.Threading.Thread.Sleep(500);

            this.cursor = new Cursor();
        }

        public override void LoadContent()
        {
            cursor.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            if (this.backToMainButton.ButtonClicked)
            {
                this.NextState = new MainMenuState();
            }

            // The text color set here replaces the blue passed to the constructor from the first
            // update on: red while hovered, white otherwise.
            if (this.backToMainButton.IsHoveredOver)
            {
                this.backToMainButton.TextColor = Color.Red;
            }
            else
            {
                this.backToMainButton.TextColor = Color.White;
            }

        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            SpriteFont titleFont = ResourceManager.Instance.GetFont("arial");
            spriteBatch.DrawString(titleFont, "SCORE BOARD:\n" + this.scoreData.ScoreBoardAsString + "\n", new Vector2(200.0f, 200.0f), Color.CornflowerBlue);

            this.backToMainButton.Draw(gameTime, spriteBatch);
            cursor.Draw(gameTime, spriteBatch);
        }

        public override void Cleanup()
        {
        }
    }
}
