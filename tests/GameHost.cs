using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MirrorMatch.Tests
{
    /// <summary>
    /// Runs the real game, as Program.Main does, on one dedicated thread: MonoGame binds its GL
    /// context to the first thread that touches it, so every MonoGame call of the tests goes there.
    /// One game serves all tests, and a new one starts only when a test has ended the last: Mesa's
    /// GLX crashes when SDL, shut down by Dispose, makes a GL context for the next game, and games
    /// left undisposed use up the GL contexts after a few.
    /// </summary>
    static class GameHost
    {
        static readonly object gate = new object();
        static Func<MirrorMatch, int, bool> job;
        static Exception error;
        static int frames;
        static ManualResetEventSlim done;

        static GameHost()
        {
            Thread thread = new Thread(() =>
            {
                while (true)
                {
                    MirrorMatch game = new MirrorMatch();
                    game.Components.Add(new Probe(game));
                    try
                    {
                        game.Run();
                    }
                    catch (Exception e)
                    {
                        Finish(e);
                        return;
                    }
                    Finish(null);
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Calls onFrame on the game thread after each drawn frame (states updated and drawn, into a
        /// render target that Pixels reads) until it returns false, the game exits, or maxFrames have
        /// passed. Returns the number of frames drawn.
        /// </summary>
        public static int Play(Func<MirrorMatch, int, bool> onFrame, int maxFrames = 600)
        {
            ManualResetEventSlim finished = new ManualResetEventSlim();
            lock (gate)
            {
                error = null;
                frames = 0;
                done = finished;
                job = (game, frame) => frame < maxFrames && onFrame(game, frame);
            }
            Assert.True(finished.Wait(TimeSpan.FromSeconds(120)), "the game stopped drawing frames");
            if (error != null)
                throw new Exception("The game failed: " + error.Message, error);
            return frames;
        }

        /// <summary>
        /// Runs body on the game thread at the end of a drawn frame.
        /// </summary>
        public static void InGame(Action<MirrorMatch> body)
        {
            Play((game, frame) =>
            {
                body(game);
                return false;
            });
        }

        static void Finish(Exception e)
        {
            lock (gate)
            {
                if (job == null)
                    return;
                error = e;
                job = null;
                done.Set();
            }
        }

        /// <summary>
        /// The frame that the game has just drawn.
        /// </summary>
        public static Color[] Pixels(MirrorMatch game)
        {
            RenderTarget2D target = (RenderTarget2D)game.GraphicsDevice.GetRenderTargets()[0].RenderTarget;
            Color[] pixels = new Color[target.Width * target.Height];
            target.GetData(pixels);
            return pixels;
        }

        /// <summary>
        /// Sends the X server pointer or key events, as a player's mouse and keyboard do.
        /// </summary>
        public static void Xdo(string arguments)
        {
            using (Process process = Process.Start("xdotool", arguments))
                process.WaitForExit();
        }

        /// <summary>
        /// Moves the pointer to a point of the game's window. The relative nudge makes SDL query the
        /// pointer again, which an absolute move on Xvfb alone does not.
        /// </summary>
        public static void MoveMouse(MirrorMatch game, int x, int y)
        {
            Rectangle window = game.Window.ClientBounds;
            Xdo("mousemove " + (window.X + x) + " " + (window.Y + y) + " mousemove_relative 1 0 mousemove_relative -- -1 0");
        }

        class Probe : DrawableGameComponent
        {
            RenderTarget2D target;

            public Probe(Game game) : base(game)
            {
            }

            public override void Update(GameTime gameTime)
            {
                PresentationParameters screen = GraphicsDevice.PresentationParameters;
                if (target == null)
                    target = new RenderTarget2D(GraphicsDevice, screen.BackBufferWidth, screen.BackBufferHeight);
                GraphicsDevice.SetRenderTarget(target);
            }

            public override void Draw(GameTime gameTime)
            {
                Func<MirrorMatch, int, bool> current;
                lock (gate)
                    current = job;
                if (current != null && GraphicsDevice.GetRenderTargets().Length > 0)
                {
                    try
                    {
                        frames++;
                        if (!current((MirrorMatch)Game, frames))
                            Finish(null);
                    }
                    catch (Exception e)
                    {
                        Finish(e);
                    }
                }
                GraphicsDevice.SetRenderTarget(null);
            }
        }
    }
}
