/*
 * Runs the real game from its main menu: one test reads the first drawn frame, the other clicks
 * with xdotool and waits for the game to exit.
 */
using Microsoft.Xna.Framework;
using Xunit;

namespace MirrorMatch.Tests
{
    public class MainMenuTests
    {
        [Fact]
        public void StartShowsTheFourMenuButtonsOnDarkGrey()
        {
            Color[] pixels = null;
            int width = 0;
            int height = 0;
            GameHost.Play((game, frame) =>
            {
                width = game.WindowWidth;
                height = game.WindowHeight;
                pixels = GameHost.Pixels(game);
                return false;
            });

            Assert.Equal(new Color(.1f, .1f, .1f), pixels[5 * width + 5]);
            foreach (float row in new[] { 1f, 1.7f, 2.4f, 3.1f })
            {
                // Buttons sit at row eighths of the height; each sample is 20 pixels above that
                // and 50 left of centre.
                int y = (int)(row * height / 8) - 20;
                Assert.Equal(new Color(0, 130, 255), pixels[y * width + width / 2 - 50]);
            }
        }

        [Fact]
        public void ClickingExitEndsTheGame()
        {
            int frames = GameHost.Play((game, frame) =>
            {
                if (frame == 1)
                {
                    GameHost.MoveMouse(game, game.WindowWidth / 2, (int)(3.1f * game.WindowHeight / 8));
                    GameHost.Xdo("mousedown 1");
                }
                return true;
            }, 300);
            GameHost.Xdo("mouseup 1");

            // Play caps this run at 300 frames, so fewer mean the game exited.
            Assert.InRange(frames, 1, 299);
        }
    }
}
