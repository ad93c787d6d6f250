/*
 * Runs the in-game tile map editor. Each frame, Update reads gamepad, mouse and keyboard input and
 * moves a cursor over the world grid. It then either paints the tile properties chosen in a
 * property menu onto a brush-sized block of tiles, or draws and deletes grid-snapped line
 * segments. Draw and DrawHud render the cursor, the HUD rows, the optional minimap and the texture
 * or item picker grids from the same static fields that Update writes. Activate enters the mode,
 * Close saves and reprocesses the level on leaving, and helper actions shift the whole map,
 * flood-fill a region, reorder lines and export key and amulet positions to a text file.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.IO;

namespace Coral
{
    /// <summary>
    /// Holds all editor state in static fields, so Update, the Draw methods and the helpers
    /// communicate only through these fields and through World, Camera, Global and Tex.
    /// </summary>
    static class Editor
    {
        /// <summary>
        /// Current and previous gamepad states, both copied from the player each frame, so edge
        /// checks compare two consecutive frames.
        /// </summary>
        public static GamePadState gamePadState, lastGamePadState;
        /// <summary>
        /// Mouse states are polled by the editor itself; lastMouseState takes the old mouseState
        /// before the new poll, so clicks and scroll deltas are measured per Update call.
        /// </summary>
        public static MouseState mouseState, lastMouseState;
        /// <summary>
        /// Set by Activate so that the first Update after entering only refreshes the saved input
        /// states and returns.
        /// </summary>
        public static bool first;
        /// <summary>
        /// position is the cursor in world pixels; cameraPosition is the editor's camera target,
        /// copied from position outside mouse mode and panned with WASD inside it.
        /// </summary>
        public static Vector2 position, cameraPosition;
        /// <summary>
        /// drawx and drawy are the tile under the cursor, drawcx and drawcy the brush size in tiles
        /// (at least 1), grid the snapping step in pixels for line points, and selection the
        /// property menu row from 0 to 6.
        /// </summary>
        public static int drawx, drawy, drawcx, drawcy, grid, selection;
        /// <summary>
        /// Brush size requested by the DPad, kept as floats and clamped to at least 1 on each axis;
        /// drawcx and drawcy are truncated from it.
        /// </summary>
        public static Vector2 size;
        /// <summary>
        /// The values written into tiles by PaintTile and read back by EyedropTile, one for each
        /// paint channel; paintLine also switches Update between tile painting and line drawing
        /// when it is not None.
        /// </summary>
        public static Texture2D paintTexture;
        public static MapBlock paintBlock;
        public static MapBreak paintBreakable;
        public static TileBorder paintBorder;
        public static MapItem paintItem;
        public static MapTerrain paintTerrain;
        public static LineType paintLine;
        /// <summary>
        /// One flag per paint channel, indexed in the order of the HUD rows; PaintTile and
        /// EyedropTile only touch channels whose flag is true.
        /// </summary>
        public static bool[] paintActive;
        /// <summary>
        /// menuActive opens the property menu; the texture and item pickers are only reachable from
        /// it and are checked in Update only while menuActive is true.
        /// </summary>
        public static bool menuActive, textureMenuActive, itemMenuActive;
        /// <summary>
        /// Picker cursor column and row in the 16 by 16 grid; they wrap at both edges.
        /// </summary>
        public static int menux, menuy;
        /// <summary>
        /// Thumbstick hysteresis flags for the menu direction helpers: each one re-arms when the
        /// stick returns near centre, so a held stick yields one step and not one per frame.
        /// </summary>
        public static bool thumbUpEnable, thumbDownEnable, thumbLeftEnable, thumbRightEnable;
        /// <summary>
        /// Blocks painting and eyedropping; set every frame while the property menu is open and
        /// cleared only once A, B and both mouse buttons are all released.
        /// </summary>
        public static bool disablePaint;
        /// <summary>
        /// Index into World.line of the segment whose second point still follows the cursor, or -1
        /// when no line is being drawn.
        /// </summary>
        public static int drawingLine;
        public static bool showLines, showMap, showBlock;

        /// <summary>
        /// Picker grid size; menuy * menucx + menux turns a cell into a flat index, so with 16
        /// columns cell (3, 2) is index 35.
        /// </summary>
        public const int menucx = 16;
        public const int menucy = 16;

        /// <summary>
        /// Starts with a 1 by 1 brush, a 32-pixel line grid, every paint channel enabled, all menus
        /// closed and no line in progress.
        /// </summary>
        static Editor()
        {
            gamePadState = new GamePadState();
            lastGamePadState = new GamePadState();
            mouseState = new MouseState();
            lastMouseState = new MouseState();
            first = false;
            position = Vector2.Zero;
            cameraPosition = Vector2.Zero;
            drawx = 0;
            drawy = 0;
            drawcx = 1;
            drawcy = 1;
            grid = 32;
            selection = 0;
            size = new Vector2(1);
            paintTexture = null;
            paintBlock = MapBlock.No;
            paintBreakable = MapBreak.No;
            paintBorder = TileBorder.None;
            paintItem = MapItem.None;
            paintTerrain = MapTerrain.None;
            paintLine = LineType.None;
            paintActive = new bool[6];
            for (int a = 0; a < 6; a++)
            {
                paintActive[a] = true;
            }
            menuActive = false;
            textureMenuActive = false;
            itemMenuActive = false;
            menux = 0;
            menuy = 0;
            thumbUpEnable = false;
            thumbDownEnable = false;
            thumbLeftEnable = false;
            thumbRightEnable = false;
            disablePaint = false;
            drawingLine = -1;
            showLines = false;
            showMap = false;
            showBlock = false;
        }

        /// <summary>
        /// Draws the world-space cursor; it has to run inside the world sprite batch because its
        /// coordinates are in world pixels.
        /// </summary>
        public static void Draw()
        {
            int a, b;
            Vector2 p;

            // Top-left pixel of the brush: the brush is centred on drawx with the extra column
            // going left on even widths, so drawx 10 with width 4 starts at tile 8.
            a = (drawx - drawcx / 2) * World.tileSize;
            b = (drawy - drawcy / 2) * World.tileSize;
            if (Editor.paintLine == LineType.None)
            {
                // The first 64 by 64 frame of the selector texture is stretched over the whole
                // brush rectangle.
                Global.spriteBatch.Draw(Tex.selector, new Rectangle(a, b, drawcx * World.tileSize, drawcy * World.tileSize), new Rectangle(0, 0, 64, 64), Color.White, 0.0f, new Vector2(0.0f), SpriteEffects.None, 0.0f);
            }
            else
            {
                // In line mode a single marker, using the selector's second 64-pixel frame and a
                // 32,32 origin, is centred on the snapped grid point where the next line point
                // would go.
                p = Editor.GetGridPosition();
                Global.spriteBatch.Draw(Tex.selector, new Rectangle((int)p.X, (int)p.Y, 64, 64), new Rectangle(64, 0, 64, 64), Color.White, 0.0f, new Vector2(32, 32), SpriteEffects.None, 0.0f);
            }
            // The target marker is always centred on the unsnapped cursor position, in both modes.
            Global.spriteBatch.Draw(Tex.target, new Rectangle((int)position.X, (int)position.Y, 64, 64), null, Color.White, 0.0f, new Vector2(32), SpriteEffects.None, 0.0f);
        }

        /// <summary>
        /// Reads input once per frame and, depending on which menu is open, edits the map, moves
        /// the texture or item picker, or changes the property menu selection and values. Must run
        /// before Draw and DrawHud in the same frame so they show the updated state.
        /// </summary>
        public static void Update(Player aplayer)
        {
            int a, gx, gy, ax;
            float atrigger, speed, mousescroll;
            Line line;
            Player player;
            Vector2 gridPoint;

            player = aplayer;
            // Gamepad states come from the player's own tracking, so the editor's edge checks
            // depend on the player having refreshed them this frame.
            lastGamePadState = player.lastGamePadState;
            gamePadState = player.gamePadState;
            lastMouseState = mouseState;
            mouseState = Mouse.GetState();

            // The frame right after Activate does nothing beyond refreshing the input states, so
            // the next frame's edge checks compare against a real previous state.
            if (Editor.first)
            {
                Editor.first = false;
                return;
            }

            if (Global.mouseMode == false)
            {
                // Outside mouse mode the camera target follows the cursor; in mouse mode it is
                // left alone here and only moved by WASD further down.
                Editor.cameraPosition = Editor.position;
            }

            if (Editor.menuActive == false)
            {
                atrigger = gamePadState.Triggers.Left;
                // Move speed in pixels per second: 400 with the trigger released, rising with the
                // square of the trigger to 3400 at full pull, the same as holding LeftShift. Half
                // a pull gives 400 + 0.25 * 3000 = 1150.
                speed = 400.0f + atrigger * atrigger * 3000.0f;
                if (Global.keyboardState.IsKeyDown(Keys.LeftShift) == true)
                {
                    speed = 3400.0f;
                }
                // moveAmount scales the per-second speed to this frame's step.
                speed = speed * Global.moveAmount;
                // The stick's Y is negated because stick-up is positive while world Y grows
                // downward.
                Editor.position += gamePadState.ThumbSticks.Left * new Vector2(speed, -speed);
                if (Global.keyboardState.IsKeyDown(Keys.Up) == true)
                {
                    Editor.position.Y -= speed;
                }
                if (Global.keyboardState.IsKeyDown(Keys.Down) == true)
                {
                    Editor.position.Y += speed;
                }
                if (Global.keyboardState.IsKeyDown(Keys.Left) == true)
                {
                    Editor.position.X -= speed;
                }
                if (Global.keyboardState.IsKeyDown(Keys.Right) == true)
                {
                    Editor.position.X += speed;
                }

                // Any mouse movement switches to mouse mode and a stick pushed past half
                // deflection (0.5 squared is 0.25) switches back, so the last device used drives
                // the cursor.
                if (mouseState.X != lastMouseState.X || mouseState.Y != lastMouseState.Y)
                {
                    Global.mouseMode = true;
                }
                if (gamePadState.ThumbSticks.Left.LengthSquared() > 0.25f)
                {
                    Global.mouseMode = false;
                }

                if (Global.mouseMode == true)
                {
                    // Maps the mouse from screen to world pixels: with the mouse at (640, 360),
                    // viewportScale 1, cameraPosition at the origin and cameraScale 0.5, the
                    // cursor lands on (1280, 720). This replaces any stick or arrow-key movement
                    // made above this frame.
                    Editor.position = (Camera.cameraPosition + new Vector2(mouseState.X, mouseState.Y) / Camera.viewportScale) / Camera.cameraScale;
                }


                // Keeps the cursor inside the map. The upper bound is inclusive, so drawx or drawy
                // can equal World.width or World.height, one past the last tile; the tile methods
                // and FillMap bounds-check for that.
                if (Editor.position.X < 0)
                {
                    Editor.position.X = 0;
                }
                if (Editor.position.Y < 0)
                {
                    Editor.position.Y = 0;
                }
                if (Editor.position.X >= World.width * World.tileSize)
                {
                    Editor.position.X = World.width * World.tileSize;
                }
                if (Editor.position.Y >= World.height * World.tileSize)
                {
                    Editor.position.Y = World.height * World.tileSize;
                }

                Editor.drawx = (int)(Editor.position.X / World.tileSize);
                Editor.drawy = (int)(Editor.position.Y / World.tileSize);

                // size is clamped further down the method, but this keeps the brush at least one
                // tile wide for the paint loops in between.
                Editor.drawcx = (int)Editor.size.X;
                Editor.drawcy = (int)Editor.size.Y;
                if (Editor.drawcx < 1)
                {
                    Editor.drawcx = 1;
                }
                if (Editor.drawcy < 1)
                {
                    Editor.drawcy = 1;
                }

                // Start uses a press edge so holding it does not reopen anything; returning right
                // after Close stops the rest of this frame from editing a level that has just been
                // saved and processed.
                if (Global.KeyPressed(Keys.E) == true ||
                    Editor.gamePadState.Buttons.Start == ButtonState.Pressed &&
                    Editor.lastGamePadState.Buttons.Start == ButtonState.Released)
                {
                    // Close editor
                    Editor.Close();
                    return;
                }

                // Scroll wheel change since the last frame; each unit zooms by 0.05 times
                // moveAmount.
                mousescroll = mouseState.ScrollWheelValue - lastMouseState.ScrollWheelValue;

                // Zoom target from the right stick, the scroll wheel and PageUp/PageDown, clamped
                // to the range 0.4 to 1.0.
                Camera.targetCameraScale += Editor.gamePadState.ThumbSticks.Right.Y * Global.moveAmount;
                Camera.targetCameraScale += mousescroll * Global.moveAmount * 0.05f;
                if (Global.keyboardState.IsKeyDown(Keys.PageDown) == true)
                {
                    Camera.targetCameraScale -= Global.moveAmount;
                }
                if (Global.keyboardState.IsKeyDown(Keys.PageUp) == true)
                {
                    Camera.targetCameraScale += Global.moveAmount;
                }
                if (Camera.targetCameraScale < 0.4f)
                {
                    Camera.targetCameraScale = 0.4f;
                }
                if (Camera.targetCameraScale > 1.0f)
                {
                    Camera.targetCameraScale = 1.0f;
                }

                // Line mode: clicks place and remove line endpoints instead of painting tiles.
                if (Editor.paintLine != LineType.None)
                {
                    // First click creates a line with both points on the snapped cursor, and a
                    // second click fixes point2 and ends it. This is edge-triggered, unlike
                    // painting, so one press places one point.
                    if (Editor.gamePadState.Buttons.A == ButtonState.Pressed &&
                        Editor.lastGamePadState.Buttons.A == ButtonState.Released ||
                        mouseState.LeftButton == ButtonState.Pressed && lastMouseState.LeftButton == ButtonState.Released)
                    {
                        if (Editor.drawingLine == -1)
                        {
                            // When no line is returned, nothing is started and drawingLine stays
                            // -1.
                            World.CreateLine(out line);
                            if (line != null)
                            {
                                Editor.drawingLine = line.index;
                                line.type = Editor.paintLine;
                                line.point1 = Editor.GetGridPosition();
                                line.point2 = Editor.GetGridPosition();
                            }
                        }
                        else
                        {
                            line = World.line[Editor.drawingLine];
                            line.point2 = Editor.GetGridPosition();
                            line.Calc();
                            Editor.drawingLine = -1;
                        }
                        // The line lookup is rebuilt after every start or finish so it matches the
                        // changed line list.
                        World.BuildLineLookup();
                    }

                    // B or right click either cancels the line in progress by deactivating it, or
                    // deactivates the first active line with an endpoint exactly on the snapped
                    // cursor. The break limits this to one line per click.
                    if (Editor.gamePadState.Buttons.B == ButtonState.Pressed &&
                        Editor.lastGamePadState.Buttons.B == ButtonState.Released ||
                        mouseState.RightButton == ButtonState.Pressed && lastMouseState.RightButton == ButtonState.Released)
                    {
                        if (Editor.drawingLine != -1)
                        {
                            line = World.line[Editor.drawingLine];
                            line.active = false;
                            Editor.drawingLine = -1;
                        }
                        else
                        {
                            gridPoint = Editor.GetGridPosition();
                            for (a = 0; a < World.numLine; a++)
                            {
                                line = World.line[a];
                                if (line.active == true)
                                {
                                    if (line.point1 == gridPoint || line.point2 == gridPoint)
                                    {
                                        line.active = false;
                                        break;
                                    }
                                }
                            }
                        }
                        World.BuildLineLookup();
                    }
                    // While a line is in progress, its free end tracks the cursor every frame and
                    // Calc is rerun so the line stays current as it moves.
                    if (Editor.drawingLine != -1)
                    {
                        line = World.line[Editor.drawingLine];
                        line.point2 = Editor.GetGridPosition();
                        line.Calc();
                    }
                }
                else
                {
                    // Tile painting repeats every frame while A or the left button is held, so
                    // dragging paints a trail; disablePaint keeps the click that closed the menu
                    // from painting.
                    if (Editor.gamePadState.Buttons.A == ButtonState.Pressed ||
                        mouseState.LeftButton == ButtonState.Pressed)
                    {
                        if (Editor.disablePaint == false)
                        {
                            // Walks every tile of the brush, centred as in Draw, writing the
                            // active channels and then clearing the tile's broken and activated
                            // flags.
                            gy = 0;
                            while (gy < Editor.drawcy)
                            {
                                gx = 0;
                                while (gx < Editor.drawcx)
                                {
                                    Editor.PaintTile(Editor.drawx - Editor.drawcx / 2 + gx,
                                                     Editor.drawy - Editor.drawcy / 2 + gy);
                                    Editor.ResetTile(Editor.drawx - Editor.drawcx / 2 + gx,
                                                     Editor.drawy - Editor.drawcy / 2 + gy);
                                    gx++;
                                }
                                gy++;
                            }
                        }
                    }
                    // Eyedropping reads only the centre tile under the cursor, not the whole
                    // brush.
                    if (Editor.gamePadState.Buttons.B == ButtonState.Pressed ||
                        mouseState.RightButton == ButtonState.Pressed)
                    {
                        if (Editor.disablePaint == false)
                        {
                            Editor.EyedropTile(Editor.drawx, Editor.drawy);
                        }
                    }

                }

                // X opens the property menu; painting is then blocked until all buttons are
                // released after it closes.
                if (Editor.gamePadState.Buttons.X == ButtonState.Pressed &&
                    Editor.lastGamePadState.Buttons.X == ButtonState.Released ||
                    Global.KeyPressed(Keys.X) == true)
                {
                    Editor.menuActive = true;
                }

                // Y held resets the broken and activated flags across the brush without painting
                // anything.
                if (Editor.gamePadState.Buttons.Y == ButtonState.Pressed)
                {
                    gy = 0;
                    while (gy < Editor.drawcy)
                    {
                        gx = 0;
                        while (gx < Editor.drawcx)
                        {
                            Editor.ResetTile(Editor.drawx - Editor.drawcx / 2 + gx,
                                             Editor.drawy - Editor.drawcy / 2 + gy);
                            gx++;
                        }
                        gy++;
                    }
                }


                // With LeftShoulder held the DPad shifts the whole map one tile in the pressed
                // direction; without it the DPad grows or shrinks the brush. DPad Up passes dy 1,
                // which moves the contents up one row.
                if (Editor.gamePadState.Buttons.LeftShoulder == ButtonState.Pressed)
                {
                    if (Editor.gamePadState.DPad.Up == ButtonState.Pressed &&
                        Editor.lastGamePadState.DPad.Up == ButtonState.Released)
                    {
                        ShiftMap(0, 1);
                    }
                    if (Editor.gamePadState.DPad.Down == ButtonState.Pressed &&
                        Editor.lastGamePadState.DPad.Down == ButtonState.Released)
                    {
                        ShiftMap(0, -1);
                    }
                    if (Editor.gamePadState.DPad.Left == ButtonState.Pressed &&
                        Editor.lastGamePadState.DPad.Left == ButtonState.Released)
                    {
                        ShiftMap(1, 0);
                    }
                    if (Editor.gamePadState.DPad.Right == ButtonState.Pressed &&
                        Editor.lastGamePadState.DPad.Right == ButtonState.Released)
                    {
                        ShiftMap(-1, 0);
                    }
                }
                else
                {
                    if (Editor.gamePadState.DPad.Up == ButtonState.Pressed && Editor.lastGamePadState.DPad.Up == ButtonState.Released)
                    {
                        Editor.size.Y += 1.0f;
                    }
                    if (Editor.gamePadState.DPad.Down == ButtonState.Pressed && Editor.lastGamePadState.DPad.Down == ButtonState.Released)
                    {
                        Editor.size.Y -= 1.0f;
                    }
                    if (Editor.gamePadState.DPad.Left == ButtonState.Pressed && Editor.lastGamePadState.DPad.Left == ButtonState.Released)
                    {
                        Editor.size.X -= 1.0f;
                    }
                    if (Editor.gamePadState.DPad.Right == ButtonState.Pressed && Editor.lastGamePadState.DPad.Right == ButtonState.Released)
                    {
                        Editor.size.X += 1.0f;
                    }
                }


                // No upper limit is applied to the brush; only the 1-tile minimum is enforced.
                if (Editor.size.X < 1.0f)
                {
                    Editor.size.X = 1.0f;
                }
                if (Editor.size.Y < 1.0f)
                {
                    Editor.size.Y = 1.0f;
                }

                // Painting is re-enabled only once every paint and eyedrop input is up at the same
                // time.
                if (Editor.gamePadState.Buttons.A == ButtonState.Released)
                {
                    if (Editor.gamePadState.Buttons.B == ButtonState.Released &&
                        mouseState.LeftButton == ButtonState.Released &&
                        mouseState.RightButton == ButtonState.Released)
                    {
                        Editor.disablePaint = false;
                    }
                }

                if (Global.KeyPressed(Keys.T) == true)
                {
                    Global.showTerrain = !Global.showTerrain;
                }
                if (Global.KeyPressed(Keys.L) == true)
                {
                    Editor.showLines = !Editor.showLines;
                }
                if (Global.KeyPressed(Keys.B) == true)
                {
                    Editor.showBlock = !Editor.showBlock;
                }

                // The minimap shows only while M is held, unlike the toggles above.
                if (Global.keyboardState.IsKeyDown(Keys.M) == true)
                {
                    Editor.showMap = true;
                }
                else
                {
                    Editor.showMap = false;
                }

                if (Global.KeyPressed(Keys.I) == true)
                {
                    Editor.FillMap();
                }
                if (Global.KeyPressed(Keys.P) == true)
                {
                    Editor.SortLines();
                }
                if (Global.KeyPressed(Keys.U) == true)
                {
                    Editor.ExportWaypoints();
                }

                // Keys 1 to 6 switch paint channels 0 to 5 in the order of the HUD rows: texture,
                // border, block, breakable, item, terrain.
                if (Global.KeyPressed(Keys.D1) == true)
                {
                    Editor.paintActive[0] = !Editor.paintActive[0];
                }
                if (Global.KeyPressed(Keys.D2) == true)
                {
                    Editor.paintActive[1] = !Editor.paintActive[1];
                }
                if (Global.KeyPressed(Keys.D3) == true)
                {
                    Editor.paintActive[2] = !Editor.paintActive[2];
                }
                if (Global.KeyPressed(Keys.D4) == true)
                {
                    Editor.paintActive[3] = !Editor.paintActive[3];
                }
                if (Global.KeyPressed(Keys.D5) == true)
                {
                    Editor.paintActive[4] = !Editor.paintActive[4];
                }
                if (Global.KeyPressed(Keys.D6) == true)
                {
                    Editor.paintActive[5] = !Editor.paintActive[5];
                }

                // In mouse mode WASD pans the camera target at a fixed 2000 pixels per second,
                // while the mouse itself positions the cursor.
                if (Global.mouseMode == true)
                {
                    speed = 2000.0f;
                    if (Global.keyboardState.IsKeyDown(Keys.A) == true)
                    {
                        Editor.cameraPosition.X -= Global.moveAmount * speed;
                    }
                    if (Global.keyboardState.IsKeyDown(Keys.D) == true)
                    {
                        Editor.cameraPosition.X += Global.moveAmount * speed;
                    }
                    if (Global.keyboardState.IsKeyDown(Keys.W) == true)
                    {
                        Editor.cameraPosition.Y -= Global.moveAmount * speed;
                    }
                    if (Global.keyboardState.IsKeyDown(Keys.S) == true)
                    {
                        Editor.cameraPosition.Y += Global.moveAmount * speed;
                    }
                }
            }
            else if (Editor.textureMenuActive == true)
            {
                if (Editor.UpPressed() == true)
                {
                    Editor.menuy--;
                    if (Editor.menuy < 0)
                    {
                        Editor.menuy = Editor.menucy - 1;
                    }
                }
                if (Editor.DownPressed() == true)
                {
                    Editor.menuy++;
                    if (Editor.menuy > Editor.menucy - 1)
                    {
                        Editor.menuy = 0;
                    }
                }
                if (Editor.LeftPressed() == true)
                {
                    Editor.menux--;
                    if (Editor.menux < 0)
                    {
                        Editor.menux = Editor.menucx - 1;
                    }
                }
                if (Editor.RightPressed() == true)
                {
                    Editor.menux++;
                    if (Editor.menux > Editor.menucx - 1)
                    {
                        Editor.menux = 0;
                    }
                }
                // A or left click takes the highlighted texture and closes both menus; B or right
                // click takes it too but returns to the property menu.
                if (Editor.NextPressed() == true)
                {
                    Editor.paintTexture = Tex.textureArray[Editor.menuy * Editor.menucx + Editor.menux];
                    Editor.textureMenuActive = false;
                    Editor.menuActive = false;
                }
                if (Editor.BackPressed() == true)
                {
                    Editor.paintTexture = Tex.textureArray[Editor.menuy * Editor.menucx + Editor.menux];
                    Editor.textureMenuActive = false;
                }
            }
            else if (Editor.itemMenuActive == true)
            {
                if (Editor.UpPressed() == true)
                {
                    Editor.menuy--;
                    if (Editor.menuy < 0)
                    {
                        Editor.menuy = Editor.menucy - 1;
                    }
                }
                if (Editor.DownPressed() == true)
                {
                    Editor.menuy++;
                    if (Editor.menuy > Editor.menucy - 1)
                    {
                        Editor.menuy = 0;
                    }
                }
                if (Editor.LeftPressed() == true)
                {
                    Editor.menux--;
                    if (Editor.menux < 0)
                    {
                        Editor.menux = Editor.menucx - 1;
                    }
                }
                if (Editor.RightPressed() == true)
                {
                    Editor.menux++;
                    if (Editor.menux > Editor.menucx - 1)
                    {
                        Editor.menux = 0;
                    }
                }
                if (Editor.NextPressed() == true)
                {
                    // With menux 3 and menuy 1 this picks item 16 + 3 + 1 = 20. Cells at or past
                    // End give None.
                    Editor.paintItem = (MapItem)(Editor.menuy * Editor.menucx + Editor.menux + 1);
                    if (Editor.paintItem >= MapItem.End)
                    {
                        Editor.paintItem = MapItem.None;
                    }
                    Editor.itemMenuActive = false;
                    Editor.menuActive = false;
                }
                if (Editor.BackPressed() == true)
                {
                    Editor.paintItem = (MapItem)(Editor.menuy * Editor.menucx + Editor.menux + 1);
                    if (Editor.paintItem >= MapItem.End)
                    {
                        Editor.paintItem = MapItem.None;
                    }
                    Editor.itemMenuActive = false;
                }
            }
            else
            {
                // Set every frame the property menu is open so that the closing click, still held
                // on the next frame, does not paint.
                Editor.disablePaint = true;

                // Confirming on the texture row (0) or the item row (4) opens the matching picker
                // with its highlight on the current value; any other row closes the menu.
                if (Editor.NextPressed() == true)
                {
                    if (Editor.selection == 0)
                    {
                        ax = Tex.GetTextureIndex(Editor.paintTexture);
                        // Converts a flat index into a grid cell; texture index 37 gives column 5,
                        // row 2.
                        Editor.menux = ax % 16;
                        Editor.menuy = ax / 16;
                        Editor.textureMenuActive = true;
                    }
                    else if (Editor.selection == 4)
                    {
                        ax = (int)Editor.paintItem - 1;
                        Editor.menux = ax % 16;
                        Editor.menuy = ax / 16;
                        Editor.itemMenuActive = true;
                    }
                    else
                    {
                        Editor.menuActive = false;
                    }
                }

                if (Editor.MiddlePressed() == true)
                {
                    // Middle click or Y flips the enable flag of the selected channel.
                    Editor.paintActive[Editor.selection] = !Editor.paintActive[Editor.selection];
                }

                if (Editor.BackPressed() == true)
                {
                    Editor.menuActive = false;
                }

                // Up and Down cycle the selected row through 0 to 6, wrapping at both ends.
                if (Editor.UpPressed() == true)
                {
                    Editor.selection--;
                    if (Editor.selection < 0)
                    {
                        Editor.selection = 6;
                    }
                }
                if (Editor.DownPressed() == true)
                {
                    Editor.selection++;
                    if (Editor.selection > 6)
                    {
                        Editor.selection = 0;
                    }
                }
                // Left steps the selected row's value back. Textures wrap to the last loaded
                // texture; each enum wraps to its last named value when the decrement reaches 0.
                if (Editor.LeftPressed() == true)
                {
                    if (Editor.selection == 0)
                    {
                        ax = Tex.GetTextureIndex(Editor.paintTexture);
                        ax--;
                        if (ax < 0)
                        {
                            ax = Tex.numTexture - 1;
                        }
                        Editor.paintTexture = Tex.textureArray[ax];
                    }
                    if (Editor.selection == 1)
                    {
                        Editor.paintBorder--;
                        if (Editor.paintBorder == 0)
                        {
                            Editor.paintBorder = TileBorder.ShadeVine;
                        }
                    }
                    if (Editor.selection == 2)
                    {
                        Editor.paintBlock--;
                        if (Editor.paintBlock == 0)
                        {
                            Editor.paintBlock = MapBlock.Bevel;
                        }
                    }
                    if (Editor.selection == 3)
                    {
                        Editor.paintBreakable--;
                        if (Editor.paintBreakable == 0)
                        {
                            Editor.paintBreakable = MapBreak.Dirt;
                        }
                    }
                    if (Editor.selection == 4)
                    {
                        Editor.paintItem--;
                        if (Editor.paintItem == 0)
                        {
                            Editor.paintItem = MapItem.MoverVert;
                        }
                    }
                    if (Editor.selection == 5)
                    {
                        Editor.paintTerrain--;
                        if (Editor.paintTerrain == 0)
                        {
                            Editor.paintTerrain = MapTerrain.Sand;
                        }
                    }
                    if (Editor.selection == 6)
                    {
                        Editor.paintLine--;
                        if (Editor.paintLine == 0)
                        {
                            Editor.paintLine = LineType.DirtWall;
                        }
                    }
                }
                // Right steps the value forward. Textures wrap to index 0, and each enum wraps to
                // None or No when it reaches its End marker.
                if (Editor.RightPressed() == true)
                {
                    if (Editor.selection == 0)
                    {
                        ax = Tex.GetTextureIndex(Editor.paintTexture);
                        ax++;
                        if (ax >= Tex.numTexture)
                        {
                            ax = 0;
                        }
                        Editor.paintTexture = Tex.textureArray[ax];
                    }
                    if (Editor.selection == 1)
                    {
                        Editor.paintBorder++;
                        if (Editor.paintBorder == TileBorder.End)
                        {
                            Editor.paintBorder = TileBorder.None;
                        }
                    }
                    if (Editor.selection == 2)
                    {
                        Editor.paintBlock++;
                        if (Editor.paintBlock == MapBlock.End)
                        {
                            Editor.paintBlock = MapBlock.No;
                        }
                    }
                    if (Editor.selection == 3)
                    {
                        Editor.paintBreakable++;
                        if (Editor.paintBreakable == MapBreak.End)
                        {
                            Editor.paintBreakable = MapBreak.No;
                        }
                    }
                    if (Editor.selection == 4)
                    {
                        Editor.paintItem++;
                        if (Editor.paintItem == MapItem.End)
                        {
                            Editor.paintItem = MapItem.None;
                        }
                    }
                    if (Editor.selection == 5)
                    {
                        Editor.paintTerrain++;
                        if (Editor.paintTerrain == MapTerrain.End)
                        {
                            Editor.paintTerrain = MapTerrain.None;
                        }
                    }
                    if (Editor.selection == 6)
                    {
                        Editor.paintLine++;
                        if (Editor.paintLine == LineType.End)
                        {
                            Editor.paintLine = LineType.None;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Confirm input: true only on the frame A or the left button goes from released to
        /// pressed.
        /// </summary>
        public static bool NextPressed()
        {
            if (Editor.gamePadState.Buttons.A == ButtonState.Pressed &&
                Editor.lastGamePadState.Buttons.A == ButtonState.Released)
            {
                return true;
            }
            if (mouseState.LeftButton == ButtonState.Pressed && lastMouseState.LeftButton == ButtonState.Released)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Back input: true only on the frame B or the right button goes from released to pressed.
        /// </summary>
        public static bool BackPressed()
        {
            if (Editor.gamePadState.Buttons.B == ButtonState.Pressed &&
                Editor.lastGamePadState.Buttons.B == ButtonState.Released)
            {
                return true;
            }
            if (mouseState.RightButton == ButtonState.Pressed && lastMouseState.RightButton == ButtonState.Released)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Toggle input: true only on the frame Y or the middle button goes from released to
        /// pressed.
        /// </summary>
        public static bool MiddlePressed()
        {
            if (Editor.gamePadState.Buttons.Y == ButtonState.Pressed &&
                Editor.lastGamePadState.Buttons.Y == ButtonState.Released)
            {
                return true;
            }
            if (mouseState.MiddleButton == ButtonState.Pressed && lastMouseState.MiddleButton == ButtonState.Released)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Moves every tile so that new cell (x, y) takes old cell (x + dx, y + dy); ShiftMap(1, 0)
        /// shifts contents one column left. Cells with no source get a fresh Tile, and tiles pushed
        /// off the edge are dropped.
        /// </summary>
        public static void ShiftMap(int dx, int dy)
        {
            int tx, ty;
            // A separate array is filled first so no tile is read after it has already been
            // overwritten in World.tile.
            Tile[,] tile = new Tile[World.width, World.height];

            for (ty = 0; ty < World.height; ty++)
            {
                for (tx = 0; tx < World.width; tx++)
                {
                    tile[tx, ty] = new Tile();
                    int tsx = tx + dx;
                    int tsy = ty + dy;
                    if (tsx >= 0 && tsy >= 0 && tsx < World.width && tsy < World.height)
                    {
                        // Tile objects are moved by reference, not copied.
                        tile[tx, ty] = World.tile[tsx, tsy];
                    }
                }
            }
            for (ty = 0; ty < World.height; ty++)
            {
                for (tx = 0; tx < World.width; tx++)
                {
                    World.tile[tx, ty] = tile[tx, ty];
                }
            }
        }

        /// <summary>
        /// Rounds the cursor to the nearest multiple of grid on each axis: with grid 32, x 47 gives
        /// (47 + 16) / 32 = 1, so 32, and x 48 gives 2, so 64. The cursor is clamped to
        /// non-negative values, so the truncating cast acts as a floor.
        /// </summary>
        public static Vector2 GetGridPosition()
        {
            int o, p;

            o = (int)(Editor.position.X + Editor.grid / 2) / Editor.grid;
            p = (int)(Editor.position.Y + Editor.grid / 2) / Editor.grid;
            return new Vector2(o * Editor.grid, p * Editor.grid);
        }

        /// <summary>
        /// Menu step up from a DPad press edge, a push of the left stick past 0.5, W or the Up
        /// arrow. The stick has to fall back under 0.25 before it can fire again.
        /// </summary>
        public static bool UpPressed()
        {
            if (Editor.gamePadState.DPad.Up == ButtonState.Pressed &&
                Editor.lastGamePadState.DPad.Up == ButtonState.Released)
            {
                return true;
            }
            // The stick check is skipped on frames where the DPad already returned true, so the
            // hysteresis flags update only when this method reaches them.
            if (Editor.gamePadState.ThumbSticks.Left.Y < 0.25f)
            {
                Editor.thumbUpEnable = true;
            }
            if (Editor.gamePadState.ThumbSticks.Left.Y > 0.5f && Editor.thumbUpEnable == true)
            {
                Editor.thumbUpEnable = false;
                return true;
            }
            if (Global.KeyPressed(Keys.W) == true)
            {
                return true;
            }
            if (Global.KeyPressed(Keys.Up) == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mirror of UpPressed for down: the stick re-arms above -0.25 and fires below -0.5; the
        /// keys are S and the Down arrow.
        /// </summary>
        public static bool DownPressed()
        {
            if (Editor.gamePadState.DPad.Down == ButtonState.Pressed &&
                Editor.lastGamePadState.DPad.Down == ButtonState.Released)
            {
                return true;
            }
            if (Editor.gamePadState.ThumbSticks.Left.Y > -0.25f)
            {
                Editor.thumbDownEnable = true;
            }
            if (Editor.gamePadState.ThumbSticks.Left.Y < -0.5f && Editor.thumbDownEnable == true)
            {
                Editor.thumbDownEnable = false;
                return true;
            }
            if (Global.KeyPressed(Keys.S) == true)
            {
                return true;
            }
            if (Global.KeyPressed(Keys.Down) == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mirror for left on the stick's X axis; the keys are A and the Left arrow.
        /// </summary>
        public static bool LeftPressed()
        {
            if (Editor.gamePadState.DPad.Left == ButtonState.Pressed &&
                Editor.lastGamePadState.DPad.Left == ButtonState.Released)
            {
                return true;
            }
            if (Editor.gamePadState.ThumbSticks.Left.X > -0.25f)
            {
                Editor.thumbLeftEnable = true;
            }
            if (Editor.gamePadState.ThumbSticks.Left.X < -0.5f && Editor.thumbLeftEnable == true)
            {
                Editor.thumbLeftEnable = false;
                return true;
            }
            if (Global.KeyPressed(Keys.A) == true)
            {
                return true;
            }
            if (Global.KeyPressed(Keys.Left) == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mirror for right on the stick's X axis; the keys are D and the Right arrow.
        /// </summary>
        public static bool RightPressed()
        {
            if (Editor.gamePadState.DPad.Right == ButtonState.Pressed &&
                Editor.lastGamePadState.DPad.Right == ButtonState.Released)
            {
                return true;
            }
            if (Editor.gamePadState.ThumbSticks.Left.X < 0.25f)
            {
                Editor.thumbRightEnable = true;
            }
            if (Editor.gamePadState.ThumbSticks.Left.X > 0.5f && Editor.thumbRightEnable == true)
            {
                Editor.thumbRightEnable = false;
                return true;
            }
            if (Global.KeyPressed(Keys.D) == true)
            {
                return true;
            }
            if (Global.KeyPressed(Keys.Right) == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes each enabled channel's paint value into the tile, and silently ignores
        /// coordinates off the map, which brush edges and the inclusive cursor clamp can produce.
        /// </summary>
        public static void PaintTile(int x, int y)
        {
            Tile tile;

            if (x < 0 || y < 0 || x >= World.width || y >= World.height)
            {
                return;
            }

            tile = World.tile[x, y];
            if (Editor.paintActive[0] == true)
            {
                tile.texture = Editor.paintTexture;
            }
            if (Editor.paintActive[2] == true)
            {
                tile.block = Editor.paintBlock;
            }
            if (Editor.paintActive[3] == true)
            {
                tile.breakable = Editor.paintBreakable;
            }
            if (Editor.paintActive[1] == true)
            {
                tile.border = Editor.paintBorder;
            }
            if (Editor.paintActive[4] == true)
            {
                tile.item = Editor.paintItem;
            }
            if (Editor.paintActive[5] == true)
            {
                tile.terrain = Editor.paintTerrain;
            }
        }

        /// <summary>
        /// Inverse of PaintTile: copies the tile's values back into the paint values, again only
        /// for enabled channels, so disabling a channel also shields it from eyedropping.
        /// </summary>
        public static void EyedropTile(int x, int y)
        {
            Tile tile;

            if (x < 0 || y < 0 || x >= World.width || y >= World.height)
            {
                return;
            }

            tile = World.tile[x, y];
            if (Editor.paintActive[0] == true)
            {
                Editor.paintTexture = tile.texture;
            }
            if (Editor.paintActive[2] == true)
            {
                Editor.paintBlock = tile.block;
            }
            if (Editor.paintActive[3] == true)
            {
                Editor.paintBreakable = tile.breakable;
            }
            if (Editor.paintActive[1] == true)
            {
                Editor.paintBorder = tile.border;
            }
            if (Editor.paintActive[4] == true)
            {
                Editor.paintItem = tile.item;
            }
            if (Editor.paintActive[5] == true)
            {
                Editor.paintTerrain = tile.terrain;
            }
        }

        /// <summary>
        /// Clears only the tile's runtime broken and activated flags, leaving every painted
        /// property unchanged.
        /// </summary>
        public static void ResetTile(int x, int y)
        {
            Tile tile;

            if (x < 0 || y < 0 || x >= World.width || y >= World.height)
            {
                return;
            }

            tile = World.tile[x, y];
            tile.broken = false;
            tile.activated = false;
        }

        /// <summary>
        /// Draws the editor HUD. Text is larger and more spaced, and the screen is dimmed, while
        /// the property menu is open. "()" marks an active paint channel. The HUD rows follow the
        /// index order used by paintActive.
        /// </summary>
        public static void DrawHud()
        {
            string s1;
            int x, y, yo;
            float scale;

            // Rows start at (50, 50) and step 20 pixels at half scale; the Cursor row is drawn at
            // twice the row scale.
            x = 50;
            y = 50;
            yo = 20;
            scale = 0.5f;

            if (Editor.showMap == true)
            {
                DrawMap();
            }

            if (Editor.menuActive == true)
            {
                // Half-transparent black over the full screen dims the world behind the menu.
                Global.spriteBatch.Draw(Tex.white, new Rectangle(0, 0, Camera.screenWidth, Camera.screenHeight), new Color(0, 0, 0, 128));
                yo = 30;
                scale = 0.75f;
            }

            s1 = String.Format("Cursor: {0}x{1}", Editor.drawx, Editor.drawy);
            Global.spriteBatch.DrawString(Global.font1, s1, new Vector2(x, y), Color.White, 0.0f, new Vector2(0.0f), scale * 2.0f, SpriteEffects.None, 0.5f);
            y += yo;

            s1 = String.Format("{1} Texture: {0}", Tex.GetTextureName(Editor.paintTexture), Editor.paintActive[0] == true ? "()" : "  ");
            Global.spriteBatch.DrawString(Global.font1, s1, new Vector2(x, y), Editor.GetSelectionColor(Editor.selection == 0), 0.0f, new Vector2(0.0f), scale, SpriteEffects.None, 0.5f);
            y += yo;

            s1 = String.Format("{1} Border: {0}", Editor.paintBorder, Editor.paintActive[1] == true ? "()" : "  ");
            Global.spriteBatch.DrawString(Global.font1, s1, new Vector2(x, y), Editor.GetSelectionColor(Editor.selection == 1), 0.0f, new Vector2(0.0f), scale, SpriteEffects.None, 0.5f);
            y += yo;

            s1 = String.Format("{1} Block: {0}", Editor.paintBlock, Editor.paintActive[2] == true ? "()" : "  ");
            Global.spriteBatch.DrawString(Global.font1, s1, new Vector2(x, y), Editor.GetSelectionColor(Editor.selection == 2), 0.0f, new Vector2(0.0f), scale, SpriteEffects.None, 0.5f);
            y += yo;

            s1 = String.Format("{1} Breakable: {0}", Editor.paintBreakable, Editor.paintActive[3] == true ? "()" : "  ");
            Global.spriteBatch.DrawString(Global.font1, s1, new Vector2(x, y), Editor.GetSelectionColor(Editor.selection == 3), 0.0f, new Vector2(0.0f), scale, SpriteEffects.None, 0.5f);
            y += yo;

            s1 = String.Format("{1} Item: {0}", Editor.paintItem, Editor.paintActive[4] == true ? "()" : "  ");
            Global.spriteBatch.DrawString(Global.font1, s1, new Vector2(x, y), Editor.GetSelectionColor(Editor.selection == 4), 0.0f, new Vector2(0.0f), scale, SpriteEffects.None, 0.5f);
            y += yo;

            s1 = String.Format("{1} Terrain: {0}", Editor.paintTerrain, Editor.paintActive[5] == true ? "()" : "  ");
            Global.spriteBatch.DrawString(Global.font1, s1, new Vector2(x, y), Editor.GetSelectionColor(Editor.selection == 5), 0.0f, new Vector2(0.0f), scale, SpriteEffects.None, 0.5f);
            y += yo;

            // The line row has no enable marker because paintActive has no channel for lines.
            s1 = String.Format("   Line Mode: {0}", Editor.paintLine);
            Global.spriteBatch.DrawString(Global.font1, s1, new Vector2(x, y), Editor.GetSelectionColor(Editor.selection == 6), 0.0f, new Vector2(0.0f), scale, SpriteEffects.None, 0.5f);
            y += yo;

            // The pickers are drawn last so they appear over the HUD text.
            if (Editor.textureMenuActive == true)
            {
                DrawTextureMenu();
            }

            if (Editor.itemMenuActive == true)
            {
                DrawItemMenu();
            }
        }

        /// <summary>
        /// Draws one screen pixel per tile, anchored at (704, 284), coloured with the tile's
        /// texture colour from Tex.textureColor.
        /// </summary>
        public static void DrawMap()
        {
            int mx, my;
            int mx0, my0;
            Tile tile;
            Color mc;

            mx0 = 704;
            my0 = 284;

            for (my = 0; my < World.height; my++)
            {
                for (mx = 0; mx < World.width; mx++)
                {
                    mc = Tex.textureColor[Tex.GetTextureIndex(World.tile[mx, my].texture)];

                    tile = World.tile[mx, my];
                    if (tile.breakable != MapBreak.No)
                    {
                        // Breakable tiles are shown at half brightness: a colour of (200, 100, 50)
                        // becomes (100, 50, 25).
                        mc.R /= 2;
                        mc.G /= 2;
                        mc.B /= 2;
                    }
                    
                    Global.spriteBatch.Draw(Tex.white, new Rectangle(mx + mx0, my + my0, 1, 1), mc);
                }
            }
        }

        public static Color GetSelectionColor(bool selected)
        {
            if (selected == true && Editor.menuActive == true)
            {
                return Color.Yellow;
            }
            return Color.White;
        }

        /// <summary>
        /// Lays out the 16 by 16 texture grid in 64-pixel cells from screen point (300, 28), in the
        /// same flat index order the picker uses.
        /// </summary>
        public static void DrawTextureMenu()
        {
            int x, y, yi, xi;
            Texture2D texture;

            yi = 64;
            xi = 64;

            for (y = 0; y < Editor.menucy; y++)
            {
                for (x = 0; x < Editor.menucx; x++)
                {
                    int ix = 300 + x * xi;
                    int iy = 28 + y * yi;
                    int it = y * Editor.menucx + x;

                    // Cells past the last loaded texture are left empty but can still hold the
                    // highlight.
                    if (it < Tex.numTexture)
                    {
                        texture = Tex.textureArray[it];
                    }
                    else
                    {
                        texture = null;
                    }

                    if (texture != null)
                    {
                        Global.spriteBatch.Draw(texture, new Rectangle(ix, iy, xi, yi), new Rectangle(0, 0, 64, 64), Color.White, 0.0f, new Vector2(0.0f), SpriteEffects.None, 0.0f);
                    }
                    
                    if (x == Editor.menux && y == Editor.menuy)
                    {
                        Global.spriteBatch.Draw(Tex.selector, new Rectangle(ix, iy, xi, yi), new Rectangle(0, 0, 64, 64), Color.White, 0.0f, new Vector2(0.0f), SpriteEffects.None, 0.0f);
                    }
                }
            }
        }

        /// <summary>
        /// Same layout as the texture picker, but each cell asks World.DrawItem to draw item index
        /// + 1 at the cell's corner.
        /// </summary>
        public static void DrawItemMenu()
        {
            int x, y;
            int yi, xi;

            yi = 64;
            xi = 64;

            for (y = 0; y < Editor.menucy; y++)
            {
                for (x = 0; x < Editor.menucx; x++)
                {
                    int ix = 300 + x * xi;
                    int iy = 28 + y * yi;
                    int it = y * Editor.menucx + x + 1;

                    World.DrawItem(ix, iy, (MapItem)it, null);

                    if (x == Editor.menux && y == Editor.menuy)
                    {
                        Global.spriteBatch.Draw(Tex.selector, new Rectangle(ix, iy, xi, yi), new Rectangle(0, 0, 64, 64), Color.White, 0.0f, new Vector2(0.0f), SpriteEffects.None, 0.0f);
                    }
                }
            }
        }

        /// <summary>
        /// Flood-fills from the cursor tile: every tile reachable through up, down, left and right
        /// steps whose tile compares equal to the start tile is painted with the enabled channels.
        /// Unlike brush painting, the filled tiles are not reset.
        /// </summary>
        public static void FillMap()
        {
            bool active;
            bool[,] buffer = new bool[World.width, World.height];
            int tx, ty, dir, x1, y1;

            // A cursor on the inclusive edge, one past the last tile, would index outside the
            // buffer, so the fill does nothing there.
            if (Editor.drawx < 0 || Editor.drawy < 0 || Editor.drawx >= World.width || Editor.drawy >= World.height)
            {
                return;
            }

            for (ty = 0; ty < World.height; ty++)
            {
                for (tx = 0; tx < World.width; tx++)
                {
                    buffer[tx, ty] = false;
                }
            }
            
            // Start at cursor
            buffer[Editor.drawx, Editor.drawy] = true;

            // Spread in all 4 dirs until no more changes made
            active = true;
            // Each sweep marks unmarked neighbours of marked tiles; sweeps repeat until one adds
            // nothing. Every candidate is compared against the start tile, not against the
            // neighbour it was reached from.
            while (active == true)
            {
                active = false;

                for (ty = 0; ty < World.height; ty++)
                {
                    for (tx = 0; tx < World.width; tx++)
                    {
                        if (buffer[tx, ty] == true)
                        {
                            for (dir = 0; dir < 4; dir++)
                            {
                                x1 = tx;
                                y1 = ty;
                                if (dir == 0) { x1++; }
                                if (dir == 1) { x1--; }
                                if (dir == 2) { y1++; }
                                if (dir == 3) { y1--; }
                                if (x1 >= 0 && y1 >= 0 && x1 < World.width && y1 < World.height)
                                {
                                    if (buffer[x1, y1] == false)
                                    {
                                        if (World.tile[Editor.drawx, Editor.drawy].Compare(World.tile[x1, y1]) == true)
                                        {
                                            buffer[x1, y1] = true;
                                            active = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Painting waits until the region is complete, so tiles changed by the fill never
            // affect which tiles match.
            for (ty = 0; ty < World.height; ty++)
            {
                for (tx = 0; tx < World.width; tx++)
                {
                    if (buffer[tx, ty] == true)
                    {
                        Editor.PaintTile(tx, ty);
                    }
                }
            }
        }

        /// <summary>
        /// Sets Tail.process to 0 under its lock, places the cursor at the player, and marks the
        /// first frame so the next Update only captures input.
        /// </summary>
        public static void Activate()
        {
            lock (Tail.processLock)
            {
                Tail.process = 0;
            }

            Editor.position = World.player.position;
            Editor.first = true;
            Global.editorMode = true;
        }

        /// <summary>
        /// Saves before calling ProcessLevel, then clears editorMode so the next frame leaves the
        /// editor.
        /// </summary>
        public static void Close()
        {
            World.SaveLevel();
            World.ProcessLevel();
            Global.editorMode = false;
        }

        public static void ImportMap()
        {
        }

        /// <summary>
        /// Clears the border of any bordered tile for which World.BorderMatch holds against all
        /// eight neighbours. Neighbour coordinates are passed unchecked, so at the map edge they
        /// can be -1 or one past the last index.
        /// </summary>
        public static void ProcessMap()
        {
            int x, y, n, tx, ty;
            Tile tile;
            bool match;

            for (y = 0; y < World.height; y++)
            {
                for (x = 0; x < World.width; x++)
                {
                    tile = World.tile[x, y];

                    // Remove unnecessary corners
                    if (tile.border != TileBorder.None)
                    {
                        match = true;
                        // Every neighbour is checked even after a mismatch; match only records
                        // whether any one of them failed.
                        for (ty = -1; ty <= 1; ty++)
                        {
                            for (tx = -1; tx <= 1; tx++)
                            {
                                if (tx != 0 || ty != 0)
                                {
                                    n = x + tx;
                                    int m = y + ty;
                                    if (World.BorderMatch(x, y, n, m) == false)
                                    {
                                        match = false;
                                    }
                                }
                            }
                        }
                        if (match == true)
                        {
                            tile.border = TileBorder.None;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves every DirtWall line before all other lines with repeated adjacent swaps, keeping
        /// the relative order inside each group: [Other, Dirt, Other, Dirt] becomes [Dirt, Dirt,
        /// Other, Other]. Corners and the line lookup are then recomputed for the new order.
        /// </summary>
        public static void SortLines()
        {
            int a;
            Line t;
            bool active;

            active = true;
            while (active == true)
            {
                active = false;
                // Only a non-DirtWall followed by a DirtWall is swapped; the loop ends after a
                // full pass with no swaps.
                for (a = 0; a < World.numLine - 1; a++)
                {
                    if (World.line[a].type != LineType.DirtWall && World.line[a + 1].type == LineType.DirtWall)
                    {
                        active = true;
                        t = World.line[a];
                        World.line[a] = World.line[a + 1];
                        World.line[a + 1] = t;
                    }
                }
            }

            World.ProcessAllCorner();
            World.BuildLineLookup();
        }

        /// <summary>
        /// Writes one line, "x,y - Name", for each key tile that is not Locked and for each Amulet
        /// tile. The tiles are scanned row by row. An earlier export file is replaced.
        /// </summary>
        public static void ExportWaypoints()
        {
            int x, y;
            Tile t;
            string s;
            FileStream f;
            StreamWriter sw;

            // The file is opened by a relative path, so it lands in the process's working
            // directory.
            f = File.Open("CoralExport.txt", FileMode.Create, FileAccess.Write);
            sw = new StreamWriter(f);

            // A dashed header line comes first, then entries such as "12,7 - Key3" with x before
            // y.
            sw.WriteLine("------");

            for (y = 0; y < World.height; y++)
            {
                for (x = 0; x < World.width; x++)
                {
                    t = World.tile[x, y];
                    s = "";
                    // The Locked check applies only to keys; an Amulet is written whatever its
                    // breakable value.
                    if (t.breakable != MapBreak.Locked)
                    {
                        if (t.item == MapItem.Key1)
                        {
                            s = "Key1";
                        }
                        if (t.item == MapItem.Key2)
                        {
                            s = "Key2";
                        }
                        if (t.item == MapItem.Key3)
                        {
                            s = "Key3";
                        }
                        if (t.item == MapItem.Key4)
                        {
                            s = "Key4";
                        }
                        if (t.item == MapItem.Key5)
                        {
                            s = "Key5";
                        }
                        if (t.item == MapItem.Key6)
                        {
                            s = "Key6";
                        }
                    }
                    if (t.item == MapItem.Amulet)
                    {
                        s = "Amulet";
                    }
                    if (s != "")
                    {
                        sw.WriteLine(String.Format("{0},{1} - {2}", x, y, s));
                    }
                }
            }
            // Closing the writer flushes the buffered text before the stream is closed.
            sw.Close();
            f.Close();
        }
    }
}
