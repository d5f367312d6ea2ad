/*
 * Checks the arena's geometry and play: levels loaded from SVG paths, the aim line and the
 * reflecting beam, wall collision, the kd-tree and player ray hits. Tests that touch game objects
 * run their body on the game thread through GameHost.InGame. They copy results into locals, which
 * are asserted after the body returns. The kd-tree and player-ray tests call those types directly.
 * PlayInArena takes its player back out of the GameObjectManager singleton, since every test
 * shares the same running game.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Xunit;

namespace MirrorMatch.Tests
{
    public class ArenaTests
    {
        /// <summary>
        /// Fires or moves as the test says, aiming along a fixed direction.
        /// </summary>
        class ScriptedController : InGameController
        {
            /// <summary>
            /// Read on every call, so whatever a test sets at construction holds for all frames.
            /// </summary>
            public bool Firing;
            public bool Left;
            /// <summary>
            /// Points along +x, so by default the player aims and fires to the right.
            /// </summary>
            public Vector2 Aim = new Vector2(1, 0);

            public override bool MoveUp() { return false; }
            public override bool MoveDown() { return false; }
            public override bool MoveLeft() { return Left; }
            public override bool MoveRight() { return false; }
            public override bool Fire() { return Firing; }
            /// <summary>
            /// The position is ignored: the aim never turns toward anything.
            /// </summary>
            public override Vector2 AimDirection(Vector2 position) { return Aim; }
        }

        /// <summary>
        /// Sets up the arena as InGameState does, with a player of the test's own in it, and
        /// updates the player for the given number of frames.
        /// </summary>
        static LocalPlayer PlayInArena(Vector2 position, ScriptedController controller, int frames)
        {
            // The instance is discarded; only what its construction sets up in the arena is used.
            new InGameState();
            LocalPlayer player = new LocalPlayer(position, "You", controller, new ScoreData());
            player.LoadContent();
            // Added so that the player is among the dynamic entities while it updates, as in a
            // running match.
            GameObjectManager.GetInstance().DynamicEntities.Add(player);
            try
            {
                for (int i = 0; i < frames; i++)
                    player.Update(new GameTime());
            }
            finally
            {
                // Removed in finally, even when an Update throws, so the singleton shared by later
                // tests keeps no stale player.
                GameObjectManager.GetInstance().DynamicEntities.Remove(player);
            }
            // Returned after removal; callers read its position, aim or beam as the last frame
            // left them.
            return player;
        }

        static List<Entity> LoadSvg(string paths)
        {
            // Level.LoadSvg takes a path, so the markup goes through a temporary file, wrapped in
            // an svg root in the SVG namespace.
            string file = System.IO.Path.GetTempFileName();
            File.WriteAllText(file, "<svg xmlns=\"http://www.w3.org/2000/svg\">" + paths + "</svg>");
            try
            {
                return Level.LoadSvg(file).Entities;
            }
            finally
            {
                // Deleted even when loading throws.
                File.Delete(file);
            }
        }

        static void AssertNear(Vector2 expected, Vector2 actual, float tolerance = 0.5f)
        {
            // The default tolerance is half a unit; on failure the message shows both vectors.
            Assert.True(Vector2.Distance(expected, actual) <= tolerance, "expected " + expected + ", got " + actual);
        }

        [Fact]
        public void ShippedLevelHasStraightAndCurvedWallsAndMirrors()
        {
            List<Entity> entities = null;
            GameHost.InGame((game) => entities = ResourceManager.Instance.GetLevel("CircleArena").Entities);

            // A straight shape's bounding volume is its two end points, a curve's its four
            // control points.
            foreach (Type type in new[] { typeof(Wall), typeof(Mirror) })
            {
                // Each type must appear at least once straight (two points) and once curved (four
                // points).
                Assert.Contains(entities, (e) => e.GetType() == type && e.getBoundingVolume().Length == 2);
                Assert.Contains(entities, (e) => e.GetType() == type && e.getBoundingVolume().Length == 4);
            }
        }

        [Fact]
        public void AimLineRunsTowardTheAimToTheFirstThingHit()
        {
            LineShape aim = null;
            GameHost.InGame((game) =>
            {
                // One frame works out the aim line. It runs right from (100, 100) and first meets
                // the mirror from (300,150) to (400,50), which crosses y = 100 halfway along, at x
                // = 350.
                LocalPlayer player = PlayInArena(new Vector2(100, 100), new ScriptedController(), 1);
                // The aim line is private, so it is read by reflection; the name must match the
                // field.
                aim = (LineShape)typeof(LocalPlayer).GetField("aim", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(player);
            });

            AssertNear(new Vector2(100, 100), aim.Origin);
            AssertNear(new Vector2(350, 100), aim.Destination);
        }

        [Fact]
        public void BeamReflectsOffAMirrorAndStopsAtAWall()
        {
            List<Vector2> points = null;
            GameHost.InGame((game) =>
            {
                LocalPlayer player = PlayInArena(new Vector2(100, 100), new ScriptedController { Firing = true }, 1);
                // Points come in pairs, each pair one segment's start and end, so 4 points are the
                // beam's two segments.
                points = player.beam.getLines();
            });

            // The mirror from (300,150) to (400,50) turns the beam from right to up, into the
            // outer wall at y = 20.
            Assert.Equal(4, points.Count);
            // The first segment ends on the mirror, where the aim line does.
            AssertNear(new Vector2(350, 100), points[1]);
            // The reflected segment runs straight up, to within a hundredth.
            AssertNear(new Vector2(0, -1), Vector2.Normalize(points[3] - points[2]), 0.01f);
            AssertNear(new Vector2(350, 20), points[3], 1f);
        }

        [Fact]
        public void BeamBranchesWhileItsEnergyIsFiftyOrMore()
        {
            List<Vector2> points = null;
            GameHost.InGame((game) =>
            {
                // A bare 1000 by 1000 static tree replaces the arena's, holding two red-stroked
                // paths, which load as mirrors, at x = 100 and x = 900.
                GameObjectManager.GetInstance().initStaticTree(Vector2.Zero, new Vector2(1000, 1000));
                GameObjectManager.GetInstance().setStaticEntities(LoadSvg(
                    "<path stroke=\"#ff0000\" d=\"M 100 100 V 900\"/><path stroke=\"#ff0000\" d=\"M 900 100 V 900\"/>"));
                // Built apart from any player, so only the two mirrors can reflect or end it.
                Beam beam = new Beam(new Sprite(ResourceManager.Instance.GetTexture("lazor")));
                // Heading right from (500, 500), the beam meets x = 900 first and then bounces
                // between the two mirrors.
                beam.recalculate(new Vector2(500, 500), new Vector2(1, 0));
                points = beam.getLines();
            });

            // 100 * 0.95^13 is still above 50, 100 * 0.95^14 is not: the root and 14 reflections.
            Assert.Equal(2 * 15, points.Count);
        }

        [Fact]
        public void WallPushesThePlayerBackOut()
        {
            Vector2 position = Vector2.Zero;
            // The player starts 7 units inside the clearance of 33 (wall at 20 plus radius 13);
            // the range allows one unit either side of 33.
            GameHost.InGame((game) => position = PlayInArena(new Vector2(40, 100), new ScriptedController { Left = true }, 20).Position);

            // Twenty steps of 3 would reach x = -20; the outer wall at x = 20 holds the player's
            // radius of 13 off it.
            Assert.InRange(position.X, 32f, 34f);
        }

        [Fact]
        public void LeavingTheArenaTakesItsPlayerOut()
        {
            int before = 0;
            int after = 0;
            GameHost.InGame((game) =>
            {
                // Counted first, so entities left by earlier tests on the shared game do not
                // matter.
                before = GameObjectManager.GetInstance().DynamicEntities.Count;
                InGameState state = new InGameState();
                state.LoadContent();
                // Equal counts mean Cleanup took out every dynamic entity that LoadContent added.
                state.Cleanup();
                after = GameObjectManager.GetInstance().DynamicEntities.Count;
            });

            Assert.Equal(before, after);
        }

        [Fact]
        public void PathCommandsBecomeShapes()
        {
            List<Entity> entities = null;
            // Expected shapes in order: L, H (keeping y = 10) and V (keeping x = 200) give
            // straight segments from the current point, C gives a curve whose bounding volume is
            // its start and three given points, and z closes back to (10, 10).
            GameHost.InGame((game) => entities = LoadSvg(
                "<path stroke=\"#000000\" d=\"M 10,10 L 100 10 H 200 V 100 C 200 150 150 200 100 200 l 5 5 z\"/>"));

            Vector2[][] expected =
            {
                new[] { new Vector2(10, 10), new Vector2(100, 10) },
                new[] { new Vector2(100, 10), new Vector2(200, 10) },
                new[] { new Vector2(200, 10), new Vector2(200, 100) },
                new[] { new Vector2(200, 100), new Vector2(200, 150), new Vector2(150, 200), new Vector2(100, 200) },
                new[] { new Vector2(100, 200), new Vector2(10, 10) },
            };
            Assert.Equal(expected, entities.Select((e) => e.getBoundingVolume()).ToArray());
        }

        [Fact]
        public void StrokeColourChoosesWallMirrorOrNothing()
        {
            List<Entity> entities = null;
            GameHost.InGame((game) => entities = LoadSvg(
                "<path stroke=\"#ff0000\" d=\"M 0 0 L 1 0\"/>" +
                "<path style=\"fill:none;stroke:#000000;stroke-width:2\" d=\"M 0 0 L 2 0\"/>" +
                "<path stroke=\"#ff0000\" style=\"stroke:#000000\" d=\"M 0 0 L 3 0\"/>" +
                "<path stroke=\"#FF0000\" d=\"M 0 0 L 4 0\"/>" +
                "<path style=\"fill:#000000\" d=\"M 0 0 L 5 0\"/>"));

            // Path by path: a red stroke attribute gives a Mirror, a black stroke in style gives a
            // Wall, and with both the attribute's red wins; red spelt in capitals and a path with
            // only a fill give nothing.
            Assert.Equal(new[] { typeof(Mirror), typeof(Wall), typeof(Mirror) }, entities.Select((e) => e.GetType()).ToArray());
        }

        [Fact]
        public void KdTreeReturnsTheClosestHitAheadOfTheRay()
        {
            // The three players are added out of order along y = 500.
            KdTree tree = KdTree.generate(Vector2.Zero, new Vector2(1000, 1000), 7, KdTree.VERTICAL);
            foreach (float x in new[] { 100f, 800f, 400f })
                tree.addEntity(new Player(new Vector2(x, 500), "P" + x, new ScoreData()));

            // From (300, 500) to the right, the player at x = 100 lies behind the ray and the one
            // at 800 is farther than the one at 400.
            RayIntersection hit = tree.getClosestIntersection(new Ray(new Vector2(300, 500), new Vector2(1, 0)));

            Assert.Equal("P400", ((Player)hit.IntersectingEntity).Id);
            // T is the distance to the near side of the circle: 400 - 13 - 300 = 87.
            Assert.Equal(87f, hit.T, 0.01f);
            // Straight up from (300, 300) passes no player.
            Assert.Null(tree.getClosestIntersection(new Ray(new Vector2(300, 300), new Vector2(0, -1))));
        }

        [Fact]
        public void PlayerIsHitOnlyByRaysFromOutsideTowardIt()
        {
            Player player = new Player(new Vector2(100, 100), "P", new ScoreData());

            RayIntersection hit = player.intersects(new Ray(new Vector2(0, 100), new Vector2(1, 0)));
            // A radius 13 circle at x = 100 is met 100 - 13 = 87 from the origin, with the normal
            // facing back along the ray.
            Assert.Equal(87f, hit.T, 0.01f);
            AssertNear(new Vector2(-1, 0), hit.Normal, 0.001f);
            // Pointing away from the player.
            Assert.Null(player.intersects(new Ray(new Vector2(0, 100), new Vector2(-1, 0))));
            // Running down x = 0, 100 units wide of the centre.
            Assert.Null(player.intersects(new Ray(new Vector2(0, 100), new Vector2(0, 1))));
            // Starting at (105, 100), inside the circle, gives no hit even though the ray runs
            // toward the far side.
            Assert.Null(player.intersects(new Ray(new Vector2(105, 100), new Vector2(1, 0))));
        }
    }
}
