/*
 * Main menu screen with four buttons and a mouse-drawn cursor. The constructor lays out the
 * buttons from the game's window size, so the game instance and its final bounds must exist first.
 * Each Update polls every button: a click either sets NextState to another screen or exits the
 * game, and hovering turns that button's text red. Draw renders the buttons and then the cursor at
 * the current mouse position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MirrorMatch
{
    class MainMenuState : State
    {
        private Sprite cursorSprite;

        private MenuButton startGameButton;
        private MenuButton exitButton;
        private MenuButton createGameButton;
        private MenuButton joinGameButton;

        public MainMenuState()
        {
            SpriteFont font = ResourceManager.Instance.GetFont("arial");
            Color colour = new Color(0, 130, 255);
            Color textcolour = Color.White;

            string text = "Ray Demo";
            // Every button is 125 wide, and its left edge sits 55 left of the window centre. Its
            // top edge sits 25 above a row at a fraction of height/8. With a 700 high window, this
            // one's top is 700/8 - 25 = 87 - 25 = 62.
            Rectangle rectangle = new Rectangle(MirrorMatch.Instance.WindowWidth / 2 - 55, MirrorMatch.Instance.WindowHeight / 8 - 25, 125, 50);
            startGameButton = new MenuButton(text, font, textcolour, colour, rectangle);

            text = "Exit";
            // Rows run 1, 1.7, 2.4 and 3.1 eighths down, in the order Ray Demo, Join, Create,
            // Exit. At height 700 this is (int)(271.25 - 25) = 246.
            rectangle = new Rectangle(MirrorMatch.Instance.WindowWidth / 2 - 55, (int)(3.1f * MirrorMatch.Instance.WindowHeight / 8 - 25), 125, 50);
            exitButton = new MenuButton(text, font, textcolour, colour, rectangle);

            text = "Create Game";
            rectangle = new Rectangle(MirrorMatch.Instance.WindowWidth / 2 - 55, (int)(2.4f * MirrorMatch.Instance.WindowHeight / 8 - 25), 125, 50);
            createGameButton = new MenuButton(text, font, textcolour, colour, rectangle);

            text = "Join Game";
            rectangle = new Rectangle(MirrorMatch.Instance.WindowWidth / 2 - 55, (int)(1.7f * MirrorMatch.Instance.WindowHeight / 8 - 25), 125, 50);
            joinGameButton = new MenuButton(text, font, textcolour, colour, rectangle);
        }
        public override void LoadContent()
        {
            // The texture is fetched here, not in the constructor, so "cursor" must already be
            // loaded in the ResourceManager before LoadContent runs.
            cursorSprite = new Sprite(ResourceManager.Instance.GetTexture("cursor"));
            cursorSprite.SetSize(12, 18);
            cursorSprite.UseGlobalScaling = false;
        }
        public override void Update(GameTime gameTime)
        {
            // The buttons are checked in a fixed order. If more than one reports a click in the
            // same frame, the last assignment to NextState wins.
            if (startGameButton.ButtonClicked)
                NextState = new InGameState();
            if (startGameButton.IsHoveredOver)
                startGameButton.TextColor = Color.Red;
            else
                startGameButton.TextColor = Color.White;

            // Exit ends the game straight away instead of going through NextState.
            if (exitButton.ButtonClicked)
                MirrorMatch.Instance.Exit();
            if (exitButton.IsHoveredOver)
                exitButton.TextColor = Color.Red;
            else
                exitButton.TextColor = Color.White;

            if (createGameButton.ButtonClicked)
                NextState = new CreateGameState();
            if (createGameButton.IsHoveredOver)
                createGameButton.TextColor = Color.Red;
            else
                createGameButton.TextColor = Color.White;

            if (joinGameButton.ButtonClicked)
                NextState = new JoinGameState();
            if (joinGameButton.IsHoveredOver)
                joinGameButton.TextColor = Color.Red;
            else
                joinGameButton.TextColor = Color.White;
        }
        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            startGameButton.Draw(gameTime, spriteBatch);
            exitButton.Draw(gameTime, spriteBatch);
            createGameButton.Draw(gameTime, spriteBatch);
            joinGameButton.Draw(gameTime, spriteBatch);

            // The cursor is drawn after the buttons, so it is layered on top of them.
            Vector2 mousePos = new Vector2(Mouse.GetState().X, Mouse.GetState().Y);
            cursorSprite.Draw(spriteBatch, mousePos);
        }
        /// <summary>
        /// Nothing is held here that needs releasing.
        /// </summary>
        public override void Cleanup() { }
    }
}
