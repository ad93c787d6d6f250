/*
 * Holds one shared 2D camera as static state. Update picks a target point: the editor cursor or
 * position, or else the player clamped to the map. It then eases position and zoom toward that
 * target and derives the screen's top-left offset. The visible-area queries, the scroll fraction
 * and the matrices all read cameraPosition and cameraScale, so they reflect the latest Update.
 */
using System;
using Microsoft.Xna.Framework;

namespace Coral
{
    static class Camera
    {
        static public bool inWater = false;
        /// <summary>
        /// Applied only in the two matrix methods; the visibility math works in the fixed 1920 by
        /// 1080 space.
        /// </summary>
        static public float viewportScale = 1;
        static public float cameraScale = 1;
        /// <summary>
        /// Top-left of the screen in world units multiplied by cameraScale, so dividing by
        /// cameraScale gives world coordinates.
        /// </summary>
        static public Vector2 cameraPosition = new Vector2(0);
        static public Vector2 cameraCenter = Vector2.Zero;
        static public float targetCameraScale = 1;
        /// <summary>
        /// A 1536 by 864 box centred in 1920 by 1080: left is 960 - 768 = 192 and top is 540 - 432
        /// = 108.
        /// </summary>
        static public Rectangle titleArea = new Rectangle(
            960 - 1536 / 2,
            540 - 864 / 2, 
            1536, 864);
        /// <summary>
        /// While true, the next Update snaps straight to the target instead of easing, then clears
        /// the flag.
        /// </summary>
        static public bool firstFrame = true;
        static public Vector2 screenSize = new Vector2(0,0);
        static public int screenWidth = 1920;
        static public int screenHeight = 1080;
        /// <summary>
        /// The eased world point the screen centres on, unlike cameraPosition, which is the scaled
        /// top-left corner.
        /// </summary>
        static public Vector2 integCameraPosition = new Vector2(0);
        static public Vector2 velocityCameraPosition = new Vector2(0);
        static public float velocityCameraScale = 0;

        /// <summary>
        /// Scratch buffers indexed 0 = X, 1 = Y, 2 = scale, refilled from the fields on every
        /// Update so one loop can ease all three.
        /// </summary>
        static public float[] value = new float[3];
        static public float[] target = new float[3];
        static public float[] velocity = new float[3];
        static public float[] accell = new float[3];

        static public bool EveryPlayerDead()
        {
            // Always returns false.
            return false;
        }

        static public void Update()
        {
            Vector2 cameraTarget = new Vector2(0);
            int mapWidth = World.tileSize * World.width;
            int mapHeight = World.tileSize * World.height;

            if (Global.editorMode)
            {
                if (Global.mouseMode)
                    cameraTarget = Editor.cameraPosition;
                else
                    cameraTarget = Editor.position;
            }
            else
            {
                cameraTarget = World.player.position;

                // Clamping to 0..mapWidth-1 stops the camera centring past the map; with tileSize
                // 32 and width 100, X caps at 3199.
                if (cameraTarget.X < 0)
                    cameraTarget.X = 0;
                if (cameraTarget.X >= mapWidth)
                    cameraTarget.X = mapWidth - 1;
                if (cameraTarget.Y < 0)
                    cameraTarget.Y = 0;
                if (cameraTarget.Y >= mapHeight)
                    cameraTarget.Y = mapHeight - 1;
                // Play mode forces zoom 1; in editor mode targetCameraScale keeps whatever value
                // it already has.
                targetCameraScale = 1;
            }

            if (firstFrame)
            {
                firstFrame = false;
                integCameraPosition = cameraTarget;
                cameraScale = targetCameraScale;
            }
            value[0] = integCameraPosition.X;
            value[1] = integCameraPosition.Y;
            value[2] = cameraScale;
            target[0] = cameraTarget.X;
            target[1] = cameraTarget.Y;
            target[2] = targetCameraScale;
            velocity[0] = velocityCameraPosition.X;
            velocity[1] = velocityCameraPosition.Y;
            velocity[2] = velocityCameraScale;
            accell[0] = 600;
            accell[1] = 600;
            // Position and scale use different gains, so zoom converges more slowly than panning.
            accell[2] = 100;

            // Integrate towards target
            for (int i = 0; i < 3; i++)
            {
                // Each step adds range * accell * moveAmount squared. For example, with moveAmount
                // 0.01 and accell 600, X moves 6% of the remaining gap per frame.
                if (value[i] != target[i])
                {
                    float range = target[i] - value[i];
                    // The snap test uses last frame's velocity, so once the remaining gap is no
                    // larger than last frame's step, the value lands exactly on target.
                    if (Math.Abs(range) <= Math.Abs(velocity[i] * Global.moveAmount))
                        value[i] = target[i];
                    else
                    {
                        velocity[i] = range * accell[i] * Global.moveAmount;
                        value[i] += velocity[i] * Global.moveAmount;
                    }
                }
            }
            velocityCameraPosition.X = velocity[0];
            velocityCameraPosition.Y = velocity[1];
            velocityCameraScale = velocity[2];
            integCameraPosition.X = value[0];
            integCameraPosition.Y = value[1];
            cameraScale = value[2];

            // Turns the eased centre into a top-left offset in scaled pixels; centre 1000 at scale
            // 1 gives X = 1000 - 960 = 40.
            cameraPosition.X = value[0] * value[2] - screenWidth / 2;
            cameraPosition.Y = value[1] * value[2] - screenHeight / 2;

            if (Global.editorMode)
            {
                // In the editor the view may pass one tile beyond the top and left edges and one
                // tile beyond the bottom and right edges.
                if (cameraPosition.Y < -World.tileSize)
                    cameraPosition.Y = -World.tileSize;
                float range = (World.height + 1) * World.tileSize * cameraScale - screenHeight;
                if (cameraPosition.Y >= range)
                    cameraPosition.Y = range - 1;

                if (cameraPosition.X < -World.tileSize)
                    cameraPosition.X = -World.tileSize;
                range = (World.width + 1) * World.tileSize * cameraScale - screenWidth;
                if (cameraPosition.X > range)
                    cameraPosition.X = range;
            }

            // Recomputed after the editor clamp, so it can differ from integCameraPosition
            // whenever clamping moved the view.
            cameraCenter = (cameraPosition + new Vector2(screenWidth,screenHeight) / 2) / cameraScale;
        }

