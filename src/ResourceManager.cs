/*
 * Keeps one shared instance that loads textures, fonts and levels under ids the caller picks, then
 * returns them by id. Initialize must run before Instance is used, and each asset must be loaded
 * before it is fetched.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Linq;

namespace MirrorMatch
{
    class ResourceManager
    {
        private ContentManager content;
        private Dictionary<string, Texture2D> textures;
        private Dictionary<string, SpriteFont> fonts;
        private Dictionary<string, Level> levels;

        public static ResourceManager Instance { get; private set; }

        /// <summary>
        /// Initializes the resource manager singleton.
        /// </summary>
        /// <param name="content">The content manager to use within the resource manager. Usually provided from the Game class - Content.</param>
        public static void Initialize(ContentManager content)
        {
            // Calling this again replaces the instance, so assets loaded into the earlier one can
            // no longer be reached through Instance.
            Instance = new ResourceManager(content);
        }

        private ResourceManager(ContentManager content)
        {
            this.content = content;
            
            textures = new Dictionary<string, Texture2D>();
            fonts = new Dictionary<string, SpriteFont>();
            levels = new Dictionary<string, Level>();
        }

        public Texture2D GetTexture(string id)
        {
            // The dictionary indexer throws KeyNotFoundException for an id that was never loaded;
            // it never returns null.
            return textures[id];
        }

        public void LoadTexture(string id, string fileName)
        {
            // Dictionary.Add throws ArgumentException on a duplicate id, so each id can be loaded
            // only once per instance.
            textures.Add(id, content.Load<Texture2D>(fileName));
        }

        public void LoadTextureFromFile(string id, string filePath)
        {
        }

        public SpriteFont GetFont(string id)
        {
            return fonts[id];
        }

        public void LoadFont(string id, string fileName)
        {
            fonts.Add(id, content.Load<SpriteFont>(fileName));
        }

        public Level GetLevel(string id)
        {
            return levels[id];
        }

        public void LoadLevel(string id, string filename)
        {
            // Levels are parsed by Level.LoadSvg from the given file name, not through the content
            // manager.
            levels.Add(id, Level.LoadSvg(filename));
        }

    }
}
