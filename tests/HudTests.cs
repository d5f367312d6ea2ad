using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace MirrorMatch.Tests
{
    public class HudTests
    {
        [Fact]
        public void HealthRingIsFilledClockwiseFromTheRightPointToTheHealthRatio()
        {
            Color[] pixels = new Color[200 * 200];
            GameHost.Play((game, frame) =>
            {
                RenderTarget2D target = new RenderTarget2D(game.GraphicsDevice, 200, 200);
                game.GraphicsDevice.SetRenderTarget(target);
                game.GraphicsDevice.Clear(Color.Transparent);
                HUD hud = new HUD();
                hud.init(200, 200, 40);
                hud.draw(new Vector2(100, 100), 1f, 0.5f, 1f);
                game.GraphicsDevice.SetRenderTarget(null);
                target.GetData(pixels);
                return false;
            });

            // The outer ring spans 34 to 40 pixels from the centre: half health runs clockwise from
            // the right point over the bottom, the top lies past it.
            Assert.NotEqual(0, pixels[137 * 200 + 100].A);
            Assert.Equal(0, pixels[63 * 200 + 100].A);
            Assert.Equal(0, pixels[100 * 200 + 100].A);
        }
    }
}
