/*
 * A one-line text box for XNA that draws a 1×1 white texture tinted into a border rectangle and a
 * fill rectangle, then the text and a blinking caret. While IsActive, Update compares the keyboard
 * with the previous update and appends only keys that just went down: letters, digits and the keys
 * in specialKeyList. Shift and caps lock are tracked in keyModifier, which GetKeyAsString sets as
 * a side effect. Text stops growing once its measured width nears the box width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

class XnaTextField
{
    private string textHolder;
    public bool IsActive { get; set; }
    private Rectangle bounds;
    private Rectangle borderBounds;

    private List<Keys> specialKeyList;
    private KeyboardState keyboardState;
    private KeyboardState prevState;
    /// <summary>
    /// LeftShift for one uppercase character, CapsLock while caps lock is on, otherwise None.
    /// </summary>
    private Keys keyModifier;

    private SpriteFont font;
    private Color textColor;
    private Color borderColor;
    private Color foreGroundColor;
    private Texture2D texture;
    private ContentManager content;

    private Point textPadding;
    private int borderSize;

    private GraphicsDevice graphicsDevice;

    private bool caretIsVisible;
    private bool caretIsActive;

    private XnaTextField()
    {
        this.IsActive = true;

        int x = 20;
        int y = 20;
        int width = 200;
        int height = 30;

        this.textHolder = "";
        this.borderSize = 4;
        this.bounds = new Rectangle(x, y, width, height);
        // The border grows by half of borderSize on each side: the defaults 20,20,200×30 with a
        // border of 4 give 18,18,204×34.
        this.borderBounds = new Rectangle(bounds.X - ((borderSize / 2)), bounds.Y - ((borderSize / 2)), bounds.Width + borderSize, bounds.Height + borderSize);

        this.textColor = Color.Black;
        this.foreGroundColor = Color.White;
        this.borderColor = Color.Black;

        this.specialKeyList = new List<Keys>();
        this.textPadding = new Point(3, 3);

        this.caretIsActive = true;

        this.InitDefaultSpecialKeys();
    }

    /// <summary>
    /// Chains to the private constructor for the defaults, then loads the font through the
    /// ContentManager, which SetFont also needs later.
    /// </summary>
    public XnaTextField(string font, ContentManager content, GraphicsDevice graphicsDevice) : this()
    {
        Color[] colors = { Color.White };

        this.content = content;
        this.font = this.content.Load<SpriteFont>(font);
        this.texture = new Texture2D(graphicsDevice, 1, 1);
        this.texture.SetData(colors);
        this.graphicsDevice = graphicsDevice;
    }

    private void InitDefaultSpecialKeys()
    {
        // Keys listed here are accepted by Update besides A–Z and D0–D9.
        this.AddSpecialKey(Keys.Space); // " "
        this.AddSpecialKey(Keys.LeftShift); // makes chars uppercase
        this.AddSpecialKey(Keys.Back); // backspace
        this.AddSpecialKey(Keys.OemTilde); // ö
        this.AddSpecialKey(Keys.OemQuotes); // ä
        this.AddSpecialKey(Keys.OemCloseBrackets); // å
        this.AddSpecialKey(Keys.CapsLock); // capslock
        this.AddSpecialKey(Keys.OemPeriod); // .
    }

    /// <summary>
    /// Builds the text from the Keys name: A gives A, and D5 gives 5 once the D is stripped.
    /// Special keys are first blanked, then mapped; Back, LeftShift and CapsLock give an empty
    /// string.
    /// </summary>
    private string GetKeyAsString(Keys key)
    {
        string out_str = key.ToString();

        if (specialKeyList.Contains(key)) // remove string value of special keys
            out_str = "";

        if (key >= Keys.D0 && key <= Keys.D9) // remove the prefix from int values
            out_str = out_str.Replace("D", "");

        switch (key)
        {
            case (Keys.OemCloseBrackets):
                out_str = "å";
                break;
            case (Keys.OemQuotes):
                out_str = "ä";
                break;
            case (Keys.OemTilde):
                out_str = "ö";
                break;
            case (Keys.OemPeriod):
                out_str = ".";
                break;
            case (Keys.Space):
                out_str = " ";
                break;
            // Shift and caps lock change keyModifier here, so they take effect from the next key
            // on.
            case (Keys.LeftShift):
                this.keyModifier = key;
                break;
            case (Keys.CapsLock):
                // A second caps lock press turns it off; a shift press during caps lock replaces
                // it with one-shot shift.
                if (this.keyModifier != Keys.CapsLock)
                    this.keyModifier = key;
                else
                    this.keyModifier = Keys.None;
                break;
        }
        return out_str;
    }

    private void AddSpecialKey(Keys key)
    {
        this.specialKeyList.Add(key);
    }

    public void Clear()
    {
        this.textHolder = "";
    }

    public void SetTextPadding(int x, int y)
    {
        this.textPadding.X = x;
        this.textPadding.Y = y;
    }

    public void SetText(string text)
    {
        this.textHolder = text;
    }

    public void SetBorderColor(Color borderColor)
    {
        this.borderColor = borderColor;
    }

    public void SetForeGroundColor(Color foreGroundColor)
    {
        this.foreGroundColor = foreGroundColor;
    }

    public void SetTextColor(Color textColor)
    {
        this.textColor = textColor;
    }

    public void SetFont(string font)
    {
        this.font = this.content.Load<SpriteFont>(font);
    }

    public void SetBorderSize(int px)
    {
        this.borderSize = px;
        // SetPosition recomputes the border from the bounds.
        this.SetPosition(this.bounds.X, this.bounds.Y);
    }

    public void SetPosition(int x, int y)
    {
        this.bounds.X = x;
        this.bounds.Y = y;
        this.borderBounds.X = this.bounds.X - (this.borderSize / 2);
        this.borderBounds.Y = this.bounds.Y - (this.borderSize / 2);
        this.borderBounds.Width = this.bounds.Width + this.borderSize;
        this.borderBounds.Height = this.bounds.Height + this.borderSize;
    }

    public void SetSize(int width, int height)
    {
        this.bounds.Width = width;
        this.bounds.Height = height;
        // The border's X and Y depend only on borderSize, so a size change only needs the width
        // and height updated.
        this.borderBounds.Width = this.bounds.Width + this.borderSize;
        this.borderBounds.Height = this.bounds.Height + this.borderSize;
    }

    /// <summary>
    /// Returns the border rectangle, the outer edge of the field.
    /// </summary>
    public Rectangle GetBounds()
    {
        return this.borderBounds;
    }

    public string GetText()
    {
        return this.textHolder;
    }

    public void CaretEnabled(bool isEnabled)
    {
        this.caretIsActive = isEnabled;
    }

    public void Update(GameTime gameTime)
    {
        if (this.IsActive)
        {
            this.keyboardState = Keyboard.GetState();


            // A key counts only on the update it goes down, since prevState holds the keyboard
            // from the previous active update.
            for (int i = 0; i < keyboardState.GetPressedKeys().Length; ++i)
            {
                Keys key = keyboardState.GetPressedKeys()[i];
                if ((prevState.IsKeyUp(key) && ((key >= Keys.A && key <= Keys.Z) || (key >= Keys.D0 && key <= Keys.D9))) || (prevState.IsKeyUp(key) && specialKeyList.Contains(key)))
                {
                    // Backspace removes the last character and then still passes through the
                    // append below, which adds its empty string.
                    if (key == Keys.Back)
                    {
                        if (this.textHolder.Length >= 1)
                            this.textHolder = this.textHolder.Remove(this.textHolder.Length - 1);
                    }

                    if (keyModifier != Keys.CapsLock)
                    {
                        if (keyModifier == Keys.LeftShift)
                        {
                            // The check runs before appending, so the last character may overrun:
                            // with width 200 and border 4, text is added while its width plus 3 is
                            // under 191.
                            if ((font.MeasureString(textHolder).X + textPadding.X) < (bounds.Width - 5 - borderSize))
                                textHolder += GetKeyAsString(key).ToUpper();

                            // Shift is used up by one character, so holding it while typing two
                            // letters capitalises only the first.
                            keyModifier = Keys.None;
                        }
                        else
                        {
                            if ((font.MeasureString(textHolder).X + textPadding.X) < (bounds.Width - 5 - borderSize))
                                textHolder += GetKeyAsString(key).ToLower();
                        }
                    }
                    else
                    {
                        if ((font.MeasureString(textHolder).X + textPadding.X) < (bounds.Width - 5 - borderSize))
                            textHolder += GetKeyAsString(key).ToUpper();
                    }
                }
            }
            // prevState is saved only while the field is active, so after reactivation a key held
            // since before may count as newly pressed.
            this.prevState = keyboardState;

            // Toggles on the update that crosses each half second.
            if (gameTime.TotalGameTime.Milliseconds % 500 < gameTime.ElapsedGameTime.TotalMilliseconds)
            {
                if (caretIsVisible)
                    caretIsVisible = false;
                else
                    caretIsVisible = true;
            }
        }
    }

    public void Draw(SpriteBatch spriteBatch)
    {
        spriteBatch.Draw(this.texture, this.borderBounds, this.borderColor);
        spriteBatch.Draw(this.texture, this.bounds, this.foreGroundColor);
        spriteBatch.DrawString(this.font, this.textHolder, new Vector2(this.bounds.X + this.textPadding.X, this.bounds.Y + this.textPadding.Y), this.textColor);

        if (this.caretIsActive)
        {
            // The caret is drawn right after the measured width of the text.
            if (this.caretIsVisible)
                spriteBatch.DrawString(this.font, "|", new Vector2(this.bounds.X + this.textPadding.X + this.font.MeasureString(this.textHolder).X, this.bounds.Y + this.textPadding.Y), this.textColor);
        }
    }
}