        static public void GetVisibleMap(out int x1, out int y1, out int x2, out int y2)
        {
            // Converts the screen corners to tile indices, padded by one tile on each side; the
            // results are not clamped to the map bounds.
            x1 = (int)(cameraPosition.X / cameraScale) / World.tileSize - 1;
            y1 = (int)(cameraPosition.Y / cameraScale) / World.tileSize - 1;
            x2 = (int)((cameraPosition.X + screenWidth) / cameraScale) / World.tileSize + 1;
            y2 = (int)((cameraPosition.Y + screenHeight) / cameraScale) / World.tileSize + 1;

        }

        static public void GetVisibleRectangle(out Vector2 point1, out Vector2 point2)
        {
            point1 = Vector2.Zero;
            point2 = Vector2.Zero;
            // Same corners as GetVisibleMap, but in unrounded world units.
            point1.X = (cameraPosition.X) / cameraScale;
            point1.Y = (cameraPosition.Y) / cameraScale;
            point2.X = (cameraPosition.X + screenWidth) / cameraScale;
            point2.Y = (cameraPosition.Y + screenHeight) / cameraScale;
        }

        static public bool IsOnScreen(Vector2 position, float radius)
        {
            // The screen rectangle in world units grows by radius on every side, and the bounds
            // are inclusive, so objects overlapping an edge count as visible.
            float cameraX1 = cameraPosition.X / cameraScale - radius;
            float cameraY1 = cameraPosition.Y / cameraScale - radius;
            float cameraX2 = (cameraPosition.X + screenWidth) / cameraScale + radius;
            float cameraY2 = (cameraPosition.Y + screenHeight) / cameraScale + radius;
            if (position.X >= cameraX1 && position.X <= cameraX2 &&
                position.Y >= cameraY1 && position.Y <= cameraY2)
            {
                return true;
            }
            return false;
        }

        static public void GetScrollPosition(out float x, out float y)
        {
            // Top-left offset in world units, then divided below by the scrollable distance.
            x = cameraPosition.X / cameraScale;
            y = cameraPosition.Y / cameraScale;

            // Yields the fraction of the scroll range covered; the clamps below keep both results
            // within 0..1.
            x = x / (World.width * World.tileSize - screenWidth);
            y = y / (World.height * World.tileSize - screenHeight);

            if (x < 0)
                x = 0;
            if (y < 0)
                y = 0;

            if (x > 1)
                x = 1;
            if (y > 1)
                y = 1;
        }
        static public Matrix GetTransformationMatrix()
        {
            // The offset is truncated to whole pixels; the point is scaled first and then
            // translated, since cameraPosition is already in scaled units.
            int x = (int)(-cameraPosition.X * viewportScale);
            int y = (int)(-cameraPosition.Y * viewportScale);

            return
                Matrix.CreateScale(cameraScale * viewportScale, cameraScale * viewportScale, 1) *
                Matrix.CreateTranslation(new Vector3(x, y, 0));
        }

        static public Matrix GetViewportMatrix()
        {
            return Matrix.CreateScale(viewportScale, viewportScale, 1);
        }

    }
}
