/*
 * Game entry class that keeps a static reference to itself so other classes can read the window
 * size. Initialize sets the graphics mode and then calls the base class, which runs LoadContent.
 * LoadContent registers textures, a font and a level under string keys in ResourceManager, then
 * builds the StateManager starting on the main menu. Every frame, Update and Draw hand the work to
 * the StateManager, and all drawing happens between a single Begin and End on one SpriteBatch.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MirrorMatch
{
    public class MirrorMatch : Microsoft.Xna.Framework.Game
    {
        private GraphicsDeviceManager graphics;
        private SpriteBatch spriteBatch;

        private StateManager stateManager;
        private static MirrorMatch instance;

        /// <summary>
        /// This is the requested size. InitGraphicsMode overwrites it with the size actually
        /// applied, and WindowWidth and WindowHeight read it back.
        /// </summary>
        private Rectangle clientBounds = new Rectangle(0, 0, 700, 700);
        /// <summary>
        /// When this is true, the 700x700 request is replaced by the display's current resolution.
        /// </summary>
        private bool enableFullscreen = true;

         static float scalingFactor;
         public static MirrorMatch Instance
         {
             get { return instance; }
             private set { instance = value; }
         }

         public static float ScalingFactor
         {
             get { return scalingFactor; }
             set { scalingFactor = value; }
         }

         public MirrorMatch()
         {
             // Instance must be set before any state is built, because the MainMenuState
             // constructor reads WindowWidth and WindowHeight through it.
             MirrorMatch.Instance = this;
             graphics = new GraphicsDeviceManager(this);
             Content.RootDirectory = "Content";
         }
         protected override void Initialize()
         {
             // The mode is applied before base.Initialize, which runs LoadContent. That way
             // clientBounds is final before the menu lays out its buttons.
             this.InitGraphicsMode(clientBounds.Width, clientBounds.Height, enableFullscreen);
             ResourceManager.Initialize(Content);
             base.Initialize();
         }
        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            ResourceManager.Initialize(Content);
            ResourceManager.Instance.LoadTexture("default_line", "Images/default_line");
            ResourceManager.Instance.LoadTexture("mirror", "Images/mirror");
            ResourceManager.Instance.LoadTexture("wall", "Images/wall");
            ResourceManager.Instance.LoadTexture("mouse", "Images/Mouse");
            ResourceManager.Instance.LoadTexture("point", "Images/point");
            ResourceManager.Instance.LoadTexture("lazor", "Images/LazorBeam");
            ResourceManager.Instance.LoadTexture("cursor", "Images/cursor");
            ResourceManager.Instance.LoadFont("arial", "Fonts/arial");
            // The level is given as a file path under Content, not as a content asset name.
            ResourceManager.Instance.LoadLevel("CircleArena", "Content/Levels/Circle Arena (Parsable Plain).svg");

            // The state manager is created only after all resources are loaded, because the menu
            // constructor fetches the "arial" font.
            this.stateManager = new StateManager(new MainMenuState());

            this.stateManager.LoadContent();
        }

        protected override void UnloadContent()
        {
            this.stateManager.Cleanup();
        }

        protected override void Update(GameTime gameTime)
        {
            // Pressing Back on the first gamepad exits the game.
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                this.Exit();

            this.stateManager.Update(gameTime);
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            // The screen is cleared to a dark grey every frame before the states draw.
            GraphicsDevice.Clear(new Color(.1f, .1f, .1f));

            // Deferred mode keeps draws in the order they are submitted, so anything drawn later
            // by a state appears above what it drew earlier.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            this.stateManager.Draw(gameTime, this.spriteBatch);
            spriteBatch.End();

            base.Draw(gameTime);
        }

        #region Window Init Code
        /// <summary>
        /// In windowed mode the requested size is kept unless it exceeds the display; then both
        /// sides become 3/4 of the display. For example, on a 1024x600 display a 700x700 request
        /// becomes 768x450. In full-screen mode the display resolution is used. The chosen size is
        /// written back into clientBounds and always returns true.
        /// </summary>
        private bool InitGraphicsMode(int width, int height, bool fullScreen)
        {
            if (!fullScreen)
            {
                if ((width > GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width)
                    || (height > GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height))
                {
                    clientBounds.Width = width = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width * 3 / 4;
                    clientBounds.Height = height = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height * 3 / 4;
                }
            }
            else
            {
                DisplayMode currentResolution = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
                clientBounds.Width = width = currentResolution.Width;
                clientBounds.Height = height = currentResolution.Height;
            }
            graphics.PreferredBackBufferWidth = width;
            graphics.PreferredBackBufferHeight = height;
            graphics.IsFullScreen = fullScreen;
            graphics.ApplyChanges();

            return true;
        }
        #endregion

        /// <summary>
        /// These report the size after InitGraphicsMode has adjusted it, not the initial 700x700.
        /// </summary>
        public int WindowWidth { get { return clientBounds.Width; } }
        public int WindowHeight { get { return clientBounds.Height;} }
    }
}
