/*
 * A rectangular menu button that draws a flat fill color with centered text and polls the mouse to
 * report hovering and clicking. Its bounds setter recomputes where the text goes, and the Position
 * setter routes through it, so the text stays centered whenever the button moves.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MirrorMatch
{
    class MenuButton
    {
        private SpriteFont font;
        private Vector2 textPosition;
        private Texture2D fillTexture;
        private Color fillColor;
        private Color textColor;

        public Color FillColor
        {
            get { return this.fillColor; }
            set { this.fillColor = value; }
        }

        public Color TextColor
        {
            get { return this.textColor; }
            set { this.textColor = value; }
        }

        private string buttonText;

        public string ButtonText
        {
            get { return buttonText; }
            set { buttonText = value; }
        }

        private Rectangle buttonBounds;

        public Rectangle ButtonBounds
        {
            get { return buttonBounds; }
            set
            {
                this.buttonBounds = value;

                // Needs font and buttonText to be set already, which is why the constructor
                // assigns them first. Bounds (0, 0, 200, 50) with text measuring 80 by 20 give a
                // text position of (60, 15). Changing ButtonText alone does not recenter the text.
                Point center = buttonBounds.Center;
                Vector2 stringMiddlePoint = this.font.MeasureString(this.buttonText);
                this.textPosition = new Vector2(center.X - stringMiddlePoint.X / 2, center.Y - stringMiddlePoint.Y / 2);
            }
        }

        public Vector2 Position
        {
            get { return new Vector2(buttonBounds.X, buttonBounds.Y); }
            set
            {
                // Keeps the current width and height, and truncates the new position to whole
                // pixels.
                Rectangle newBounds = new Rectangle((int)value.X, (int)value.Y, buttonBounds.Width, buttonBounds.Height);
                this.ButtonBounds = newBounds;
            }
        }

        public bool ButtonClicked
        {
            get
            {
                // Reads the live mouse state, so this is true on every poll while the left button
                // is held over the button, not once per click.
                MouseState mouseCoordinates = Mouse.GetState();
                if (this.buttonBounds.Contains(mouseCoordinates.X, mouseCoordinates.Y) && mouseCoordinates.LeftButton == ButtonState.Pressed)
                    return true;
                return false;
            }
        }

        public bool IsHoveredOver
        {
            get
            {
                MouseState mouseCoordinates = Mouse.GetState();
                if (this.buttonBounds.Contains(mouseCoordinates.X, mouseCoordinates.Y))
                    return true;
                return false;
            }
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(this.fillTexture, this.buttonBounds, this.fillColor);
            spriteBatch.DrawString(this.font, this.buttonText, this.textPosition, this.textColor);
        }

        public MenuButton(string buttonText, SpriteFont font, Color textColor, Color fillColor, Rectangle buttonBounds)
        {
            this.font = font;
            this.fillColor = fillColor;
            this.textColor = textColor;
            this.ButtonText = buttonText;
            this.ButtonBounds = buttonBounds;

            // A 1x1 white texture, stretched over the bounds and tinted by fillColor in Draw.
            this.fillTexture = new Texture2D(MirrorMatch.Instance.GraphicsDevice, 1, 1);
            this.fillTexture.SetData(new[] { Color.White });
        }
    }
}
