using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace MirrorMatch
{
    /// <summary>
    /// An InGameController describes a way to select actions for a Player.
    /// This is in the abstract, so it could be a keyboard controller (WASD + mouse),
    /// a controller controller (PS3/Xbox), an AI model, or anything else.
    /// </summary>
    /// <remarks>To move in a direction, use the Move(dir) methods.</remarks>
    abstract class InGameController
    {
        /// <summary>
        /// Should this controller have the player move up?
        /// </summary>
        /// <returns>Whether to move upward</returns>
        public abstract bool MoveUp();

        /// <summary>
        /// Should this controller have the player move down?
        /// </summary>
        /// <returns>Whether to move downward</returns>
        public abstract bool MoveDown();

        /// <summary>
        /// Should this controller have the player move left?
        /// </summary>
        /// <returns>Whether to move left</returns>
        public abstract bool MoveLeft();

        /// <summary>
        /// Should this controller have the player move right?
        /// </summary>
        /// <returns>Whether to move right</returns>
        public abstract bool MoveRight();

        /// <summary>
        /// Should this controller have the player fire their laser?
        /// NOTE: This action occurs whether the player is in primary
        /// or secondary fire mode.  Controllers need not differentiate
        /// between the two.
        /// </summary>
        /// <returns>Whether to attempt to fire a laser</returns>
        public abstract bool Fire();

        /// <summary>
        /// Calculate the normalized direction in which the player should be aiming.
        /// </summary>
        /// <param name="position">The player's world-space position.</param>
        /// <returns>A normalized direction in which to aim</returns>
        public abstract Vector2 AimDirection(Vector2 position);
    }

    /// <summary>
    /// A keyboard/mouse-based implementaiton of InGameController
    /// </summary>
    class HumanPcController : InGameController
    {
        /// <summary>
        /// Each call polls the keyboard afresh, so the answer reflects the moment of the call
        /// rather than a per-frame snapshot.
        /// </summary>
        public override bool MoveUp() { return Keyboard.GetState().IsKeyDown(Keys.W); }
        public override bool MoveDown() { return Keyboard.GetState().IsKeyDown(Keys.S); }
        public override bool MoveLeft() { return Keyboard.GetState().IsKeyDown(Keys.A); }
        public override bool MoveRight() { return Keyboard.GetState().IsKeyDown(Keys.D); }
        /// <summary>
        /// True on every call while the button is held, not only on the frame it is pressed.
        /// </summary>
        public override bool Fire() { return Mouse.GetState().LeftButton == ButtonState.Pressed; }
        /// <summary>
        /// Mouse coordinates are in window pixels, while position is in level units. Dividing by
        /// ScalingFactor converts the pixels, for example mouse X 400 at factor 0.8 gives 500. The
        /// result is zero when the cursor sits on the player.
        /// </summary>
        public override Vector2 AimDirection(Vector2 position)
        {
            // occurs in scale-free space
            Vector2 aimVect = new Vector2{
                X = (Mouse.GetState().X / MirrorMatch.ScalingFactor) - position.X,
                Y = (Mouse.GetState().Y / MirrorMatch.ScalingFactor) - position.Y
            };

            return aimVect;
        }
    }
}
