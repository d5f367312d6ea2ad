/*
 * Loads a level from an SVG file and draws it. LoadSvg walks every XML node, and for each path
 * element whose stroke is not none it turns the d data into line and Bézier shapes with ParseD,
 * then into Wall entities for a black stroke or Mirror entities for a red one. The stroke comes
 * from a stroke attribute if present, otherwise from the style attribute. The constructor is
 * private, so LoadSvg is the only way to get a Level, and Update does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;

namespace MirrorMatch
{
    class Level
    {
        
        private List<Entity> entities;
        public List<Entity> Entities {
            get { return entities; }
            private set { entities = value; }
        }

        Vector2 levelDimensions;
        public Vector2 LevelDimensions { get { return levelDimensions; } set { levelDimensions = value; } }
        


        private Level()
        {
            this.entities = new List<Entity>();
        }

        public void Update(GameTime gameTime)
        {
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            foreach (Entity entity in this.entities)
            {
                entity.Draw(spriteBatch);
            }
        }

        /// <summary>
        /// Reads an .svg file for level design
        /// </summary>
        /// <param name="filename">Path to .svg</param>
        /// <returns>Level object that has the entities from the .svg file</returns>
        public static Level LoadSvg(string filename)
        {
            Level level = new Level();

            XmlReaderSettings xmlSettings = new XmlReaderSettings();
            xmlSettings.IgnoreComments = true;
            xmlSettings.IgnoreWhitespace = true;
            using (XmlReader r = XmlReader.Create(filename, xmlSettings))
            {
                while (r.Read()) // will loop until it is false
                {
                    string id = "";
                    // Dimensions are not read from the file; every loaded level is 1000×1000.
                    level.LevelDimensions = new Vector2(1000, 1000);
                    // A closing path tag has no attributes, so its stroke comes out as none and it
                    // adds nothing.
                    if (r.Name == "path")
                    {
                        string style = "";
                        if (r.MoveToAttribute("style"))
                        {
                            style = r.ReadContentAsString();
                        }

                        string stroke = "";
                        if (r.MoveToAttribute("stroke"))
                        {
                            stroke = r.ReadContentAsString();
                        }
                        else
                        {
                            stroke = GetAttributeFromStyle("stroke", style);
                        }

                        if (stroke != "none")
                        {
                            string d = "";
                            // A path with no d attribute keeps an empty d, which ParseD turns into
                            // no shapes.
                            if (r.MoveToAttribute("d"))
                            {
                                d = r.ReadContentAsString(); // contains path of shape
                            }

                            if (r.MoveToAttribute("id"))
                            {
                                id = r.ReadContentAsString();
                            }

                            List<Entity> pathEntities = CreateEntitiesFromPath(d, stroke, id);
                            if (pathEntities.Count > 0)
                            {
                                level.Entities.AddRange(pathEntities);
                            }
                        }
                    }
                }
            }
            return level;
        }

        /// <summary>
        /// Parses a style attribute of format "key:value;key2:value2"
        /// </summary>
        /// <param name="attribute">Attribute to search for</param>
        /// <param name="style">Style attribute value</param>
        /// <returns>Attribute value</returns>
        private static string GetAttributeFromStyle(string attribute, string style)
        {
            // Matching includes the colon, so stroke does not hit stroke-width. For style
            // fill:none;stroke:#000000;stroke-width:2 the match is at 10, the value starts at 17,
            // the next semicolon is at 24, and the result is #000000.
            attribute += ":";
            int indexOfAttribute = style.IndexOf(attribute);
            if (indexOfAttribute < 0)
            {
                // A missing key is reported as none, which makes LoadSvg skip the path.
                return "none";
            }
            indexOfAttribute += attribute.Length;
            int indexOfEnd = style.IndexOf(';', indexOfAttribute);
            // The last entry has no trailing semicolon, so the value runs to the end.
            if (indexOfEnd < 0)
            {
                indexOfEnd = style.Length;
            }
            return style.Substring(indexOfAttribute, indexOfEnd - indexOfAttribute);
        }

        /// <summary>
        /// Parses a path value (for d property (="M 200 400 L300 400 L250 500"))
        // of svg and creates a entity depending on stroke color
        /// </summary>
        /// <param name="d">Path value</param>
        /// <param name="strokeColor">Stroke color of the path</param>
        /// <param name="id">Id attribute of for path</param>
        private static List<Entity> CreateEntitiesFromPath(string d, string strokeColor, string id)
        {
            List<Entity> entities = new List<Entity>();
            List<IShape> shapes = ParseD(d);
            // Colors are compared as exact strings: only lowercase #000000 and #ff0000 make
            // entities, and any other stroke yields an empty list.
            if (strokeColor == "#000000")
            {
                foreach (IShape shape in shapes)
                {
                 
                   entities.Add(new Wall(shape));
                }
            }else if (strokeColor == "#ff0000")
            {
                
                foreach (IShape shape in shapes)
                {
                    entities.Add(new Mirror(shape));
                }

            }
            return entities;
        }

        /// <summary>
        /// Converts string with path data to list of shapes
        /// </summary>
        private static List<IShape> ParseD(string d)
        {
            List<IShape> shapes = new List<IShape>();

            // A command letter counts only when it is its own token, separated from its numbers by
            // spaces or commas.
            string[] splitD = d.Split(' ', ',');
            // A culture with a dot as decimal separator lets values such as 12.5 parse the same
            // under any system locale.
            var customCulture = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.CurrentCulture.Clone();
            customCulture.NumberFormat.NumberDecimalSeparator = ".";

            // lastPoint is the current pen position; point is where the last M started the
            // subpath, which z returns to.
            Vector2 lastPoint = Vector2.Zero;
            Vector2 point = Vector2.Zero;

            // Each command moves i to its last argument, and the else branch then steps past that
            // token, so numbers are never read as commands. Tracing M 200 400 L 300 400 z: M sets
            // both points to (200,400), L adds a line to (300,400), and z adds a line back to
            // (200,400).
            for (int i = 0; i < splitD.Length;)
            {
                if (splitD[i] == "M")
                {
                    point.X = float.Parse(splitD[i + 1], customCulture);
                    point.Y = float.Parse(splitD[i + 2], customCulture);
                    lastPoint = point;

                    i += 2;
                }
                else if (splitD[i] == "L")
                {
                    Vector2 currentPoint;
                    currentPoint.X = float.Parse(splitD[i + 1], customCulture);
                    currentPoint.Y = float.Parse(splitD[i + 2], customCulture);

                    shapes.Add(new LineShape(lastPoint, currentPoint));
                    lastPoint = currentPoint;

                    i += 2;
                }
                else if (splitD[i] == "C")
                {
                    Vector2 start;
                    start.X = float.Parse(splitD[i + 1], customCulture);
                    start.Y = float.Parse(splitD[i + 2], customCulture);
                    Vector2 stop;
                    stop.X = float.Parse(splitD[i + 3], customCulture);
                    stop.Y = float.Parse(splitD[i + 4], customCulture);
                    Vector2 end;
                    end.X = float.Parse(splitD[i + 5], customCulture);
                    end.Y = float.Parse(splitD[i + 6], customCulture);

                    // The two middle points are the control points; the curve runs from the pen
                    // position to end.
                    shapes.Add(new BezierShape(lastPoint, start, stop, end));
                    lastPoint = end;

                    i += 6;
                }
                else if (splitD[i] == "H")
                {
                    Vector2 currentPoint;
                    currentPoint.X = float.Parse(splitD[i + 1], customCulture);
                    // H and V take one coordinate and keep the other from the pen position.
                    currentPoint.Y = lastPoint.Y;

                    shapes.Add(new LineShape(lastPoint, currentPoint));
                    lastPoint = currentPoint;

                    i += 1;
                }
                else if (splitD[i] == "V")
                {
                    Vector2 currentPoint;
                    currentPoint.X = lastPoint.X;
                    currentPoint.Y = float.Parse(splitD[i + 1], customCulture);

                    shapes.Add(new LineShape(lastPoint, currentPoint));
                    lastPoint = currentPoint;

                    i += 1;
                }
                else if (splitD[i] == "z")
                {
                    // Only lowercase z closes the subpath; it draws back to point and leaves
                    // lastPoint unchanged.
                    shapes.Add(new LineShape(lastPoint, point));

                    i += 1;
                }
                else
                {
                    // Any other token, numbers and unrecognised command letters included, is
                    // skipped.
                    i += 1;
                }
            }
            return shapes;
        }

    }
}
