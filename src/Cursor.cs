/*
 * Draws a 12 by 18 cursor sprite at the current mouse position. The constructor leaves the sprite
 * null, so LoadContent must run before Draw, which uses the sprite without a check.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MirrorMatch
{
    class Cursor
    {
        Sprite cursorSprite;

        public void LoadContent()
        {
            cursorSprite = new Sprite(ResourceManager.Instance.GetTexture("cursor"));
            cursorSprite.SetSize(12, 18);
            cursorSprite.UseGlobalScaling = false;
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            Vector2 mousePosition = new Vector2(Mouse.GetState().X, Mouse.GetState().Y);
            cursorSprite.Draw(spriteBatch, mousePosition);
        }

        public Cursor()
        {
            cursorSprite = null;
        }
    }
}
