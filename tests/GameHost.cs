using System;
using System.Collections.Concurrent;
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
    /// </summary>
    static class GameHost
    {
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static GameHost()
        {
            Thread thread = new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Runs the game and calls onFrame after each drawn frame (states updated and drawn, into a
        /// render target that Pixels reads) until it returns false, the game exits by itself, or
        /// maxFrames have passed. Returns the number of frames drawn.
        /// </summary>
        public static int Play(Func<MirrorMatch, int, bool> onFrame, int maxFrames = 600)
        {
            Exception error = null;
            int frames = 0;
            ManualResetEventSlim done = new ManualResetEventSlim();
            work.Add(() =>
            {
                try
                {
                    // Not disposed: Mesa's GLX crashes when SDL, shut down by Dispose, makes a GL
                    // context for the next game in the same process.
                    MirrorMatch game = new MirrorMatch();
                    game.Components.Add(new Probe(game, (frame) =>
                    {
                        frames = frame;
                        return frame < maxFrames && onFrame(game, frame);
                    }));
                    game.Run();
                }
                catch (Exception e)
                {
                    error = e;
                }
                done.Set();
            });
            done.Wait();
            if (error != null)
                throw new Exception("The game failed: " + error.Message, error);
            return frames;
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
            readonly Func<int, bool> onFrame;
            RenderTarget2D target;
            int frame;

            public Probe(Game game, Func<int, bool> onFrame) : base(game)
            {
                this.onFrame = onFrame;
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
                if (GraphicsDevice.GetRenderTargets().Length > 0 && !onFrame(++frame))
                    Game.Exit();
                GraphicsDevice.SetRenderTarget(null);
            }
        }
    }
}
