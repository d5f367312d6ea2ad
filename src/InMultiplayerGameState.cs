/*
 * Runs one side of a two-player networked match over a TCP connection. The constructor builds the
 * shared static entity tree, chooses spawn points from the player's role and sets the global
 * scale; LoadContent registers both players as dynamic entities and Cleanup removes them again.
 * Each Update advances the game, builds XML fragments describing movement, rays, aim, health,
 * score and deaths, and sends them at most once per 100 ms as one newline-terminated ASCII line.
 * It then parses any line returned by the Connection and applies it to the online player and the
 * shared scoreboard. Draw renders the players, the level, the received ray segments and the score,
 * and ends the match when the connection is lost.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Xml;

namespace MirrorMatch
{
    class InMultiplayerGameState : State
    {
        TcpClient client;
        Connection connection;
        Level level;

        LocalPlayer localPlayer;
        OnlinePlayer onlinePlayer;

        Cursor cursor;

        /// <summary>
        /// Outgoing XML fragments waiting to be sent. Each is set when its event happens and kept
        /// until the next send, when all except scoreUpdate are reset to empty; a second event of
        /// the same kind before that send overwrites the first.
        /// </summary>
        string moveUpdate;
        string dirUpdate;
        string rayUpdate;
        string healthUpdateLocal;
        string healthUpdateOnline;
        string scoreUpdate;
        string deathUpdate;
        /// <summary>
        /// Cleared when the socket is gone or a write fails; Draw checks it and switches to game
        /// over.
        /// </summary>
        bool hasConnection = false;
        /// <summary>
        /// Total game time in milliseconds at or after which the next packet may go; starting at 0
        /// means the first Update sends.
        /// </summary>
        double nextSendTime = 0;
        ASCIIEncoding encoder = new ASCIIEncoding();

        Sprite spriteForOnlineRays;

        /// <summary>
        /// Endpoints of the remote player's ray segments, stored as consecutive start/end pairs so
        /// the count stays even; an empty list means no remote ray is drawn.
        /// </summary>
        private List<Vector2> recvPointList;

        /// <summary>
        /// Mouse position at the end of the previous Update, so a dir message is built only after
        /// the mouse moves.
        /// </summary>
        Vector2 prevMousePos;
        ScoreData scoreData;

        private Vector2 localSpawnPosition;
        private Vector2 onlineSpawnPosition;

        public InMultiplayerGameState(TcpClient client, Connection connection, Level level, string localPlayerId)
        {
            cursor = new Cursor();
            prevMousePos = Vector2.Zero;
            recvPointList = new List<Vector2>();
            this.client = client;
            this.connection = connection;
            this.level = level;
            moveUpdate = rayUpdate = dirUpdate = healthUpdateLocal = healthUpdateOnline = deathUpdate = "";
            // The tree has to exist before setStaticEntities runs, because that call inserts each
            // level entity into it.
            GameObjectManager.GetInstance().initStaticTree(Vector2.Zero, level.LevelDimensions);
            GameObjectManager.GetInstance().setStaticEntities(level.Entities);

            string onlinePlayerId;
            // The two roles take opposite corners, Master at (50,50) and the other at (950,950).
            // Any id other than "Master" takes the second role and treats the peer as "Master".
            if (localPlayerId == "Master")
            {
                onlinePlayerId = "Slave";
				localSpawnPosition = new Vector2(50, 50);
				onlineSpawnPosition = new Vector2(950, 950);
			}
            else
            {
                onlinePlayerId = "Master";
				localSpawnPosition = new Vector2(950, 950);
				onlineSpawnPosition = new Vector2(50, 50);
			}
            // One ScoreData object is handed to both players, so both read and write a single
            // scoreboard keyed by player id.
            scoreData = new ScoreData(localPlayerId, onlinePlayerId);

            localPlayer = new LocalPlayer(localSpawnPosition, localPlayerId, new HumanPcController(), scoreData);
            onlinePlayer = new OnlinePlayer(onlineSpawnPosition, onlinePlayerId, scoreData);
            scoreData.VictoryLimit = 3;

            // set global scaling based on the smallest of the width or height.
            var scaleW = MirrorMatch.Instance.WindowWidth / level.LevelDimensions.X;
            var scaleH = MirrorMatch.Instance.WindowHeight / level.LevelDimensions.Y;
            // Takes the smaller ratio so the whole level fits the window; for example, a 1280x720
            // window over a 1000x1000 level gives 1.28 and 0.72, and 0.72 is used.
            MirrorMatch.ScalingFactor = Math.Min(scaleW, scaleH);
        }

        public override void LoadContent()
        {
            cursor.LoadContent();
            spriteForOnlineRays = new Sprite(ResourceManager.Instance.GetTexture("lazor"));
            spriteForOnlineRays.UseGlobalScaling = true;
            spriteForOnlineRays.Tint = Color.Aqua;
            localPlayer.LoadContent();
            onlinePlayer.LoadContent();

            // Cleanup removes these same two objects from the manager's dynamic list.
            GameObjectManager.GetInstance().DynamicEntities.Add(localPlayer);
            GameObjectManager.GetInstance().DynamicEntities.Add(onlinePlayer);
        }

        public override void Update(GameTime gameTime)
        {
            KeyboardState keyState = Keyboard.GetState();

            // Escape only requests the menu state; the rest of this Update still runs.
            if (keyState.IsKeyDown(Keys.Escape))
                this.NextState = new MainMenuState();

            hasConnection = true;
            // Without a socket the frame stops before any player, level or network work, and Draw
            // then moves to game over because hasConnection is false.
            if (!client.Connected)
            {
                hasConnection = false;
                return;
            }

            NetworkStream stream = null;

            try
            {
                // GetStream throws when the client is not connected or has been disposed; any
                // exception here counts as a lost connection.
                stream = client.GetStream();
            }
            catch
            {
                hasConnection = false;
                return;
            }

            // Players and level are updated before the messages are built, so the fragments
            // describe this frame's state.
            localPlayer.Update(gameTime);
            onlinePlayer.Update(gameTime);
            level.Update(gameTime);

            // UpdatePosition works here as a one-shot flag: it is cleared once the move fragment
            // is built, and a later move before the next send replaces that fragment.
            if (localPlayer.UpdatePosition)
            {
                // Invariant culture always writes '.' as the decimal mark, and the parser below
                // reads with invariant culture too, so numbers survive on any locale.
                moveUpdate = "<move pos_x='" + localPlayer.Position.X.ToString(CultureInfo.InvariantCulture) + "' pos_y='" +
                    localPlayer.Position.Y.ToString(CultureInfo.InvariantCulture) + "'></move>";
                localPlayer.UpdatePosition = false;
            }

            if (localPlayer.Shooting)
            {
                // getLines returns endpoints in consecutive pairs, and the loop reads i and i+1 in
                // steps of two, so it expects an even count; for example, [A,B,C,D] gives two ray
                // elements, A to B and C to D.
                List<Vector2> pointList = localPlayer.beam.getLines();
                rayUpdate = "";
                for (int i = 0; i < pointList.Count; i += 2)
                {
                    rayUpdate = rayUpdate + "<ray start_x='" + pointList.ElementAt(i).X.ToString(CultureInfo.InvariantCulture) + "' start_y='" +
                        pointList.ElementAt(i).Y.ToString(CultureInfo.InvariantCulture) + "' end_x='" + pointList.ElementAt(i + 1).X.ToString(CultureInfo.InvariantCulture) + "' end_y='" +
                        pointList.ElementAt(i + 1).Y.ToString(CultureInfo.InvariantCulture) + "'></ray>";
                }
            }
            else
            {
                // Sent while the player is not shooting so that the peer clears its drawn ray;
                // rayUpdate is rebuilt on every frame either way.
                rayUpdate = "<raystop></raystop>";
            }

            // Any nonzero mouse movement since the last frame sends the player's current
            // Direction; the length test only checks that the position changed.
            if ((new Vector2(Mouse.GetState().X - prevMousePos.X, Mouse.GetState().Y - prevMousePos.Y).Length() > 0))
            {
                dirUpdate = "<dir x='" + localPlayer.Direction.X.ToString(CultureInfo.InvariantCulture) + "' y='" + localPlayer.Direction.Y.ToString(CultureInfo.InvariantCulture) + "'></dir>";

            }

            if (localPlayer.UpdateHealth)
            {
                healthUpdateLocal = "<hitplayer player_id='" + localPlayer.Id + "' hp='" +
                    localPlayer.Health.ToString(CultureInfo.InvariantCulture) + "'></hitplayer>";
                localPlayer.UpdateHealth = false;
            }

            // Health changes of the remote player seen on this side are sent too; the receiver
            // chooses the target by player_id.
            if (onlinePlayer.UpdateHealth)
            {
                healthUpdateOnline = "<hitplayer player_id='" + onlinePlayer.Id + "' hp='" +
                    onlinePlayer.Health.ToString(CultureInfo.InvariantCulture) + "'></hitplayer>";
                onlinePlayer.UpdateHealth = false;
            }

            // The death of the online player is announced with its id, and the receiving side
            // reacts only if that id matches its own local player.
            if (onlinePlayer.RecentlyDied)
            {
                deathUpdate = "<death player_id='" + onlinePlayer.Id + "'></death>";
                onlinePlayer.RecentlyDied = false;
            }

            // The local player's full score is rebuilt on every frame and never reset, so each
            // packet carries the latest value rather than a change.
            scoreUpdate = "<score amount='" + localPlayer.scoreData.ScoreBoard[localPlayer.Id]
                .ToString(CultureInfo.InvariantCulture) + "'></score>";

            // Recorded after the dir check, so the next frame compares against this frame's mouse
            // position.
            prevMousePos = new Vector2(Mouse.GetState().X, Mouse.GetState().Y);

            if (gameTime.TotalGameTime.TotalMilliseconds >= nextSendTime)
            {
                // For example, a send at 1000 ms blocks further sends until 1100 ms, and fragments
                // collect in the meantime.
                nextSendTime = gameTime.TotalGameTime.TotalMilliseconds + 100; // 10 Per Second
                // All pending fragments go out together as one line; empty ones add nothing to it.
                String msgOut = moveUpdate + rayUpdate + dirUpdate + healthUpdateLocal +
                    healthUpdateOnline + scoreUpdate + deathUpdate + "\n";
                try
                {
                    // ASCIIEncoding replaces any non-ASCII character, for example in a player id,
                    // with '?'.
                    Byte[] buffer = encoder.GetBytes(msgOut);

                    stream.Write(buffer, 0, buffer.Length);
                    stream.Flush();
                }
                catch
                {
                    // A failed write marks the connection as lost, but the reset and the receive
                    // below still run.
                    hasConnection = false;
                }

                // Reset all messages to empty.
                deathUpdate = rayUpdate = dirUpdate = healthUpdateLocal =
                    healthUpdateOnline = moveUpdate = "";
            }

            // PARSE ONLINE STREAM DATA
            string recv = connection.ReadMessage();
            // A null result skips all parsing for this frame.
            if (recv != null)
            {
                // Wrapping the line in a root element turns the run of sibling fragments into one
                // well-formed document; for example, "<move .../><dir .../>" becomes "<xml><move
                // .../><dir .../></xml>".
                string msgIn = "<xml>" + recv + "</xml>";

                try
                {
                    using (XmlReader reader = XmlReader.Create(new StringReader(msgIn)))
                    {
                        // The first ray element of each message clears the old segments, so one
                        // message replaces the remote ray rather than adding to it.
                        bool pointFirst = true;
                        while (reader.Read())
                        {
                            switch (reader.NodeType)
                            {
                                case XmlNodeType.Element: // The node is an element.
                                    // These values are reset for each element, and attributes
                                    // missing from an element stay 0 or empty; for example, a move
                                    // without pos_y puts the online player at y=0.
                                    float dummyPosX = 0.0f;
                                    float dummyPosY = 0.0f;
                                    float dummyRayX = 0.0f;
                                    float dummyRayY = 0.0f;
                                    float healthValue = 0.0f;
                                    string rayColorString = "";
                                    string playerHitId = "";
                                    string msgType = reader.Name;
                                    // Elements with attributes go through the typed branches;
                                    // among attribute-less elements only raystop has an effect,
                                    // and the wrapper element falls through there and is ignored.
                                    if (reader.HasAttributes)
                                    {
                                        // Move
                                        if (msgType == "move")
                                        {
                                            for (int i = 0; i < reader.AttributeCount; i++)
                                            {
                                                reader.MoveToAttribute(i);
                                                if (reader.Name == "pos_x")
                                                    dummyPosX = Convert.ToSingle(reader.Value, CultureInfo.InvariantCulture);
                                                else if (reader.Name == "pos_y")
                                                    dummyPosY = Convert.ToSingle(reader.Value, CultureInfo.InvariantCulture);
                                            }
                                            onlinePlayer.Position = new Vector2(dummyPosX, dummyPosY);
                                        }

                                        // Fire
                                        else if (msgType == "ray")
                                        {
                                            if (pointFirst)
                                            {
                                                recvPointList.Clear();
                                                pointFirst = false;
                                            }
                                            for (int i = 0; i < reader.AttributeCount; i++)
                                            {
                                                reader.MoveToAttribute(i);
                                                if (reader.Name == "start_x")
                                                    dummyPosX = Convert.ToSingle(reader.Value, CultureInfo.InvariantCulture);
                                                else if (reader.Name == "start_y")
                                                    dummyPosY = Convert.ToSingle(reader.Value, CultureInfo.InvariantCulture);
                                                else if (reader.Name == "end_x")
                                                    dummyRayX = Convert.ToSingle(reader.Value, CultureInfo.InvariantCulture);
                                                else if (reader.Name == "end_y")
                                                    dummyRayY = Convert.ToSingle(reader.Value, CultureInfo.InvariantCulture);
                                                else if (reader.Name == "color")
                                                    rayColorString = reader.Value;
                                            }
                                            // Start then end keeps the pair layout that Draw reads
                                            // at i and i+1.
                                            recvPointList.Add(new Vector2(dummyPosX, dummyPosY));
                                            recvPointList.Add(new Vector2(dummyRayX, dummyRayY));
                                        }

                                        // Hit
                                        else if (msgType == "hitplayer")
                                        {
                                            for (int i = 0; i < reader.AttributeCount; i++)
                                            {
                                                reader.MoveToAttribute(i);
                                                if (reader.Name == "player_id")
                                                    playerHitId = reader.Value;
                                                else if (reader.Name == "hp")
                                                    healthValue = Convert.ToSingle(reader.Value, CultureInfo.InvariantCulture);
                                            }
                                            // Any id other than the local player's is applied to
                                            // the online player.
                                            if (playerHitId == localPlayer.Id)
                                            {
                                                localPlayer.Health = healthValue;
                                            }
                                            else
                                            {
                                                onlinePlayer.Health = healthValue;
                                            }
                                        }

                                        // Direction
                                        else if (msgType == "dir")
                                        {
                                            for (int i = 0; i < reader.AttributeCount; i++)
                                            {
                                                reader.MoveToAttribute(i);
                                                if (reader.Name == "x")
                                                    dummyPosX = Convert.ToSingle(reader.Value, CultureInfo.InvariantCulture);
                                                else if (reader.Name == "y")
                                                    dummyPosY = Convert.ToSingle(reader.Value, CultureInfo.InvariantCulture);
                                            }
                                            onlinePlayer.Direction = new Vector2(dummyPosX, dummyPosY);
                                        }

                                        // Incoming Score
                                        else if (msgType == "score")
                                        {
                                            for (int i = 0; i < reader.AttributeCount; i++)
                                            {
                                                reader.MoveToAttribute(i);
                                                if (reader.Name == "amount")
                                                    dummyPosX = Convert.ToSingle(reader.Value, CultureInfo.InvariantCulture);
                                            }
                                            // The received amount becomes the remote player's
                                            // entry on the shared board, matching the local entry
                                            // this side sends.
                                            localPlayer.scoreData.ScoreBoard[onlinePlayer.Id] = dummyPosX;
                                        }

                                        // Incoming Death Event
                                        else if (msgType == "death")
                                        {
                                            for (int i = 0; i < reader.AttributeCount; i++)
                                            {
                                                reader.MoveToAttribute(i);
                                                if (reader.Name == "player_id")
                                                    playerHitId = reader.Value;
                                            }
                                            // Only a death that names the local player triggers
                                            // PlayerDeath, which gets the online player's id.
                                            if (playerHitId == localPlayer.Id)
                                                localPlayer.PlayerDeath(onlinePlayer.Id);
                                        }
                                        else
                                        {
                                            System.Diagnostics.Debug.WriteLine("unhandled network event: " + msgType);
                                        }
                                    }
                                    else
                                    {
                                        // when we get the "i'm done" message, just clear out 
                                        //  the list of points for the ray. (empty ray list means no ray).
                                        if (msgType == "raystop")
                                        {
                                            recvPointList.Clear();
                                        }
                                    }
                                    break;
                                case XmlNodeType.Text:
                                    System.Diagnostics.Debug.WriteLine(reader.Name);
                                    break;
                                case XmlNodeType.EndElement:
                                    break;
                            }
                        }
                    }
                }
                catch (XmlException e)
                {
                    // A parse error is logged and the rest of that message is dropped; elements
                    // handled before the error keep their effects.
                    System.Diagnostics.Debug.WriteLine("malformed network message: " + e.Message);
                }
                catch (FormatException e)
                {
                    System.Diagnostics.Debug.WriteLine("malformed network message: " + e.Message);
                }
                catch (OverflowException e)
                {
                    System.Diagnostics.Debug.WriteLine("malformed network message: " + e.Message);
                }
            }

            // check win/lose conditions
            if (scoreData.PlayerHasWon)
            {
                // Checked after both the local score and the received score have been applied this
                // frame.
                NextState = new GameOverState(scoreData);
            }
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            localPlayer.Draw(spriteBatch);
            onlinePlayer.Draw(spriteBatch);
            level.Draw(gameTime, spriteBatch);

            for (int i = 0; i < recvPointList.Count; i += 2)
            {
                Vector2 startPoint = recvPointList[i];
                Vector2 endPoint = recvPointList[i + 1];

                // Each pair becomes one stretched sprite whose length is the distance between its
                // points and whose angle is set by atan2; for example, (0,0) to (30,40) gives
                // length 50 and about 0.927 rad.
                spriteForOnlineRays.SetSize((int)(startPoint - endPoint).Length(), 11);
                // A pivot at the left edge and the vertical middle makes the sprite start at
                // startPoint and sit centred on the segment.
                spriteForOnlineRays.Origin = new Vector2(
                        0,
                        spriteForOnlineRays.Texture.Height / 2
                        );

                spriteForOnlineRays.Draw(spriteBatch, startPoint, (float)Math.Atan2(
                    endPoint.Y - startPoint.Y,
                    endPoint.X - startPoint.X));
            }

            // Update returns early whenever the socket is gone, so the lost-connection switch to
            // game over happens here.
            if (hasConnection == false)
            {
                NextState = new GameOverState(scoreData);
            }

            spriteBatch.DrawString(ResourceManager.Instance.GetFont("arial"),
                                   localPlayer.scoreData.ScoreBoardAsString,
                                   new Vector2(400, 20),
                                   Color.CornflowerBlue);
            cursor.Draw(gameTime, spriteBatch);
        }

        public override void Cleanup()
        {
            // The connection is released if present, and both players leave the dynamic list,
            // undoing what LoadContent added.
            if (connection != null) connection.Cleanup();
            GameObjectManager.GetInstance().DynamicEntities.Remove(localPlayer);
            GameObjectManager.GetInstance().DynamicEntities.Remove(onlinePlayer);
        }
    }
}
