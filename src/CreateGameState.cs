using System;
using System.Net.Sockets;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MirrorMatch
{
    /// <summary>
    /// Host side of a network match: listens on port 1337 until a guest connects, then opens a
    /// second connection back to the guest and hands both to the game state.
    /// </summary>
    class CreateGameState : State
    {
        Connection connection;
        TcpClient tcpClient;
        Level level;
        Cursor cursor;

        bool cleanupConnection = true;

        public CreateGameState()
        {
            level = ResourceManager.Instance.GetLevel("CircleArena");
            connection = new Connection(1337);
            tcpClient = null;
            cursor = new Cursor();
        }
        
        public override void LoadContent()
        {
            cursor.LoadContent();
        }

        /// <summary>
        /// Polled every frame; a guest connecting on the same frame Escape is pressed still moves
        /// on to the game, replacing the menu state.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            KeyboardState keyboardState = Keyboard.GetState();

            if (keyboardState.IsKeyDown(Keys.Escape))
            {
                connection.Cleanup();
                NextState = new MainMenuState();
            }
            
            if (connection.isConnected()){
                // At this point there should be a guest that has decideded to join this server
                // Remove everything after index of ':'
                String endpoint = connection.getClient().Client.RemoteEndPoint.ToString();
                // Keeps only the address before the first ':' so the host can dial back on its own
                // port. An endpoint text with no ':' makes IndexOf return -1 and Substring throw.
                endpoint = endpoint.Substring(0, endpoint.IndexOf(':'));

                // Connect to guest's listener; until it is open, try again on the next update.
                try
                {
                    tcpClient = new TcpClient(endpoint, 1337);
                }
                catch (SocketException)
                {
                    return;
                }

                // If this is not false when Cleanup is called then both connections will be closed. That would be bad because the connections are needed for the network game.
                cleanupConnection = false;

                NextState = new InMultiplayerGameState(tcpClient, connection, level, "Master");

            }
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            spriteBatch.DrawString(ResourceManager.Instance.GetFont("arial"), "Waiting for other player...", new Vector2(MirrorMatch.Instance.WindowWidth / 2f - 100f, MirrorMatch.Instance.WindowHeight / 2f - 50f), Color.CornflowerBlue);
            cursor.Draw(gameTime, spriteBatch);
        }

        /// <summary>
        /// Closes the listener only while no match was started; once handed on, the game state owns
        /// both connections.
        /// </summary>
        public override void Cleanup()
        {
            if (cleanupConnection)
                connection.Cleanup();
        }
    }
}
