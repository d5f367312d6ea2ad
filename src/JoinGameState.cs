/*
 * Lets the player type a host address and a player name, then on Enter connects out to that host
 * on port 1337 while also listening on the same port for the other side. The outgoing TcpClient
 * and the listening Connection are both handed to an InMultiplayerGameState, which from then on
 * owns the connection. Escape stops any listener and returns to the main menu.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.Net.Sockets;
using Microsoft.Xna.Framework.Input;
using System.Net;

namespace MirrorMatch
{
    class JoinGameState : State
    {
        Level level;
        XnaTextField ipTextField;
        XnaTextField idTextField;
        Cursor cursor;
        Connection connection;
        /// <summary>
        /// True while this state still owns connection; Cleanup stops the listener only in that
        /// case.
        /// </summary>
        bool cleanupConnection = true;

        public JoinGameState()
        {
            this.level = ResourceManager.Instance.GetLevel("CircleArena");
            this.cursor = new Cursor();
        }

        public override void LoadContent()
        {
            cursor.LoadContent();

            this.ipTextField = new XnaTextField("Fonts/arial", MirrorMatch.Instance.Content, MirrorMatch.Instance.GraphicsDevice);
            this.ipTextField.SetPosition(100, 100);
            this.ipTextField.SetText("192.168.1.99");
            // Both fields start inactive, so typing is ignored until one is clicked.
            this.ipTextField.IsActive = false;

            this.idTextField = new XnaTextField("Fonts/arial", MirrorMatch.Instance.Content, MirrorMatch.Instance.GraphicsDevice);
            this.idTextField.SetPosition(100, 200);
            this.idTextField.SetText("Player name");
            this.idTextField.IsActive = false;
        }

        public override void Update(GameTime gameTime)
        {
            KeyboardState keyBoardState = Keyboard.GetState();
            MouseState mouseState = Mouse.GetState();
            Point mousePoint = new Point(mouseState.X, mouseState.Y);

            // A click activates the field under the mouse and deactivates the other, so keys go to
            // one field at a time.
            if (ipTextField.GetBounds().Contains(mousePoint) && mouseState.LeftButton == ButtonState.Pressed)
            {
                ipTextField.IsActive = true;
                idTextField.IsActive = false;
            }

            if (idTextField.GetBounds().Contains(mousePoint) && mouseState.LeftButton == ButtonState.Pressed)
            {
                ipTextField.IsActive = false;
                idTextField.IsActive = true;
            }

            ipTextField.Update(gameTime);
            idTextField.Update(gameTime);

            // Enter is read as held, not as a fresh press; after a failed connect the fields stay
            // as they are and the next Enter tries again with the same listener.
            if (keyBoardState.IsKeyDown(Keys.Enter))
            {
                if (this.connection == null)
                    this.connection = new Connection(1337);

                // get a client
                TcpClient client;
                try
                {
                    // Connects synchronously, so the update stalls until the host answers or the
                    // attempt fails; a failure ends this update with the state unchanged.
                    client = new TcpClient(ipTextField.GetText(), 1337);
                }
                catch (SocketException)
                {
                    return;
                }
                Dns.GetHostEntry(Dns.GetHostName());
                // Ownership of connection passes to the next state here, so this state's Cleanup
                // must leave it running.
                cleanupConnection = false;

                this.NextState = new InMultiplayerGameState(client, connection, this.level, idTextField.GetText());
                this.NextState = new InMultiplayerGameState(client, connection, this.level, "Slave");
            }

            if (keyBoardState.IsKeyDown(Keys.Escape))
            {
                // connection is still null if Enter was never pressed.
                if (connection != null)
                {
                    this.connection.Cleanup();
                }
                this.NextState = new MainMenuState();
            }
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            spriteBatch.DrawString(ResourceManager.Instance.GetFont("arial"), "Input IP and player name in the text boxes. Press ENTER when done.", Vector2.Zero, Color.CornflowerBlue);
            this.ipTextField.Draw(spriteBatch);
            this.idTextField.Draw(spriteBatch);
            this.cursor.Draw(gameTime, spriteBatch);
        }

        public override void Cleanup()
        {
            if(this.cleanupConnection && this.connection != null)
            {
                this.connection.Cleanup();
            }
        }
    }
}
