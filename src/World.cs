/*
 * Holds the whole game world as static state: a tile grid, the player, fixed-size pools of mobs,
 * bullets, lines and particles, and the view and day/night values, together with the per-frame
 * update, the layered drawing and level file loading and saving. LoadLevel reads a level into a
 * 512x512 grid and then calls ProcessLevel, which derives rounded corners, blocking flags and a
 * per-tile list of nearby lines that drawing reads later. Each frame Update moves the player,
 * mobs, bullets and particles, and ScanMap turns item tiles near the player into mobs and restores
 * tiles that have been collected or broken. Draw first asks Camera for the visible tile range and
 * then layers tiles, actors and lines in numbered passes. The respawn and rain logic in Update
 * reads visibleX1..visibleY2, so it uses the range stored by the most recent Draw. Pool slots are
 * claimed through the Create methods, which reuse inactive slots below the current count and
 * otherwise grow the count.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace Coral
{
    static class World
    {
        /// <summary>
        /// Edge length of a tile in pixels: tile (x, y) covers pixels x*64 to x*64+63, and the many
        /// +32 tile-centre offsets and 16-pixel border pieces below are measured against this size.
        /// </summary>
        public const int tileSize = 64;
        /// <summary>
        /// Pool capacities; once every slot up to these limits is active, the matching Create
        /// method returns -1 and its out overload gives null.
        /// </summary>
        public const int maxMob = 256;
        public const int maxBullet = 256;
        public const int maxLine = 1024;
        public const int maxParticle = 2048;

        // map size
        public static int width;
        /// <summary>
        /// Map size in tiles; the static constructor starts both at zero, and LoadLevel sets both
        /// to 512 before ReleaseWorld allocates the grid.
        /// </summary>
        public static int height;

        // map data
        public static Tile[,] tile;

        // player
        public static Player player;

        // mob
        public static int numMob;
        /// <summary>
        /// Mob pool: Update, Draw and the search helpers only walk slots below numMob, and
        /// CreateMob reuses inactive slots in that range before it raises the count.
        /// </summary>
        public static Mob[] mob;

        // bullet
        public static int numBullet;
        public static Bullet[] bullet;

        // line
        public static int numLine;
        /// <summary>
        /// Line slots start out null and are filled by CreateLine and LoadLevel, so every entry
        /// below numLine holds a Line, while entries above it can still be null.
        /// </summary>
        public static Line[] line;

        public static int numParticle;
        public static Particle[] particle;
        /// <summary>
        /// One lock object per particle slot, matched by index; Draw and CreateParticle take a
        /// slot's lock before they read or claim that slot.
        /// </summary>
        public static object[] particleLocker;

        public static bool generated = false;

        public static bool mapEdgesBlock = true;

        /// <summary>
        /// Level number used to build the level file name; level 3 reads and writes Level3.dat.
        /// </summary>
        public static int onLevel = 1;

        /// <summary>
        /// saveVersion is written as the first int of every saved level, and openVersion receives
        /// whatever LoadLevel reads in that position.
        /// </summary>
        public static int saveVersion = 1;
        public static int openVersion = 1;

        /// <summary>
        /// Tint for ordinary tile textures, dirt overlays and the crumble fade.
        /// </summary>
        public static Color worldColor = Color.White;
        public static Color altWorldColor = Color.White;
        /// <summary>
        /// Day/night state advanced by Update: dayTimer adds Global.moveAmount on each update, and
        /// nighttime flips when the timer passes 180 in the day phase or 120 in the night phase.
        /// </summary>
        public static bool nighttime = false;
        public static float dayTimer = 0.0f;

        /// <summary>
        /// Visible tile range, used inclusively on both ends; Camera.GetVisibleMap fills it at the
        /// start of Draw, and DrawTiles, DrawDirt, ScanTile and RandomParticles read it.
        /// </summary>
        public static int visibleX1 = 0;
        public static int visibleY1 = 0;
        public static int visibleX2 = 0;
        public static int visibleY2 = 0;

        public static Color[] loadColor;

        /// <summary>
        /// Starts with an empty 0x0 grid and fills every mob, bullet and particle slot with an
        /// object up front, so ResetWorld and the update loops can touch any of those slots
        /// directly; line slots are left to CreateLine.
        /// </summary>
        static World()
        {
            width = 0;
            height = 0;
            tile = new Tile[width, height];
            player = new Player();

            numMob = 0;
            mob = new Mob[maxMob];

            numBullet = 0;
            bullet = new Bullet[maxBullet];

            numLine = 0;
            line = new Line[maxLine];

            numParticle = 0;
            particle = new Particle[maxParticle];
            particleLocker = new object[maxParticle];
            generated = false;
            mapEdgesBlock = true;
            onLevel = 1;
            saveVersion = 1;
            openVersion = 1;
            worldColor = Color.White;
            altWorldColor = Color.White;
            nighttime = false;
            dayTimer = 0.0f;
            visibleX1 = 0;
            visibleY1 = 0;
            visibleX2 = 0;
            visibleY2 = 0;
            loadColor = new Color[1];

            // mobs
            for (int i = 0; i < maxMob; i++)
                mob[i] = new Mob();

            // bullets
            for (int i = 0; i < maxBullet; i++)
                bullet[i] = new Bullet();

            // particles
            for (int i = 0; i < maxParticle; i++)
            {
                particle[i] = new Particle();
                // Each particle slot gets its own lock object, paired with it by index.
                particleLocker[i] = new object();
            }

        } // this method is the static constructor


        //  DRAW

        public static void Draw()
        {
            // determine the current view of the map
            Camera.GetVisibleMap(out visibleX1, out visibleY1, out visibleX2, out visibleY2);

            // Clears every line's draw flag. DrawTiles(1) sets it again for lines registered on
            // visible tiles, and the line loop after DrawTiles(4) draws only flagged lines, so
            // this clear has to come before pass 1.
            for (int i = 0; i < numLine; i++)
                line[i].draw = false;

            // The draw order sets the layering: pass 0 tiles (textured tiles that do not block)
            // lie under the player, mobs, bullets and particles, and passes 1, 4 and 2 plus the
            // dirt overlay are painted over all of them.
            DrawTiles(0);
            player.Draw();


            // All mobs except fire and ice boulders are drawn here; those two types wait until
            // after the particles so that they are painted above them.
            for (int i = 0; i < numMob; i++)
            {
                if (mob[i].active)
                {
                    if (mob[i].type != MobType.BoulderFire &&
                        mob[i].type != MobType.BoulderIce)
                    {
                        mob[i].Draw();
                    }
                }
            }


            for (int i = 0; i < numBullet; i++)
                if (bullet[i].active)
                    bullet[i].Draw();

            // Walks all maxParticle slots rather than numParticle, holding each slot's lock while
            // it is read; the walk stops at the first null slot and skips inactive particles.
            for (int i = 0; i < maxParticle; i++)
            {
                lock (particleLocker[i])
                {
                    if (particle[i] == null)
                        break;

                    if (!particle[i].active)
                        continue;

                    particle[i].Draw();
                }
            }

            // this is crazy hacky
            for (int i = 0; i < numMob; i++)
            {
                if (mob[i].active)
                {
                    if (mob[i].type == MobType.BoulderFire ||
                        mob[i].type == MobType.BoulderIce)
                    {
                        mob[i].Draw();
                    }
                }
            }

            // Pass 1 draws ordinary tiles and marks nearby lines, dirt edges go over it, then come
            // water (pass 4), the marked lines, and last the Pass2 terrain on top of everything.
            DrawTiles(1);
            DrawDirt();
            DrawTiles(4);

            for (int i = 0; i < numLine; i++)
            {
                if (line[i].draw)
                    line[i].Draw();
            }

            DrawTiles(2);


            // editor
            if (Global.editorMode)
                Editor.Draw();

        } // this method is the static method draw


        /// <summary>
        /// Draws one layer of the visible tiles plus a one-tile margin. Each tile gets a goal pass:
        /// 0 for textured tiles that do not block, 1 by default, 2 for Pass2 terrain and 4 for
        /// water. Its texture is drawn only when pass equals that goal, although other passes may
        /// still draw its item. In the editor with lines hidden, every goal stays 1 and passes 0
        /// and 4 return at once.
        /// </summary>
        public static void DrawTiles(int pass)
        {
            if (Global.editorMode && !Editor.showLines && pass != 1 && pass != 2)
                return;

            // loop through visible tiles only
            // +1 to make sure borders get always drawn

            int i, ax, ay;
            int col;
            int row;
            Vector2 pos;
            Tile atile;
            Color color;
            Texture2D texture;
            bool offEdge;
            int cols;
            int rows;

            // water and lava color shifting

            int rot = (int)Global.slowRotation * 4 % 360;

            // rot is (int)slowRotation*4 wrapped at 360, and the cast binds before the multiply.
            // Each quarter of that cycle cross-fades one of four animation frames into the next.
            // For slowRotation 30, rot is 120, so lightLevel2 = 30*255/90 = 85 and lightLevel1 =
            // 170, and the other two levels stay 0.
            byte lightLevel1 = 0;
            byte lightLevel2 = 0;
            byte lightLevel3 = 0;
            byte lightLevel4 = 0;

            // First quarter: frame 1 fades in while frame 4 fades out, and each later branch moves
            // the same hand-off one frame along. At a quarter boundary one frame is at 255 and its
            // partner is at 0.
            if (rot < 90)
            {
                lightLevel1 = (byte)(rot * 255 / 90);
                lightLevel4 = (byte)(255 - lightLevel1);
            }
            else if (rot < 180)
            {
                lightLevel2 = (byte)((rot - 90) * 255 / 90);
                lightLevel1 = (byte)(255 - lightLevel2);
            }
            else if (rot < 270)
            {
                lightLevel3 = (byte)((rot - 180) * 255 / 90);
                lightLevel2 = (byte)(255 - lightLevel3);
            }
            else
            {
                lightLevel4 = (byte)((rot - 270) * 255 / 90);
                lightLevel3 = (byte)(255 - lightLevel4);
            }

            byte waterColor1 = lightLevel1;
            byte waterColor2 = lightLevel2;
            byte waterColor3 = lightLevel3;
            byte waterColor4 = lightLevel4;

            // Under water the water layers are drawn at a third of their alpha, so 170 becomes 56;
            // the lava levels are not changed.
            if (Camera.inWater)
            {
                waterColor1 /= 3;
                waterColor2 /= 3;
                waterColor3 /= 3;
                waterColor4 /= 3;
            }

            // The loops reach one tile past the visible range on every side, so ax and ay can be
            // -1 or equal to width or height; the branches below decide which tile such a position
            // shows.
            for (ay = visibleY1 - 1; ay <= visibleY2 + 1; ay++)
            {
                for (ax = visibleX1 - 1; ax <= visibleX2 + 1; ax++)
                {
                    offEdge = false;

                    color = World.worldColor;

                    // The editor skips positions outside the map. The game instead clamps them to
                    // the nearest edge row or column and sets offEdge, so the border tiles appear
                    // to continue past the map.
                    if (Global.editorMode)
                    {
                        if (ax < 0 || ay < 0 || ax >= width || ay >= height)
                            continue;

                        atile = tile[ax, ay];
                    }
                    else
                    if (ay < 0)
                    {
                        // row holds a clamped column index here; with ay above the map and ax =
                        // -1, the corner position shows tile[0, 0].
                        row = ax;
                        if (row < 0)
                            row = 0;
                        if (row >= width)
                            row = width - 1;
                        atile = tile[row, 0];

                        offEdge = true;
                    }
                    else if (ay >= height)
                    {
                        row = ax;
                        if (row < 0)
                            row = 0;
                        if (row >= width)
                            row = width - 1;
                        atile = tile[row, height - 1];

                        offEdge = true;
                    }
                    else if (ax < 0)
                    {
                        atile = tile[0, ay];
                        offEdge = true;
                    }
                    else if (ax >= width)
                    {
                        atile = tile[width-1, ay];
                        offEdge = true;
                    }
                    else
                    {
                        atile = tile[ax, ay];
                    }


                    // line lookup draws
                    if (pass == 1)
                    {
                        // Reads the line indices stored on this tile until a -1 entry, at most
                        // four, and flags those lines so that Draw renders only lines near the
                        // view.
                        for (i = 0; i < 4; i++)
                        {
                            col = atile.GetLineLookup(i);
                            if (col == -1)
                                break;

                            line[col].draw = true;
                        }

                        if (!Global.editorMode)
                        {
                            // In play, every fourth tile along each axis is reported to the
                            // profile's automap while it lies in the drawn range.
                            if (ax % 4 == 0 && ay % 4 == 0)
                            {
                                Profile.stats.SetAutoMap(ax, ay);
                            }
                        }
                    }

                    // assume we are the first pass
                    int passGoal = 1;

                    // see if we are pass 2
                    if (!Global.editorMode || Editor.showLines)
                    {
                        // The water test comes after the Pass2 test, and the pass-0 test only
                        // applies when the block is MapBlock.No, so a textured solid tile stays on
                        // pass 1.
                        if (atile.terrain == MapTerrain.Pass2)
                            passGoal = 2;
                        else
                        if (atile.terrain == MapTerrain.Water)
                            passGoal = 4;
                        else if (atile.texture != null && atile.block == MapBlock.No)
                            passGoal = 0;
                    }

                    // In the editor every tile's item is drawn during pass 2; in the game a water
                    // tile also draws its item during pass 1.
                    if (Global.editorMode)
                    {
                        if (pass == 2)
                            DrawItem(ax, ay, atile);
                    }
                    else
                    {
                        if (pass == 1 && atile.terrain == MapTerrain.Water)
                            DrawItem(ax, ay, atile);
                    }


                    // For a pass that is not this tile's goal: mirrored off-edge positions draw
                    // nothing more, a locked tile draws its lock in pass 2 until it is broken, and
                    // other tiles draw their item in pass 0.
                    if (pass != passGoal)
                    {
                        if (offEdge)
                            continue;

                        if (atile.breakable == MapBreak.Locked)
                        {
                            if (pass ==2 && !atile.broken)
                                DrawItem(ax, ay, atile);
                        }
                        else
                        {
                            if (pass == 0)
                                DrawItem(ax, ay, atile);
                        }
                            

                        continue;
                    }

                    // we are rendering this pass!

                    // texture

                    if (atile.breakable == MapBreak.Dirt)
                        texture = null;
                    else
                        texture = atile.texture;

                    // Tiles breakable as dirt get no texture here, because DrawDirt paints them.
                    // In the game a broken tile's texture is hidden, while the editor still shows
                    // it.
                    if (texture != null)
                    {
                        if (Global.editorMode || !atile.broken)
                        {
                            // A texture exactly one tile high is a strip of variants. A fixed
                            // per-cell value from Global.randomPattern picks one, and the +512
                            // keeps the index non-negative for the -1 margin; a 256-pixel strip
                            // has 4 variants, chosen by value % 4.
                            if (texture.Height == World.tileSize)
                            {
                                rows = texture.Width / World.tileSize;
                                row = Global.randomPattern[(ax+512) % 32, (ay+512) % 32] % rows; 
                                Global.spriteBatch.Draw(texture,
                                    new Rectangle(ax * World.tileSize,
                                        ay * World.tileSize, World.tileSize,
                                        World.tileSize), new Rectangle(
                                        row * tileSize, 0, World.tileSize,
                                        World.tileSize), color);
                            }
                            else if (texture == Tex.lavaRed)
                            {
                                // The lava sheet is a 4x4 grid of tile frames. Each of the four
                                // layers samples a frame one column or row further on (the 256
                                // versus 257 offsets) and uses its light level as alpha. For ax =
                                // 3, ay = 0, layer 1 uses column 3 and layer 2 wraps to column 0;
                                // the +256 keeps the modulo positive for the margin.
                                cols = 4;
                                rows = 4;

                                if (lightLevel1 > 0)
                                    Global.spriteBatch.Draw(texture,
                                        new Rectangle(ax * World.tileSize,
                                        ay * World.tileSize, World.tileSize,
                                        World.tileSize), new Rectangle(
                                        (ax + 256) % cols * tileSize, (ay + 256) % rows * World.tileSize, 
                                        World.tileSize,
                                        World.tileSize),
                                        new Color((byte)255, (byte)255, (byte)255, lightLevel1));
                                if (lightLevel2 > 0)
                                    Global.spriteBatch.Draw(texture,
                                        new Rectangle(ax * World.tileSize,
                                        ay * World.tileSize, World.tileSize,
                                        World.tileSize), new Rectangle(
                                        (ax + 257) % cols * tileSize, (ay + 256) % rows * World.tileSize,
                                        World.tileSize,
                                        World.tileSize),
                                        new Color((byte)255, (byte)255, (byte)255, lightLevel2));
                                if (lightLevel3 > 0)
                                    Global.spriteBatch.Draw(texture,
                                        new Rectangle(ax * World.tileSize,
                                        ay * World.tileSize, World.tileSize,
                                        World.tileSize), new Rectangle(
                                        (ax + 256) % cols * tileSize, (ay + 257) % rows * World.tileSize,
                                        World.tileSize,
                                        World.tileSize),
                                        new Color((byte)255, (byte)255, (byte)255, lightLevel3));
                                if (lightLevel4 > 0)
                                    Global.spriteBatch.Draw(texture,
                                        new Rectangle(ax * World.tileSize,
                                        ay * World.tileSize, World.tileSize,
                                        World.tileSize), new Rectangle(
                                        (ax + 257) % cols * tileSize, (ay + 257) % rows * World.tileSize,
                                        World.tileSize,
                                        World.tileSize),
                                        new Color((byte)255, (byte)255, (byte)255, lightLevel4));

                                // draw glow on top of lava
                                if (!IsTileLava(ax, ay - 1))
                                {
                                    // The glow is drawn whenever the tile above is not lava, even
                                    // when that tile is solid; IsTileLava clamps its input, so a
                                    // lava tile on the top row tests itself and gets no glow.
                                    Global.spriteBatch.Draw(Tex.lavaCap,
                                        new Rectangle(ax * World.tileSize,
                                        ay * World.tileSize, World.tileSize,
                                        World.tileSize), new Rectangle(
                                        0, 0, World.tileSize,
                                        World.tileSize), 
                                        new Color(255, 170, 170));
                                }
                            }
                            else if (texture == Tex.water)
                            {
                                // Same four-layer blend as lava, but with the water alphas, which
                                // are divided by three when the camera is under water.
                                cols = 4;
                                rows = 4;

                                if (waterColor1 > 0)
                                    Global.spriteBatch.Draw(texture,
                                        new Rectangle(ax * World.tileSize,
                                        ay * World.tileSize, World.tileSize,
                                        World.tileSize), new Rectangle(
                                        (ax + 256) % cols * tileSize, (ay + 256) % rows * World.tileSize,
                                        World.tileSize,
                                        World.tileSize),
                                        new Color((byte)255, (byte)255, (byte)255, waterColor1));
                                if (waterColor2 > 0)
                                    Global.spriteBatch.Draw(texture,
                                        new Rectangle(ax * World.tileSize,
                                        ay * World.tileSize, World.tileSize,
                                        World.tileSize), new Rectangle(
                                        (ax + 257) % cols * tileSize, (ay + 256) % rows * World.tileSize,
                                        World.tileSize,
                                        World.tileSize),
                                        new Color((byte)255, (byte)255, (byte)255, waterColor2));
                                if (waterColor3 > 0)
                                    Global.spriteBatch.Draw(texture,
                                        new Rectangle(ax * World.tileSize,
                                        ay * World.tileSize, World.tileSize,
                                        World.tileSize), new Rectangle(
                                        (ax + 256) % cols * tileSize, (ay + 257) % rows * World.tileSize,
                                        World.tileSize,
                                        World.tileSize),
                                        new Color((byte)255, (byte)255, (byte)255, waterColor3));
                                if (waterColor4 > 0)
                                    Global.spriteBatch.Draw(texture,
                                        new Rectangle(ax * World.tileSize,
                                        ay * World.tileSize, World.tileSize,
                                        World.tileSize), new Rectangle(
                                        (ax + 257) % cols * tileSize, (ay + 257) % rows * World.tileSize,
                                        World.tileSize,
                                        World.tileSize),
                                        new Color((byte)255, (byte)255, (byte)255, waterColor4));

                                // draw cap on top of water that is in a pit
                                // compared to Lava, this tests IsTileAir
                                if (IsTileAir(ax, ay - 1))
                                {
                                    // IsTileAir clamps its input, so a water tile on the top row
                                    // tests itself, counts as not air and gets no cap.
                                    Global.spriteBatch.Draw(Tex.waterCap,
                                        new Rectangle(ax * World.tileSize,
                                        ay * World.tileSize, World.tileSize,
                                        World.tileSize), new Rectangle(
                                        0, 0, World.tileSize,
                                        World.tileSize), 
                                        new Color(255, 170, 170));
                                }

                            }
                            else if (texture == Tex.stoneBrownBevel)
                            {
                                // The bevel sheet is 2x2, with one frame per rounded corner.
                                // roundUL or no flag gives frame (0,0), and when several flags are
                                // set the last matching test wins. ProcessCorner sets at most one
                                // of these flags on a tile whose block is Bevel.
                                cols = 0;
                                rows = 0;

                                if (atile.roundUR)
                                {
                                    cols = 1;
                                    rows = 0;
                                }
                                if (atile.roundBR)
                                {
                                    cols = 1;
                                    rows = 1;
                                }
                                if (atile.roundBL)
                                {
                                    cols = 0;
                                    rows = 1;
                                }

                                Global.spriteBatch.Draw(texture,
                                    new Rectangle(ax * World.tileSize,
                                        ay * World.tileSize, World.tileSize,
                                        World.tileSize), new Rectangle(
                                        cols * tileSize, rows * tileSize, World.tileSize,
                                        World.tileSize), color);
                            }
                            else
                            {
                                // Other textures are spread over neighbouring cells: each tile
                                // shows the frame at (ax mod columns, ay mod rows), so a 256x128
                                // texture repeats every 4 tiles across and every 2 tiles down.
                                cols = texture.Width / World.tileSize;
                                rows = texture.Height / World.tileSize;

                                Global.spriteBatch.Draw(texture,
                                    new Rectangle(ax * World.tileSize,
                                        ay * World.tileSize, World.tileSize,
                                        World.tileSize), new Rectangle(
                                        (ax + 256) % cols * tileSize, (ay + 256) % rows * World.tileSize, World.tileSize,
                                        World.tileSize), color);
                            }


                            // Fragile tiles fade in a crumble overlay as they lose health. The
                            // alpha is 255 times the lost fraction, so health 25 gives percent
                            // 0.75 and alpha 191.
                            if (!Global.editorMode && atile.breakable == MapBreak.Fragile && atile.health < 100.0f)
                            {
                                float percent = 1.0f - atile.health / 100.0f;
                                color = new Color(World.worldColor.R, World.worldColor.G, World.worldColor.B, (byte)(255.0f * percent));
                                cols = Tex.brickSandCrumple.Width / World.tileSize;
                                row = Global.randomPattern[(ax + 512) % 32, (ay + 512) % 32] % cols;
                                Texture2D crumpleTexture = Tex.brickSandCrumple;

                                // Posts use their own crumble texture and always its first frame
                                // instead of a pattern-chosen one.
                                if (atile.block == MapBlock.Post)
                                {
                                    crumpleTexture = Tex.postStoneCrumple;
                                    row = 0;
                                }

                                Global.spriteBatch.Draw(crumpleTexture,
                                        new Rectangle(ax * World.tileSize,
                                            ay * World.tileSize, World.tileSize,
                                            World.tileSize), new Rectangle(
                                            row * tileSize, 0, World.tileSize,
                                            World.tileSize), color);
                            }
                        }
                    }

                    // outer edges
                    if (ax == -1 || ax == width)
                    {
                        // Only the margin columns just left and right of the map reach this check.
                        // atile there is the clamped edge tile, and glass is laid over the
                        // position when that tile is not blocked.
                        if (!atile.blocked)
                            Global.spriteBatch.Draw(Tex.glass,
                                new Rectangle(ax * World.tileSize,
                                    ay * World.tileSize, World.tileSize,
                                    World.tileSize), Color.White);
                    }




                    if (Global.editorMode)
                    {
                        // The cross is drawn twice, first in black two pixels lower, so the white
                        // copy has a drop shadow.
                        if (atile.broken)
                        {
                            Global.spriteBatch.Draw(Tex.cross,
                                new Rectangle(ax * World.tileSize,
                                ay * World.tileSize + 2, World.tileSize,
                                World.tileSize), new Rectangle(0, 0, World.tileSize,
                                World.tileSize), Color.Black);

                            Global.spriteBatch.Draw(Tex.cross,
                                new Rectangle(ax * World.tileSize,
                                ay * World.tileSize, World.tileSize,
                                World.tileSize), new Rectangle(0, 0, World.tileSize,
                                World.tileSize), Color.White);
                        }

                        if (atile.terrain != MapTerrain.None)
                        {
                            if (Global.showTerrain)
                            {
                                // Terrain names are printed at 0.375 scale, with a black copy two
                                // pixels up and to the left behind the white text.
                                pos = new Vector2((ax * World.tileSize) + 4, (ay * World.tileSize) + 24);


                                Global.spriteBatch.DrawString(Global.font1,
                                    String.Format("{0}", atile.terrain),
                                    pos - new Vector2(2, 2),
                                    Color.Black, 0.0f, Vector2.Zero, 0.375f, SpriteEffects.None, 0.5f);

                                Global.spriteBatch.DrawString(Global.font1,
                                    String.Format("{0}", atile.terrain),
                                    pos,
                                    Color.White, 0.0f, Vector2.Zero, 0.375f, SpriteEffects.None, 0.5f);
                            }
                        }


                        // BLOCK
                        if (Editor.showBlock)
                        {
                            // Each of these five block values has its own marker icon; any other
                            // block value gets no marker.
                            if (atile.block == MapBlock.Yes)
                            {
                                Global.spriteBatch.Draw(Tex.blockAll,
                                    new Rectangle(ax * World.tileSize,
                                    ay * World.tileSize, World.tileSize,
                                    World.tileSize), new Rectangle(0, 0, World.tileSize,
                                    World.tileSize), Color.White);
                            }
                            if (atile.block == MapBlock.MovementOnly)
                            {
                                Global.spriteBatch.Draw(Tex.blockMove,
                                    new Rectangle(ax * World.tileSize,
                                    ay * World.tileSize, World.tileSize,
                                    World.tileSize), new Rectangle(0, 0, World.tileSize,
                                    World.tileSize), Color.White);
                            }
                            if (atile.block == MapBlock.VisionOnly)
                            {
                                Global.spriteBatch.Draw(Tex.blockVision,
                                    new Rectangle(ax * World.tileSize,
                                    ay * World.tileSize, World.tileSize,
                                    World.tileSize), new Rectangle(0, 0, World.tileSize,
                                    World.tileSize), Color.White);
                            }
                            if (atile.block == MapBlock.Corner)
                            {
                                Global.spriteBatch.Draw(Tex.blockRounded,
                                    new Rectangle(ax * World.tileSize,
                                    ay * World.tileSize, World.tileSize,
                                    World.tileSize), new Rectangle(0, 0, World.tileSize,
                                    World.tileSize), Color.White);
                            }
                            if (atile.block == MapBlock.Bevel)
                            {
                                Global.spriteBatch.Draw(Tex.blockBevel,
                                    new Rectangle(ax * World.tileSize,
                                    ay * World.tileSize, World.tileSize,
                                    World.tileSize), new Rectangle(0, 0, World.tileSize,
                                    World.tileSize), Color.White);
                            }
                        }
                    }
                    else
                    if (pass == 0)
                    {
                        // In the game, a tile whose goal is pass 0 reaches this point in pass 0
                        // and draws its item on top of its texture.
                        DrawItem(ax, ay, atile);
                    }
                }
            }
        }

        /// <summary>
        /// Paints the rounded dirt overlay over the visible range, without the margin. Each dirt
        /// tile gets a 128-pixel frame from a 4x4 sheet, drawn at two tiles wide and centred on the
        /// tile. Tiles flagged dirtUpperLeft get an extra blob centred on their top-left corner.
        /// </summary>
        public static void DrawDirt()
        {
            int ax, ay, z;
            Tile atile;
            Color color;
            int a;

            for (ay = visibleY1; ay <= visibleY2; ay++)
            {
                for (ax = visibleX1; ax <= visibleX2; ax++)
                {
                    if (ax < 0 || ay < 0 || ax >= width || ay >= height)
                        continue;

                    color = World.worldColor;
                    atile = tile[ax, ay];


                    if (atile.IsDirt())
                    {
                        // The frame index a runs 0..15: a = 6 selects column 2 and row 1, which is
                        // source (256, 128). The bounds check above keeps ax and ay non-negative,
                        // so plain % 32 is enough here.
                        a = Global.randomPattern[ax % 32, ay % 32] % 16;
                        Global.spriteBatch.Draw(Tex.dirtRounded,
                            new Rectangle(ax * World.tileSize - 32,
                                ay * World.tileSize - 32, tileSize * 2,
                                tileSize * 2), new Rectangle((a % 4) * 128,
                                (int)((float)a / 4) * 128, 128,
                                128), color);
                    }

                    if (atile.dirtUpperLeft && !Global.editorMode)
                    {
                        // The corner blob uses another frame (value + 5) and a size z from 64
                        // upward. For a pattern value of 10, a = 15 and z = 64 + 16 = 80, so the
                        // blob reaches 40 pixels each way from the corner. The editor skips it.
                        a = (Global.randomPattern[ax % 32, ay % 32] + 5) % 16;

                        z = World.tileSize + (Global.randomPattern[ax % 32, ay % 32] + 6) % 32;

                        Global.spriteBatch.Draw(Tex.dirtRounded,
                            new Rectangle(ax * World.tileSize - z / 2,
                                ay * World.tileSize  - z / 2, z,
                                z), new Rectangle((a % 4) * 128,
                                (int)((float)a / 4) * 128, 128,
                                128), color);
                    }
                }
            }
        }


        /// <summary>
        /// Draws one map item at pixel position (sx, sy), the top-left corner of its tile. atile
        /// may be null, in which case the spawn-point glow check and the switch angle are skipped.
        /// Portals and switches are drawn rotated about the tile centre; every other item is a
        /// plain tile-sized sprite chosen by the inner switch.
        /// </summary>
        public static void DrawItem(int sx, int sy, MapItem item, Tile atile)
        {
            Texture2D texture = null;

            switch (item)
            {
                case MapItem.PortalBlue:
                case MapItem.PortalRed:
                case MapItem.PortalGray:
                    // Portals are drawn 256 pixels wide in the game and one tile wide in the
                    // editor, positioned at the tile centre (sx + 32, sy + 32) with a source
                    // origin of (128, 128).
                    int size = 256;
                    int startY = 256;
                    int startX = 256;

                    // draw the idle portal

                    startX = sx + 32;
                    startY = sy + 32;

                    if (Global.editorMode)
                        size = tileSize;

                    Global.spriteBatch.Draw(Tex.portal, new Rectangle(startX, startY, size, size), null,
                                Color.White, 0f, new Vector2(128f), SpriteEffects.None, 0f);

                    // draw various inner circles

                    if (item == MapItem.PortalRed)
                    {
                        // A red portal adds two rings that turn in opposite directions by
                        // slowRotation degrees, converted to radians; the second ring is 4 pixels
                        // smaller.
                        Global.spriteBatch.Draw(Tex.portalRed1, new Rectangle(startX, startY, size, size), null,
                                   Color.White, (float)(-Global.slowRotation * Math.PI / 180.0), new Vector2(64f), SpriteEffects.None, 0f);

                        Global.spriteBatch.Draw(Tex.portalRed2, new Rectangle(startX, startY, size - 4, size - 4), null,
                                   Color.White, (float)(Global.slowRotation * Math.PI / 180.0), new Vector2(64), SpriteEffects.None, 0f);

                        break;
                    }

                    // A blue portal glows in the editor, and in the game only when its tile is the
                    // profile's spawn point, found by dividing the pixel position back into tile
                    // coordinates. Gray portals match neither branch and show only the base ring.
                    bool addGlow = false;

                    if (item == MapItem.PortalBlue)
                    {
                        if (Global.editorMode)
                            addGlow = true;

                        if (atile != null)
                        {
                            int ax = sx / World.tileSize;
                            int ay = sy / World.tileSize;

                            if (Profile.stats.spawnX == ax && Profile.stats.spawnY == ay)
                                addGlow = true;
                        }

                        if (addGlow)
                        {
                            Global.spriteBatch.Draw(Tex.portalBlue1, new Rectangle(startX, startY, size, size), null,
                                Color.White, (float)(-Global.slowRotation * Math.PI / 180.0), new Vector2(128f), SpriteEffects.None, 0f);

                            Global.spriteBatch.Draw(Tex.portalBlue2, new Rectangle(startX, startY, size - 4, size - 4), null,
                                       Color.White, (float)(Global.slowRotation * Math.PI / 180.0), new Vector2(128), SpriteEffects.None, 0f);
                        }
                    }


                    break;


                case MapItem.Switch:
                case MapItem.Switch2:

                    // switched counts from 0 to 30 as ScanTile animates the switch, so the lever
                    // turns as far as -240 degrees; the base frame in column 1 is drawn under it
                    // without rotation.
                    float angle = 0.0f;

                    if (atile != null)
                        angle = -atile.switched * 8.0f;

                    // Placing the frame at sx + 32, sy + 32 with origin (32, 32) puts the 64-pixel
                    // frame back over the tile while it rotates about the tile centre.
                    Global.spriteBatch.Draw(Tex.switchTex,
                                   new Rectangle(sx + 32, sy + 32,
                                       World.tileSize, World.tileSize), new Rectangle(
                                       World.tileSize, 0, World.tileSize,
                                       World.tileSize), Color.White, 0,
                                       new Vector2(32), SpriteEffects.None, 0);

                    Global.spriteBatch.Draw(Tex.switchTex,
                                   new Rectangle(sx + 32, sy + 32,
                                       World.tileSize, World.tileSize), new Rectangle(
                                       0, 0, World.tileSize,
                                       World.tileSize), Color.White,
                                       (float)(angle * Math.PI / 180.0),
                                       new Vector2(32), SpriteEffects.None, 0);
                    break;


                // The remaining items map one to one onto a texture, and keys are tinted by
                // GetKeyColor; any item not listed leaves texture null, so no sprite is drawn for
                // it.
                default:
                    Color texColor = Color.White;
                    bool centered = false;

                    switch (item)
                    {
                        case MapItem.PlayerSpawn:
                            texture = Tex.sphereGray;
                            centered = true;
                            break;

                        case MapItem.Spike:
                            texture = Tex.spike;
                            break;

                        case MapItem.Boulder:
                            texture = Tex.boulder;
                            break;

                        case MapItem.Flower:
                            texture = Tex.rootBall;
                            break;

                        case MapItem.Health:
                            texture = Tex.health;
                            break;

                        case MapItem.RapidFire:
                            texture = Tex.rapidFire;
                            break;

                        case MapItem.Mana:
                            texture = Tex.mana;
                            break;

                        case MapItem.HealthMax:
                            texture = Tex.healthMax;
                            break;

                        case MapItem.ManaMax:
                            texture = Tex.manaMax;
                            break;

                        case MapItem.FlameElemental:
                            texture = Tex.flameElemental;
                            break;

                        case MapItem.FrostElemental:
                            texture = Tex.frostElemental;
                            break;

                        case MapItem.DartShooter:
                            texture = Tex.dartShooter;
                            break;

                        case MapItem.FlameShooter:
                            texture = Tex.flameShooter;
                            break;

                        case MapItem.FrostShooter:
                            texture = Tex.frostShooter;
                            break;

                        case MapItem.Gate:
                            texture = Tex.gate;
                            break;

                        case MapItem.Key1:
                            texture = Tex.keyItem;
                            texColor = World.GetKeyColor(item);
                            break;

                        case MapItem.Key2:
                            texture = Tex.keyItem;
                            texColor = World.GetKeyColor(item);
                            break;

                        case MapItem.Key3:
                            texture = Tex.keyItem;
                            texColor = World.GetKeyColor(item);
                            break;

                        case MapItem.Key4:
                            texture = Tex.keyItem;
                            texColor = World.GetKeyColor(item);
                            break;

                        case MapItem.Key5:
                            texture = Tex.keyItem;
                            texColor = World.GetKeyColor(item);
                            break;

                        case MapItem.Key6:
                            texture = Tex.keyItem;
                            texColor = World.GetKeyColor(item);
                            break;

                        case MapItem.Key7:
                            texture = Tex.keyItem;
                            texColor = World.GetKeyColor(item);
                            break;

                        case MapItem.Key8:
                            texture = Tex.keyItem;
                            texColor = World.GetKeyColor(item);
                            break;

                        case MapItem.Tail:
                            texture = Tex.tail;
                            break;

                        case MapItem.Amulet:
                            texture = Tex.amulet;
                            break;

                        case MapItem.Cannon:
                            texture = Tex.cannon;
                            break;

                        case MapItem.Coin:
                            texture = Tex.coin;
                            break;

                        case MapItem.Fish:
                            texture = Tex.fish;
                            break;

                        case MapItem.FlyBlue:
                            texture = Tex.flyBlue;
                            break;

                        case MapItem.FlyRed:
                            texture = Tex.flyRed;
                            break;

                        case MapItem.BoulderFire:
                            texture = Tex.boulderFire;
                            break;

                        case MapItem.BoulderIce:
                            texture = Tex.boulderIce;
                            break;

                        case MapItem.MoverHorz:
                            texture = Tex.mover;
                            break;

                        case MapItem.MoverVert:
                            texture = Tex.mover;
                            break;

                        case MapItem.Bubble:
                            texture = Tex.bubble;
                            break;

                        case MapItem.Zombie:
                            texture = Tex.zombie;
                            break;

                        case MapItem.Skeleton:
                            texture = Tex.skeleton;
                            break;

                        case MapItem.Ninja:
                            texture = Tex.ninja;
                            break;

                        case MapItem.TailSpikes:
                            texture = Tex.tailSpikes;
                            break;

                        case MapItem.ManaSpring:
                            texture = Tex.manaSpring;
                            break;

                        case MapItem.ManaShield:
                            texture = Tex.manaShield;
                            break;
                    }


                    // Only PlayerSpawn sets centered, so its marker appears in the editor and the
                    // method returns before drawing it in the game.
                    if (!Global.editorMode)
                    {
                        if (centered)
                            return;
                    }

                    if (texture != null)
                    {
                        // Plain items draw the top-left 64x64 cell of their texture, tinted by
                        // texColor, which is white except for keys.
                        Global.spriteBatch.Draw(texture,
                                new Rectangle(sx,
                                    sy, World.tileSize,
                                    World.tileSize), new Rectangle(0, 0, World.tileSize,
                                    World.tileSize), texColor);

                        // The editor also draws a halo around spikes that reaches 16 pixels past
                        // the tile on every side.
                        if (Global.editorMode)
                            if (item == MapItem.Spike)
                            {
                                Global.spriteBatch.Draw(Tex.spikeAround,
                                new Rectangle(sx - 16,
                                    sy - 16, World.tileSize + 32,
                                    World.tileSize + 32), new Rectangle(0, 0, World.tileSize + 32,
                                    World.tileSize + 32), Color.White);
                            }
                    }


                    if (Global.editorMode)
                    {
                        if (item == MapItem.Switch2)
                            Global.spriteBatch.DrawString(Global.font1,
                                "2", new Vector2(sx + 16, sy + 8),
                                new Color(255, 255, 255, 192));

                        if (item == MapItem.MoverVert)
                            Global.spriteBatch.DrawString(Global.font1,
                                "V", new Vector2(sx + 16, sy + 8),
                                new Color(255, 255, 255, 192));
                    }


                    // Amulets, the max-health and max-mana upgrades and tails emit a coloured glow
                    // particle on one update in four, and not in the editor or while a menu is
                    // open.
                    if (!Global.editorMode && !Menu.active)
                    {
                        if (Global.updateCounter % 4 == ((sx + sy) % 4))
                        {
                            if (item == MapItem.Amulet)
                                Particle.ParticleGlow(new Vector2(sx + 32, sy + 32), 28.0f, Color.Yellow);

                            if (item == MapItem.HealthMax)
                                Particle.ParticleGlow(new Vector2(sx + 32, sy + 32), 28.0f, Color.Red);

                            if (item == MapItem.ManaMax)
                                Particle.ParticleGlow(new Vector2(sx + 32, sy + 32), 28.0f, Color.Cyan);

                            if (item == MapItem.Tail)
                                Particle.ParticleGlow(new Vector2(sx + 32, sy + 32), 28.0f, Color.Lime);
                        }
                    }

            break;

            }

        }



        /// <summary>
        /// Wrapper that takes tile coordinates. It skips empty tiles and, in the game, items whose
        /// tile is activated, except switches, whose activated flag only marks a press. A locked
        /// tile shows a lock tinted with its item's key colour instead of the item, and in the
        /// editor activated items get a shadowed circle marker.
        /// </summary>
        public static void DrawItem(int x, int y, Tile atile)
        {
            if (atile.item == MapItem.None)
                return;

            if (!Global.editorMode)
            {
                // items like switches are editable in editor
                if (atile.item != MapItem.Switch && atile.item != MapItem.Switch2)
                {
                    if (atile.activated)
                        return;
                }
            }

            if (atile.breakable == MapBreak.Locked)
            {
                Color color = GetKeyColor(atile.item);
                // The three-argument Draw scales the whole lock texture into the tile.
                Global.spriteBatch.Draw(Tex.lockItem,
                    new Rectangle(x * World.tileSize, y * World.tileSize,
                        World.tileSize, World.tileSize), color);
            }
            else
            {
                // The tile coordinates are turned into pixels for the pixel-based overload, and
                // the tile is passed along so that portal and switch state can be read.
                World.DrawItem(x * World.tileSize, y * World.tileSize,
                    atile.item, atile);

                if (Global.editorMode)
                {
                    if (atile.activated)
                    {
                        Global.spriteBatch.Draw(Tex.circle,
                                new Rectangle(x * World.tileSize + 2, y * World.tileSize + 2,
                                    World.tileSize, World.tileSize), new Rectangle(0, 0, World.tileSize,
                                    World.tileSize), new Color(0, 0, 0, 255));

                        Global.spriteBatch.Draw(Tex.circle,
                                new Rectangle(x * World.tileSize, y * World.tileSize,
                                    World.tileSize, World.tileSize), new Rectangle(0, 0, World.tileSize,
                                    World.tileSize), new Color(255, 255, 255, 255));
                    }
                }
            }
        }

        /// <summary>
        /// Maps the eight key items to the tints used for both keys and their locks. Key8 uses
        /// tileSize (64) for each channel, a dark grey, and every other item gets white.
        /// </summary>
        public static Color GetKeyColor(MapItem item)
        {
            switch (item)
            {
                case MapItem.Key1:
                    return Color.Red;

                case MapItem.Key2:
                    return Color.Lime;

                case MapItem.Key3:
                    return Color.Blue;

                case MapItem.Key4:
                    return Color.Magenta;

                case MapItem.Key5:
                    return Color.Cyan;

                case MapItem.Key6:
                    return Color.Yellow;

                case MapItem.Key7:
                    return Color.White;

                case MapItem.Key8:
                    return new Color(World.tileSize, World.tileSize, World.tileSize);

                default:
                    return Color.White;
            }
        }

        /// <summary>
        /// Returns the key's slot 0..7 for Key1 to Key8, or -1 for any other item.
        /// </summary>
        public static int IsKey(MapItem item)
        {
            switch (item)
            {
                case MapItem.Key1:
                    return 0;

                case MapItem.Key2:
                    return 1;

                case MapItem.Key3:
                    return 2;

                case MapItem.Key4:
                    return 3;

                case MapItem.Key5:
                    return 4;

                case MapItem.Key6:
                    return 5;

                case MapItem.Key7:
                    return 6;

                case MapItem.Key8:
                    return 7;

                default:
                    return -1;
            }
        }

        /// <summary>
        /// Marks a run of tiles blocked from (x1, y1) to (x2, y2) by stepping one tile on each axis
        /// that has not yet reached its target, so the path runs diagonally first and then
        /// straight. From (0,0) to (3,1) it marks (0,0), (1,1), (2,1) and (3,1). Both ends must lie
        /// inside the grid; equal ends mark only that tile.
        /// </summary>
        public static void DrawLine(int x1, int y1, int x2, int y2)
        {
            tile[x1, y1].SetBlocked();
            do
            {
                if (x1 < x2)
                    x1++;
                if (x1 > x2)
                    x1--;
                if (y1 < y2)
                    y1++;
                if (y1 > y2)
                    y1--;

                tile[x1, y1].SetBlocked();
            } while (x1 != x2 || y1 != y2);
        }

        /// <summary>
        /// Draws a 16-pixel outline inside tile (x, y) from the 64x64 Tex.overlay atlas wherever a
        /// neighbour differs according to BorderMatch. A side that differs gets its 32-pixel middle
        /// strip, plus 16-pixel end pieces where the neighbour across that end matches. Each corner
        /// then gets an outer piece when both of its sides differ, or an inner piece from the
        /// centre of the atlas when both sides match but the diagonal does not.
        /// </summary>
        public static void DrawBorder(Texture2D texture, int x, int y, Color color)
        {
            int sx = x * World.tileSize;
            int sy = y * World.tileSize;

            bool fail;
            bool fail2;
            bool fail3;

            // left edge
            if (!World.BorderMatch(x, y, x - 1, y))
            {
                Global.spriteBatch.Draw(Tex.overlay,
                        new Rectangle(sx,
                            sy + 16, 16,
                            32), new Rectangle(0, 16, 16,
                            32), color);

                if (World.BorderMatch(x, y, x, y - 1))
                {
                    Global.spriteBatch.Draw(Tex.overlay,
                        new Rectangle(sx,
                            sy, 16,
                            16), new Rectangle(0, 16, 16,
                            16), color);
                }

                if (World.BorderMatch(x, y, x, y + 1))
                {
                    Global.spriteBatch.Draw(Tex.overlay,
                        new Rectangle(sx,
                            sy + 48, 16,
                            16), new Rectangle(0, 32, 16,
                            16), color);
                }
            }

            // right side
            if (!World.BorderMatch(x, y, x + 1, y))
            {
                Global.spriteBatch.Draw(Tex.overlay,
                        new Rectangle(sx + 48,
                            sy + 16, 16,
                            32), new Rectangle(48, 16, 16,
                            32), color);

                if (World.BorderMatch(x, y, x, y - 1))
                {
                    Global.spriteBatch.Draw(Tex.overlay,
                        new Rectangle(sx + 48,
                            sy, 16,
                            16), new Rectangle(48, 16, 16,
                            16), color);
                }

                if (World.BorderMatch(x, y, x, y + 1))
                {
                    Global.spriteBatch.Draw(Tex.overlay,
                        new Rectangle(sx + 48,
                            sy + 48, 16,
                            16), new Rectangle(48, 32, 16,
                            16), color);
                }
            }

            // top
            if (!World.BorderMatch(x, y, x, y - 1))
            {
                Global.spriteBatch.Draw(Tex.overlay,
                        new Rectangle(sx + 16,
                            sy, 32,
                            16), new Rectangle(16, 0, 32,
                            16), color);

                if (World.BorderMatch(x, y, x - 1, y))
                {
                    Global.spriteBatch.Draw(Tex.overlay,
                        new Rectangle(sx,
                            sy, 16,
                            16), new Rectangle(16, 0, 16,
                            16), color);
                }

                if (World.BorderMatch(x, y, x + 1, y))
                {
                    Global.spriteBatch.Draw(Tex.overlay,
                        new Rectangle(sx + 48,
                            sy, 16,
                            16), new Rectangle(32, 0, 16,
                            16), color);
                }
            }

            // bottom
            if (!World.BorderMatch(x, y, x, y + 1))
            {
                Global.spriteBatch.Draw(Tex.overlay,
                        new Rectangle(sx + 16,
                            sy + 48, 32,
                            16), new Rectangle(16, 48, 32,
                            16), color);

                if (World.BorderMatch(x, y, x - 1, y))
                {
                    Global.spriteBatch.Draw(Tex.overlay,
                        new Rectangle(sx,
                            sy + 48, 16,
                            16), new Rectangle(16, 48, 16,
                            16), color);
                }

                if (World.BorderMatch(x, y, x + 1, y))
                {
                    Global.spriteBatch.Draw(Tex.overlay,
                        new Rectangle(sx + 48,
                            sy + 48, 16,
                            16), new Rectangle(32, 48, 16,
                            16), color);
                }
            }


            // Upper-left corner: fail and fail2 are the left and top sides and fail3 is the
            // diagonal. With left and top matching but the up-left tile different, the inner piece
            // at source (16,16) fills the notch.
            fail = !World.BorderMatch(x, y, x - 1, y);
            fail2 = !World.BorderMatch(x, y, x, y - 1);
            fail3 = !World.BorderMatch(x, y, x - 1, y - 1);

            if (fail)
            {
                if (fail2)
                {
                    Global.spriteBatch.Draw(Tex.overlay,
                            new Rectangle(sx,
                                sy, 16,
                                16), new Rectangle(0, 0, 16,
                                16), color);
                }
            }

            if (!fail && !fail2)
            {
                if (fail3)
                {
                    Global.spriteBatch.Draw(Tex.overlay,
                            new Rectangle(sx,
                                sy, 16,
                                16), new Rectangle(16, 16, 16,
                                16), color);
                }
            }

            // Same corner test for the upper right, using source (48,0) for the outer piece and
            // (32,16) for the inner one.
            fail = !World.BorderMatch(x, y, x + 1, y);
            fail2 = !World.BorderMatch(x, y, x, y - 1);
            fail3 = !World.BorderMatch(x, y, x + 1, y - 1);

            if (fail)
            {
                if (fail2)
                {
                    Global.spriteBatch.Draw(Tex.overlay,
                            new Rectangle(sx + 48,
                                sy, 16,
                                16), new Rectangle(48, 0, 16,
                                16), color);
                }
            }

            if (!fail && !fail2)
            {
                if (fail3)
                {
                    Global.spriteBatch.Draw(Tex.overlay,
                            new Rectangle(sx + 48,
                                sy, 16,
                                16), new Rectangle(32, 16, 16,
                                16), color);
                }
            }

            // Same test for the lower left, using (0,48) for the outer piece and (16,32) for the
            // inner one.
            fail = !World.BorderMatch(x, y, x - 1, y);
            fail2 = !World.BorderMatch(x, y, x, y + 1);
            fail3 = !World.BorderMatch(x, y, x - 1, y + 1);

            if (fail)
            {
                if (fail2)
                {
                    Global.spriteBatch.Draw(Tex.overlay,
                            new Rectangle(sx,
                                sy + 48, 16,
                                16), new Rectangle(0, 48, 16,
                                16), color);
                }
            }

            if (!fail && !fail2)
            {
                if (fail3)
                {
                    Global.spriteBatch.Draw(Tex.overlay,
                            new Rectangle(sx,
                                sy + 48, 16,
                                16), new Rectangle(16, 32, 16,
                                16), color);
                }
            }

            // Same test for the lower right, using (48,48) for the outer piece and (32,32) for the
            // inner one.
            fail = !World.BorderMatch(x, y, x + 1, y);
            fail2 = !World.BorderMatch(x, y, x, y + 1);
            fail3 = !World.BorderMatch(x, y, x + 1, y + 1);

            if (fail)
            {
                if (fail2)
                {
                    Global.spriteBatch.Draw(Tex.overlay,
                            new Rectangle(sx + 48,
                                sy + 48, 16,
                                16), new Rectangle(48, 48, 16,
                                16), color);
                }
            }

            if (!fail && !fail2)
            {
                if (fail3)
                {
                    Global.spriteBatch.Draw(Tex.overlay,
                            new Rectangle(sx + 48,
                                sy + 48, 16,
                                16), new Rectangle(32, 32, 16,
                                16), color);
                }
            }
        }


        //  MISC

        public static bool BorderMatch(int x1, int y1, int x2, int y2)
        {
            // Two tiles match only when they agree on all three traits: vine texture, dirt
            // breakability and being open (MapBlock.No). GetTileEdge clamps, so a neighbour
            // outside the map is compared as the nearest edge tile, often the tile itself.
            if ((GetTileEdge(x1, y1).texture == Tex.vine) !=
                (GetTileEdge(x2, y2).texture == Tex.vine))
                return false;

            if ((GetTileEdge(x1, y1).breakable == MapBreak.Dirt) !=
                (GetTileEdge(x2, y2).breakable == MapBreak.Dirt))
                return false;

            if ((GetTileEdge(x1, y1).block == MapBlock.No) !=
                (GetTileEdge(x2, y2).block == MapBlock.No))
                return false;

            return true;
        }



        // WORLD
        // WORLD
        // WORLD

        public static void ReleaseWorld()
        {
            // Replaces the grid with new Tile objects sized by the current width and height, so
            // those two values must be set first, as LoadLevel does; the old tiles are dropped.
            int i, j;

            // reset tile data
            tile = new Tile[width, height];
            for (j = 0; j < height; j++)
                for (i = 0; i < width; i++)
                    tile[i, j] = new Tile();
        }

        /// <summary>
        /// Starts play on the loaded level: ResetWorld clears runtime tile and pool state,
        /// SpawnPlayer rebuilds the player at the profile's spawn tile, and the A button starts out
        /// disabled.
        /// </summary>
        public static void Initialize()
        {
            ResetWorld();

            SpawnPlayer();
            
            player.disableAButton = true;
        }

        //

        public static void SpawnPlayer()
        {
            // The head starts tallseg * 32 = 224 pixels above the centre of the spawn tile.
            const int tallseg = 5 + 2;
            int i;

            // The tail and body objects are kept across spawns and only reset; they are allocated
            // just the first time.
            if (player.tail == null)
                player.tail = new Tail();
            else
                player.tail.Reset();

            if (player.body == null)
                player.body = new Body();
            else
                player.body.Reset();

            // The tail length grows with the profile's maxTail value, so maxTail 3 gives 35
            // segments.
            player.tailLength = 32 + Profile.stats.maxTail;
            for (i = 0; i < player.tailLength; i++)
                player.tail.CreateSegment();

            player.SetTailSize();
            player.body.CreatePlayerBody();

            int tmx = Profile.stats.spawnX;
            int tmy = Profile.stats.spawnY;

            Segment seg;
            // Each segment sits one radius from the previous one along angle, which then changes:
            // +5 for the first five segments and +45 after that, and once it reaches 360 it drops
            // by 30 until it falls to 180 or below, then stays at 180. Traced, segments 1 to 5 use
            // 245 to 265, segment 6 uses 310, 7 uses 355, 8 uses 40, 9 uses 10, then 340 falling
            // by 30 to 190 at segment 15, 160 at 16, and 180 from 17 on.
            int angle = 240;
            bool gomax= false;

            for (i = 0; i < player.tailLength; i++)
            {
                seg = player.tail.segment[i];

                if (i == 0)
                {
                    seg.position = new Vector2((float)tmx * World.tileSize + 32,
                        (float)tmy * World.tileSize + 32 - tallseg * 32);
                }
                else
                {
                    // The offset is the angleLookup entry for angle % 360 scaled by this segment's
                    // radius, so the 400 reached at segment 8 reads entry 40.
                    seg.position = player.tail.segment[i - 1].position + (Global.angleLookup[angle % 360] * seg.radius);
                }

                if (gomax)
                {
                    if (angle > 180)
                    {
                        angle -= 30;
                    }
                    else
                        angle = 180;
                }
                else
                {
                    if (i < 5)
                        angle += 5;
                    else
                        angle += 45;
                }
                if (angle >= 360)
                {
                    gomax = true;
                }
            }

            // start the tail at rest
            for (i = 0; i < player.tailLength; i++)
            {
                seg = player.tail.segment[i];
                seg.oldPosition = seg.position;
            }

            player.position = player.tail.segment[0].position;

            // Each max-health or max-mana upgrade adds 20 to a base of 80, so a maxHealth of 2
            // gives 120.
            player.healthMax = 80.0f + Profile.stats.maxHealth * 20.0f;
            player.manaMax = 80.0f + Profile.stats.maxMana * 20.0f;
        }

        /// <summary>
        /// Scans rows from top to bottom and each row from left to right, returning the first
        /// match. On a miss mx and my stay 0 and the result is false, so only the return value
        /// tells whether (0,0) is a real hit.
        /// </summary>
        public static bool FindItem(MapItem item, out int mx, out int my)
        {
            mx = 0;
            my = 0;

            int x;
            int y;

            Tile atile;

            for (y = 0; y < height; y++)
            {
                for (x = 0; x < width; x++)
                {
                    atile = tile[x, y];

                    if (atile.item == item)
                    {
                        mx = x;
                        my = y;

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Searches only within 12 tiles of the position's tile on each axis, a 25x25 window
        /// clipped to the map, and keeps the tile whose centre is nearest by squared distance. A
        /// tie keeps the earlier hit in row order, and mx and my stay -1 when nothing is found.
        /// </summary>
        public static void FindClosestMapItem(Vector2 position, out int mx, out int my, MapItem item)
        {
            mx = -1;
            my = -1;

            float distance = 0;
            int x;
            int y;
            Vector2 targetPosition;
            float distance2;

            int minX = (int)(position.X / tileSize) - 12;
            int minY = (int)(position.Y / tileSize) - 12;
            int maxX = (int)(position.X / tileSize) + 12;
            int maxY = (int)(position.Y / tileSize) + 12;

            if (minX < 0)
                minX = 0;
            if (maxX >= World.width)
                maxX = World.width - 1;
            if (minY < 0)
                minY = 0;
            if (maxY >= World.height)
                maxY = World.height - 1;

            for (y = minY; y <= maxY; y++)
            {
                for (x = minX; x <= maxX; x++)
                {
                    if (tile[x, y].item == item)
                    {
                        targetPosition = new Vector2(
                            x * World.tileSize + 32,
                            y * World.tileSize + 32);

                        targetPosition -= position;
                        distance2 = targetPosition.LengthSquared();

                        if (mx == -1 || distance2 < distance)
                        {
                            mx = x;
                            my = y;
                            distance = distance2;
                        }
                    }
                }

            }
        }




        // everything
        // everything
        // everything

        public static void Update()
        {
            // The player and lighting still update in the editor; everything after the editor
            // check runs only in play.
            player.Update();
            Lighting.Update();

            // do not update the world when in editor mode
            if (Global.editorMode)
                return;

            for (int i = 0; i < numMob; i++)
                if (mob[i].active)
                    mob[i].Update();

            for (int i = 0; i < numBullet; i++)
                if (bullet[i].active)
                    bullet[i].Update();

            // Without threading, particles update here in slot order, stopping at the first null
            // slot; otherwise Particle.Process handles the particle update.
            if (!Global.threaded)
            {
                for (int i = 0; i < maxParticle; i++)
                {
                    if (particle[i] == null)
                        break;

                    if (particle[i].active)
                        particle[i].Update();
                }
            }
            else
            {
                // start up the thread method to iterate all the particles
                Particle.Process();
            }

            // ScanMap spawns mobs and restores tiles near the player, and RandomParticles may then
            // add one rain drop.
            ScanMap();

            RandomParticles();

            // night time changing logic
            dayTimer += Global.moveAmount;

            // The phases alternate: night ends once dayTimer passes 120 and day ends once it
            // passes 180, and the timer restarts at 0 at each flip.
            if (nighttime)
            {
                if (dayTimer > 2.0f * 60.0f)
                {
                    dayTimer = 0.0f;

                    nighttime = !nighttime;
                }
            }
            else
            {
                if (dayTimer > 3.0f * 60.0f)
                {
                    dayTimer = 0.0f;

                    nighttime = !nighttime;
                }
            }
        }



        // MOB
        // MOB
        // MOB

        public static int CreateMob()
        {
            // Reuses the first inactive slot below numMob, or else takes slot numMob and raises
            // the count. With numMob = 3 and slot 1 inactive it returns 1 and numMob stays 3; with
            // all three active it returns 3 and numMob becomes 4. It returns -1 only when numMob
            // has reached maxMob and every slot is active.
            int index;

            // try and find an inactive mob else grab the next mob and increase total count
            for (index = 0; index < numMob; index++)
                if (World.mob[index].active == false)
                    break;

            if (index == maxMob)
                return -1;

            // Existing slot objects are reset in place rather than replaced.
            if (World.mob[index] == null)
                World.mob[index] = new Mob();
            else
                World.mob[index].Reset();

            World.mob[index].active = true;
            // The stored index lets the mob be found again by its slot number, as ScanTile does
            // when it links gate parts through linkMob.
            World.mob[index].index = index;

            if (index >= numMob)
                numMob = index + 1;

            return index;
        }

        /// <summary>
        /// Wrapper around CreateMob that gives null instead of -1 when the pool is full.
        /// </summary>
        public static void CreateMob(out Mob amob)
        {
            int index;

            index = World.CreateMob();
            if (index == -1)
            {
                amob = null;
                return;
            }

            amob = World.mob[index];
        }


        // BULLET

        // search for a bullet that has been tossed out i.e. !active
        // if none exists grab the next one and extend total count
        public static int CreateBullet()
        {
            // Same slot policy as CreateMob, applied to the bullet pool and numBullet.
            int index;

            // try and find an inactive bullet else grab the next bullet and increase total count
            for (index = 0; index < numBullet; index++)
                if (World.bullet[index].active == false)
                    break;

            if (index == maxBullet)
                return -1;

            if (World.bullet[index] == null)
                World.bullet[index] = new Bullet();
            else
                World.bullet[index].Reset();

            World.bullet[index].active = true;
            World.bullet[index].index = index;

            if (index >= numBullet)
                numBullet = index + 1;

            return index;
        }


        // PARTICLE
        public static int CreateParticle()
        {
            // No particles are made while a menu is open, in the editor or while frozen, and
            // callers get -1 in those cases.
            if (Menu.active)
                return -1;

            if (Global.editorMode)
                return -1;

            if (Global.freeze)
                return -1;

            // Unlike mobs and bullets, the search covers all maxParticle slots, not only those
            // below numParticle. It holds each slot's lock while inspecting it, and again while
            // claiming the chosen slot.
            int index;

            // try and find an inactive particle else grab the next particle and increase total count
            for (index = 0; index < maxParticle; index++)
            {
                lock (particleLocker[index])
                {
                    if (particle[index] == null)
                        break;

                    if (!particle[index].active)
                        break;
                }
            }

            if (index == maxParticle)
                return -1;

            lock (particleLocker[index])
            {
                if (particle[index] == null)
                    particle[index] = new Particle();
                else
                    particle[index].Reset();

                particle[index].active = true;
                particle[index].index = index;
            }

            // numParticle only grows here; ResetWorld sets it back to 0.
            if (index >= numParticle)
                numParticle = index + 1;

            return index;
        }

        /// <summary>
        /// Wrapper around CreateParticle that gives null instead of -1.
        /// </summary>
        public static void CreateParticle(out Particle aparticle)
        {
            int index;

            index = World.CreateParticle();
            if (index == -1)
            {
                aparticle = null;
                return;
            }

            aparticle = World.particle[index];
        }


        // LINE

        public static int CreateLine()
        {
            // Same slot choice as the other pools, but a new Line object is always stored in the
            // chosen slot, so a Line reference taken earlier no longer refers to the object held
            // in that slot.
            int index;

            // try and find an inactive line else grab the next line and increase total count
            for (index = 0; index < numLine; index++)
                if (line[index].active == false)
                    break;

            if (index == maxLine)
                return -1;

            if (index + 1 > numLine)
                numLine = index + 1;

            line[index] = new Line();
            line[index].active = true;
            line[index].index = index;

            return index;
        }

        /// <summary>
        /// Wrapper around CreateLine that gives null instead of -1 when all maxLine slots are
        /// active.
        /// </summary>
        public static void CreateLine(out Line aline)
        {
            int index;

            index = World.CreateLine();
            if (index == -1)
            {
                aline = null;
                return;
            }

            aline = World.line[index];
        }

        /// <summary>
        /// Endpoints given in whole tiles land on tile corners, so (2, 3) becomes pixel (128, 192);
        /// Calc runs only after both points are set.
        /// </summary>
        public static void CreateLine(int x1, int y1, int x2, int y2)
        {
            Line cline;

            CreateLine(out cline);
            if (cline == null)
                return;

            cline.point1 = new Vector2(x1 * World.tileSize, y1 * World.tileSize);
            cline.point2 = new Vector2(x2 * World.tileSize, y2 * World.tileSize);
            cline.Calc();
        }

        /// <summary>
        /// The endpoints are already in pixels and are stored unchanged before Calc.
        /// </summary>
        public static void CreateLine(Vector2 pt1, Vector2 pt2)
        {
            Line cline;

            CreateLine(out cline);
            if (cline == null)
                return;

            cline.point1 = pt1;
            cline.point2 = pt2;
            cline.Calc();
        }

        /// <summary>
        /// Float tile coordinates can place points inside tiles, so 2.5 becomes 160 pixels; the
        /// type is set before Calc runs.
        /// </summary>
        public static void CreateLine(float x1, float y1, float x2, float y2, LineType type)
        {
            Line cline;

            CreateLine(out cline);
            if (cline == null)
                return;

            cline.type = type;
            cline.point1 = new Vector2(x1 * tileSize, y1 * tileSize);
            cline.point2 = new Vector2(x2 * tileSize, y2 * tileSize);
            cline.Calc();
        }

        /// <summary>
        /// SaveLevel writes this count before it writes only the active lines, so the count matches
        /// the records that follow it.
        /// </summary>
        public static int GetActiveLineCount()
        {
            int i;
            int count = 0;

            for (i = 0; i < numLine; i++)
            {
                if (World.line[i].active)
                    count++;
            }

            return count;
        }

        // RESET WORLD for reinitializing after level change
        public static void ResetWorld()
        {
            // Restores each tile's runtime state and then marks again as activated the tiles that
            // Profile.stats.IsActivated reports, so those stay activated across the reset. Every
            // mob, particle and bullet slot is deactivated and the three counts are zeroed; lines
            // and the grid itself are kept.
            int i;

            // reset all tile information
            for (int j = 0; j < height; j++)
            {
                for (i = 0; i < width; i++)
                {
                    tile[i, j].activated = false;
                    tile[i, j].broken = false;
                    tile[i, j].health = 100.0f;

                    tile[i, j].respawnTimer = 0;

                    tile[i, j].destructRespawn = 0.0f;

                    if (Profile.stats.IsActivated(i, j))
                        tile[i, j].activated = true;
                }
            }

            // remove any bullets, mobs or particles
            numBullet = 0;
            numMob = 0;
            numParticle = 0;


            for (i = 0; i < maxMob; i++)
                World.mob[i].active = false;

            for (i = 0; i < maxParticle; i++)
                World.particle[i].active = false;

            for (i = 0; i < maxBullet; i++)
                World.bullet[i].active = false;

            Camera.firstFrame = true;
        }


        // MAP I/O

        /// <summary>
        /// Writes the whole world in the format LoadLevel reads. The world is already 512x512, so
        /// LoadLevel centres it at offset 0 and every tile and line comes back where it was. Only
        /// active lines are written, since the editor deactivates removed ones. It returns false
        /// only if the file cannot be opened.
        /// </summary>
        public static bool SaveLevel()
        {
            int i, x, y;
            Tile atile;

            FileStream sw = null;

            try
            {
                sw = new FileStream(GetLevelFileName(), FileMode.Create, FileAccess.Write);
            }
            catch
            {
                return false;
            }

            BinaryWriter writer = new BinaryWriter(sw);

            // Layout: version, width and height, then six ints per tile in row order (block,
            // texture index, breakable, border, item, terrain), then the active line count and,
            // for each line, its type and four floats. LoadLevel reads back the same order.
            writer.Write(saveVersion);
            writer.Write(World.width);
            writer.Write(World.height);

            for (y = 0; y < World.height; y++)
            {
                for (x = 0; x < World.width; x++)
                {
                    atile = World.tile[x, y];

                    writer.Write((int)atile.block);
                    // Textures are stored as their index in the texture table; LoadLevel turns the
                    // index back through Tex.textureArray.
                    writer.Write(Tex.GetTextureIndex(atile.texture));
                    writer.Write((int)atile.breakable);
                    writer.Write((int)atile.border);
                    writer.Write((int)atile.item);
                    writer.Write((int)atile.terrain);
                }
            }

            writer.Write(GetActiveLineCount());
            for (i = 0; i < numLine; i++)
            {
                // Inactive slots are skipped, so line slot numbers are not kept: LoadLevel numbers
                // the lines again from 0.
                if (!line[i].active)
                    continue;

                writer.Write((int)line[i].type);
                writer.Write(line[i].point1.X);
                writer.Write(line[i].point1.Y);
                writer.Write(line[i].point2.X);
                writer.Write(line[i].point2.Y);
            }

            writer.Close();
            sw.Close();

            return true;
        }

        /// <summary>
        /// Levels live in the Data folder beside the game, wherever it is started from.
        /// </summary>
        public static string GetLevelFileName()
        {
            // With onLevel = 3 this gives Data/Level3.dat under AppContext.BaseDirectory.
            return Path.Combine(AppContext.BaseDirectory, "Data", string.Format("Level{0}.dat", World.onLevel));
        }

        /// <summary>
        /// Returns false only when the file cannot be opened. Otherwise it rebuilds the grid, fills
        /// it from the file, replaces the lines from slot 0 and runs ProcessLevel.
        /// </summary>
        public static bool LoadLevel()
        {
            int i, x, y;
            Tile atile;

            int offsetx = 0;
            int offsety = 0;

            int loadw;
            int loadh;

            string filename = GetLevelFileName();

            FileStream sr = null;

            try
            {
                sr = new FileStream(filename, FileMode.Open, FileAccess.Read);
            }
            catch
            {
                return false;
            }

            BinaryReader reader = new BinaryReader(sr);

            openVersion = reader.ReadInt32();

            loadw = reader.ReadInt32();
            loadh = reader.ReadInt32();

            // The grid is 512x512 whatever the file holds; the file's own size only sets the
            // offset that centres it. A 256-wide file gets offsetx = -(128 - 256) = 128, so file
            // column 0 lands on grid column 128, and a 1024-wide file gets -256.
            World.width = 512;
            World.height = 512;

            offsetx = 0;
            offsety = 0;

            offsetx = -(loadw / 2 - World.width / 2);
            offsety = -(loadh / 2 - World.height / 2);

            ReleaseWorld();
            // File tiles that fall outside the grid are read into this scratch tile and discarded,
            // which keeps the reader aligned on the six ints that every tile occupies.
            Tile blockTile = new Tile();

            // load tiles from file
            for (y = 0; y < loadh; y++)
            {
                for (x = 0; x < loadw; x++)
                {
                    if (x + offsetx < 0)
                    {
                        atile = blockTile;
                    }
                    else
                    if (y + offsety < 0)
                    {
                        atile = blockTile;
                    }
                    else
                    if (x + offsetx >= World.width)
                    {
                        atile = blockTile;
                    }
                    else
                    if (y + offsety >= World.height)
                    {
                        atile = blockTile;
                    }
                    else
                    {

                        atile = World.tile[x + offsetx, y + offsety];
                    }


                    atile.block = (MapBlock)reader.ReadInt32();

                    // The stored int indexes Tex.textureArray, the reverse of Tex.GetTextureIndex
                    // in SaveLevel.
                    atile.texture = Tex.textureArray[reader.ReadInt32()];

                    atile.breakable = (MapBreak)reader.ReadInt32();

                    atile.border = (TileBorder)reader.ReadInt32();

                    atile.item = (MapItem)reader.ReadInt32();

                    atile.terrain = (MapTerrain)reader.ReadInt32();
                }
            }

            // load lines
            numLine = reader.ReadInt32();
            // The lines receive the same offset in pixels, so offsetx 128 moves them 8192 pixels
            // to the right.
            for (i = 0; i < numLine; i++)
            {
                line[i] = new Line();
                line[i].active = true;
                line[i].index = i;

                line[i].type = (LineType)reader.ReadInt32();

                line[i].point1.X = reader.ReadSingle() + offsetx * World.tileSize;
                line[i].point1.Y = reader.ReadSingle() + offsety * World.tileSize;
                line[i].point2.X = reader.ReadSingle() + offsetx * World.tileSize;
                line[i].point2.Y = reader.ReadSingle() + offsety * World.tileSize;

                line[i].Calc();
            }

            reader.Close();
            sr.Close();

            // ProcessLevel reads the loaded tiles and lines, so it runs only after both are in
            // place.
            ProcessLevel();

            return true;
        }

        /// <summary>
        /// Returns the same string for every level.
        /// </summary>
        public static string GetLevelName()
        {
            return "???";
        }



        // TILE

        public static Tile GetTile(int x, int y)
        {
            // Positions outside the grid give null rather than an exception; GetTileEdge clamps
            // instead.
            if (x < 0)
                return null;
            if (x >= World.width)
                return null;
            if (y < 0)
                return null;
            if (y >= World.height)
                return null;

            return World.tile[x, y];
        }

        /// <summary>
        /// Counts the active slots below numMob.
        /// </summary>
        public static int GetActiveMobCount()
        {
            int i;
            int count = 0;

            for (i = 0; i < numMob; i++)
            {
                if (World.mob[i].active)
                    count++;
            }

            return count;
        }

        /// <summary>
        /// Clamps each coordinate into the grid, so (-3, 600) on the 512x512 grid reads tile[0,
        /// 511].
        /// </summary>
        public static Tile GetTileEdge(int x, int y)
        {
            if (x < 0)
                x = 0;
            if (y < 0)
                y = 0;
            if (x > World.width-1)
                x = World.width-1;
            if (y > World.height-1)
                y = World.height-1;

            return World.tile[x, y];
        }

        /// <summary>
        /// Same bounds test as GetTile, with the result reported as a bool and the tile returned
        /// through atile.
        /// </summary>
        public static bool GetTile(int x, int y, out Tile atile)
        {
            if (x < 0 || y < 0 || x >= World.width || y >= World.height)
            {
                atile = null;
                return false;
            }

            atile = World.tile[x, y];
            return true;
        }

        /// <summary>
        /// Marks a collected tile both inactive and activated and stamps respawnTimer with
        /// Global.secondCounter; ScanTile clears activated again once enough time has passed and
        /// the tile is out of view.
        /// </summary>
        public static void ActivatePowerUp(int x, int y)
        {
            Tile atile = GetTile(x, y);

            if (atile == null)
                return;

            atile.inactive = true;
            atile.activated = true;
            atile.respawnTimer = Global.secondCounter;
        }

        /// <summary>
        /// Runs on each tile near the player every update. It brings back expired pickups and
        /// broken tiles that are out of view, animates switches, and spawns the mob that an
        /// unactivated item tile stands for. SpawnMob marks the tile activated, so each tile spawns
        /// once until it is re-enabled.
        /// </summary>
        public static void ScanTile(int x, int y)
        {
            int i, j, angle;
            bool scanAround = false;

            Tile atile = World.tile[x, y];

            // check for inactive tile off screen
            if (atile.inactive)
            {
                // A pickup comes back once more than 120 secondCounter units have passed and the
                // tile lies more than four tiles outside the visible range, so the change happens
                // out of view.
                if (Global.secondCounter - atile.respawnTimer > 120)
                    if (x < visibleX1 - 4 || y < visibleY1 - 4 || x > visibleX2 + 4 || y > visibleY2 + 4)
                        atile.activated = false;
            }

            // check for dirt tile off screen
            if (atile.broken)
            {
                // reactive
                if (Global.secondCounter - atile.respawnTimer > 1.0f * 60)
                {
                    // A broken tile waits more than 60 units and needs the same off-screen margin,
                    // then regains full health and has the corners of its 3x3 neighbourhood
                    // recomputed.
                    if (x < visibleX1 - 4 || y < visibleY1 - 4 || x > visibleX2 + 4 || y > visibleY2 + 4)
                    {
                        atile.broken = false;
                        atile.health = 100.0f;

                        ProcessAdjacentCorner(x, y);
                    }
                }
            }


            // For switches, activated means pressed this update, and each scan clears it. While
            // pressed, switched climbs by 1 up to 30, with the sound on the first step from 0;
            // once released it falls by 2, so a fully turned switch is back at 0 after 15 scans.
            if (atile.item == MapItem.Switch || atile.item == MapItem.Switch2)
            {
                if (atile.activated)
                {
                    atile.activated = false;

                    if (atile.switched < 30)
                    {
                        if (atile.switched == 0)
                        {
                            Global.PlaySound("GateOpen");
                        }
                        atile.switched++;
                    }
                }
                else
                {
                    if (atile.switched > 0)
                    {
                        atile.switched-=2;
                        if (atile.switched < 0)
                            atile.switched = 0;
                    }
                }
            }

            // Only tiles that are not activated and hold an item go on to spawn.
            if (atile.activated)
                return;

            if (atile.item == MapItem.None)
                return;

            Mob amob;

            if (atile.item == MapItem.Spike)
            {
                SpawnMob(x, y, out amob);
                if (amob == null)
                    return;

                // The spike gets a random launch angle from 30 to 149 degrees at speed 200. The
                // velocity only sets oldPosition one 1/60 step behind position and is then zeroed,
                // so the launch is held in the gap between the two positions.
                angle = 30 + (Global.random.Next(120));
                amob.type = MobType.Spike;
                amob.velocity = Global.angleLookup[angle] * 200.0f;
                amob.oldPosition = amob.position - (amob.velocity / 60.0f);
                amob.velocity = Vector2.Zero;
            }

            if (atile.item == MapItem.Boulder)
            {
                SpawnMob(x, y, out amob);
                if (amob == null)
                    return;
                amob.type = MobType.Boulder;
                scanAround = true;
            }


            if (atile.item == MapItem.Flower)
            {
                SpawnMob(x, y, out amob);
                if (amob == null)
                    return;
                amob.type = MobType.Flower;

                // Flowers and cannons face the direction GetIdealDirection picks from the walls
                // around them and take their mounting rotation from GetAttachedRotation.
                amob.direction = GetIdealDirection(x, y);
                amob.rotation = GetAttachedRotation(x, y);

                amob.targetDirection = amob.direction;
            }

            if (atile.item == MapItem.Skeleton)
            {
                SpawnMob(x, y, out amob);
                if (amob == null)
                    return;
                amob.type = MobType.Skeleton;
            }

            if (atile.item == MapItem.Zombie)
            {
                SpawnMob(x, y, out amob);
                if (amob == null)
                    return;
                amob.type = MobType.Zombie;
            }

            if (atile.item == MapItem.Ninja)
            {
                SpawnMob(x, y, out amob);
                if (amob == null)
                    return;
                amob.type = MobType.Ninja;
            }

            if (atile.item == MapItem.FlameElemental)
            {
                SpawnMob(x, y, out amob);
                if (amob == null)
                    return;
                amob.type = MobType.Flame;
            }

            if (atile.item == MapItem.FrostElemental)
            {
                SpawnMob(x, y, out amob);
                if (amob == null)
                    return;
                amob.type = MobType.Frost;
            }


            if (atile.item == MapItem.DartShooter)
            {
                SpawnMob(x, y, out amob);
                if (amob == null)
                    return;
                amob.type = MobType.DartShooter;
            }

            if (atile.item == MapItem.FlameShooter)
            {
                SpawnMob(x, y, out amob);
                if (amob == null)
                    return;
                amob.type = MobType.FlameShooter;
            }

            if (atile.item == MapItem.FrostShooter)
            {
                SpawnMob(x, y, out amob);
                if (amob == null)
                    return;
                amob.type = MobType.FrostShooter;
            }

            if (atile.item == MapItem.Fish)
            {
                SpawnMob(x, y, out amob);
                if (amob == null)
                    return;
                amob.type = MobType.Fish;
            }

            if (atile.item == MapItem.FlyBlue)
            {
                SpawnMob(x, y, out amob);
                if (amob == null)
                    return;
                amob.type = MobType.FlyBlue;
            }

            if (atile.item == MapItem.FlyRed)
            {
                SpawnMob(x, y, out amob);
                if (amob == null)
                    return;
                amob.type = MobType.FlyRed;
            }

            if (atile.item == MapItem.Bubble)
            {
                SpawnMob(x, y, out amob);
                if (amob == null)
                    return;
                amob.type = MobType.Bubble;
            }

            if (atile.item == MapItem.BoulderFire)
            {
                SpawnMob(x, y, out amob);
                if (amob == null)
                    return;
                amob.type = MobType.BoulderFire;
            }

            if (atile.item == MapItem.BoulderIce)
            {
                SpawnMob(x, y, out amob);
                if (amob == null)
                    return;
                amob.type = MobType.BoulderIce;
            }

            if (atile.item == MapItem.MoverHorz)
            {
                SpawnMob(x, y, out amob);
                if (amob == null)
                    return;
                amob.type = MobType.MoverHorz;
            }

            if (atile.item == MapItem.MoverVert)
            {
                SpawnMob(x, y, out amob);
                if (amob == null)
                    return;
                amob.type = MobType.MoverVert;
            }

            if (atile.item == MapItem.Gate)
            {
                // A gate spawns four mobs, in this tile and the three below it, and each later
                // part stores the first part's slot in linkMob. If the pool runs out part way, the
                // parts already made remain.
                int first = -1;
                for (i = 0; i < 4; i++)
                {
                    SpawnMob(x, y + i, out amob);
                    if (amob == null)
                        return;
                    amob.type = MobType.Gate;

                    if (i == 0)
                    {
                        first = amob.index;
                    }
                    else
                    {
                        amob.linkMob = first;
                    }
                }

                scanAround = true;
            }

            if (atile.item == MapItem.Cannon)
            {
                SpawnMob(x, y, out amob);
                if (amob == null)
                    return;
                amob.type = MobType.Cannon;

                amob.direction = GetIdealDirection(x, y);
                amob.rotation = GetAttachedRotation(x, y);
                amob.targetDirection = amob.direction;
            }


           
            // Boulders and gates rescan the 11x11 area around them, so neighbouring item tiles
            // spawn in the same update. The recursion ends because every spawn activates its tile,
            // and activated tiles return early.
            if (scanAround)
            {
                for (j = y - 5; j <= y + 5; j++)
                {
                    if (j < 0 || j >= World.height)
                        continue;

                    for (i = x - 5; i <= x + 5; i++)
                    {
                        if (i < 0 || i >= World.width)
                            continue;

                        ScanTile(i, j);
                    }
                }
            }
        }

        /// <summary>
        /// Scans a 64x48 tile window around the player's tile, clamped to the grid, with exclusive
        /// upper bounds. A player at tile (10, 100) scans x from 0 to 41 and y from 76 to 123.
        /// </summary>
        public static void ScanMap()
        {
            int xx, yy;
            int x1, y1, x2, y2;

            int mposx = (int)(World.player.position.X / tileSize);
            int mposy = (int)(World.player.position.Y / tileSize);

            x1 = mposx;
            y1 = mposy;
            x1 = mposx - 32;
            y1 = mposy - 24;

            x2 = mposx;
            y2 = mposy;
            x2 = mposx + 32;
            y2 = mposy + 24;

            if (y1 < 0) y1 = 0;
            if (x1 < 0) x1 = 0;
            if (y2 > World.height) y2 = World.height;
            if (x2 > World.width) x2 = World.width;


            for (yy = y1; yy < y2; yy++)
            {
                for (xx = x1; xx < x2; xx++)
                {
                    ScanTile(xx, yy);
                }
            }
        }

        /// <summary>
        /// Claims a mob, places it at the tile centre with no motion, records its home tile, and
        /// marks the tile activated so that ScanTile does not spawn it again. When the pool is full
        /// amob is null and the tile is left untouched.
        /// </summary>
        public static void SpawnMob(int x, int y, out Mob amob)
        {
            CreateMob(out amob);
            if (amob == null)
                return;
            amob.position = new Vector2((float)x * World.tileSize + 32, (float)y * World.tileSize + 32);
            amob.oldPosition = amob.position;
            amob.spawnPosition = amob.position;
            amob.velocity = Vector2.Zero;
            amob.mapX = x;
            amob.mapY = y;

            Tile atile = World.tile[x, y];
            atile.activated = true;
            atile.inactive = false;
        }




        // BORDERS

        public static void ProcessAllCorner()
        {
            // Sets blocked and blockSight on every tile before the corner pass; ProcessCorner then
            // sets the same two flags again for each tile at its end.
            int i;
            // test real quick to see blocked tiles
            for (int j = 0; j < height; j++)
                for (i = 0; i < width; i++)
                {
                    tile[i, j].blocked = tile[i, j].IsBlocked();
                    tile[i, j].blockSight = tile[i, j].BlockSight();
                }

            // test rounded corners
            for (int j = 0; j < height; j++)
                for (i = 0; i < width; i++)
                    ProcessCorner(i, j);
        }

        /// <summary>
        /// Recomputes one tile's rounded-corner flags and dirtUpperLeft from its neighbours;
        /// positions outside the grid are ignored.
        /// </summary>
        public static void ProcessCorner(int x, int y)
        {
            Tile atile = GetTile(x, y);
            if (atile == null)
                return;

            atile.roundUL = false;
            atile.roundUR = false;
            atile.roundBL = false;
            atile.roundBR = false;

            atile.dirtUpperLeft = false;

            // BEVEL
            // BEVEL
            // BEVEL
            if (atile.block == MapBlock.Bevel)
            {
                // A bevel tile rounds a single corner, the one facing away from two solid sides,
                // so solid right and below gives roundUL. Neighbours that are not bevels
                // themselves are tried first; only when no pair of those matches are all colliding
                // neighbours considered. Pairs are tried in the order UL, UR, BL, BR.
                if (Collision.IsTileCollisionNoBevel(x + 1, y) &&
                    Collision.IsTileCollisionNoBevel(x, y + 1))
                {
                    atile.roundUL = true;
                }
                else if (Collision.IsTileCollisionNoBevel(x - 1, y) &&
                    Collision.IsTileCollisionNoBevel(x, y + 1))
                {
                    atile.roundUR = true;
                }
                else if (Collision.IsTileCollisionNoBevel(x + 1, y) &&
                    Collision.IsTileCollisionNoBevel(x, y - 1))
                {
                    atile.roundBL = true;
                }
                else if (Collision.IsTileCollisionNoBevel(x - 1, y) &&
                    Collision.IsTileCollisionNoBevel(x, y - 1))
                {
                    atile.roundBR = true;
                }
                else if (Collision.IsTileCollision(x + 1, y) &&
                    Collision.IsTileCollision(x, y + 1))
                {
                    atile.roundUL = true;
                }
                else if (Collision.IsTileCollision(x - 1, y) &&
                    Collision.IsTileCollision(x, y + 1))
                {
                    atile.roundUR = true;
                }
                else if (Collision.IsTileCollision(x + 1, y) &&
                    Collision.IsTileCollision(x, y - 1))
                {
                    atile.roundBL = true;
                }
                else if (Collision.IsTileCollision(x - 1, y) &&
                    Collision.IsTileCollision(x, y - 1))
                {
                    atile.roundBR = true;
                }
            }
            // NOT BEVEL
            else
            {
                // A normal tile rounds each corner whose two side neighbours and diagonal are all
                // open, so an isolated tile gets all four, while a tile with solid ground on its
                // left gets neither left corner.
                if (!Collision.IsTileCollision(x - 1, y) &&
                    !Collision.IsTileCollision(x - 1, y - 1) &&
                    !Collision.IsTileCollision(x, y - 1))
                {
                    atile.roundUL = true;
                }


                if (!Collision.IsTileCollision(x + 1, y) &&
                    !Collision.IsTileCollision(x + 1, y - 1) &&
                    !Collision.IsTileCollision(x, y - 1))
                {
                    atile.roundUR = true;
                }


                if (!Collision.IsTileCollision(x - 1, y) &&
                    !Collision.IsTileCollision(x - 1, y + 1) &&
                    !Collision.IsTileCollision(x, y + 1))
                {
                    atile.roundBL = true;
                }


                if (!Collision.IsTileCollision(x + 1, y) &&
                    !Collision.IsTileCollision(x + 1, y + 1) &&
                    !Collision.IsTileCollision(x, y + 1))
                {
                    atile.roundBR = true;
                }
            }

            // DIRT
            if (atile.breakable == MapBreak.Dirt && !atile.broken)
            {
                // An intact dirt tile sets dirtUpperLeft when its left, up-left and upper
                // neighbours all collide; the x > 0 and y > 0 tests leave out the top row and the
                // left column.
                if (x > 0 && y > 0 &&
                    Collision.IsTileCollision(x - 1, y) &&
                    Collision.IsTileCollision(x - 1, y - 1) &&
                    Collision.IsTileCollision(x, y - 1))
                {
                    atile.dirtUpperLeft = true;
                }
            }
            else
            {
                // Any other colliding tile sets it when the tile up-left of it or directly above
                // it is dirt, so DrawDirt's corner blob spills from the dirt onto the solid tile.
                if (Collision.IsTileCollision(x, y))
                {
                    if (IsTileDirt(x - 1, y - 1) ||
                        IsTileDirt(x, y - 1))
                    {
                        atile.dirtUpperLeft = true;
                    }
                }
            }

            atile.blocked = atile.IsBlocked();
            atile.blockSight = atile.BlockSight();
        }

        public static bool IsTileDirt(int x, int y)
        {
            // out of bound is not dirt!
            if (x < 0 || y < 0 || x >= World.width || y >= World.height)
                return false;

            return tile[x, y].IsDirt();
        }

        /// <summary>
        /// Refreshes one tile's blocking flags and then the corners of the 3x3 block around it;
        /// BreakDirt and ScanTile call this after a tile breaks or comes back, and ProcessCorner
        /// ignores positions outside the map.
        /// </summary>
        public static void ProcessAdjacentCorner(int x, int y)
        {
            int i, j, ax, ay;
            Tile atile;

            if (GetTile(x, y, out atile))
            {
                atile.blocked = atile.IsBlocked();
                atile.blockSight = atile.BlockSight();
            }

            for (j = -1; j <= 1; j++)
            {
                for (i = -1; i <= 1; i++)
                {
                    ax = x + i;
                    ay = y + j;

                    ProcessCorner(ax, ay);
                }
            }
        }

        /// <summary>
        /// Rebuilds derived tile data after a load: corners and blocking flags first, then the
        /// lists of lines near each tile.
        /// </summary>
        public static void ProcessLevel()
        {
            ProcessAllCorner();

            BuildLineLookup();
        }

        /// <summary>
        /// Switches off every active mob of one type without lowering numMob; CreateMob reuses the
        /// freed slots.
        /// </summary>
        public static void DeactivateMobs(MobType mobType)
        {
            for (int i = 0; i < numMob; i++)
            {
                if (mob[i].active)
                    if (mob[i].type == mobType)
                        mob[i].active = false;
            }
        }

        public static bool OutOfBounds(int x, int y)
        {
            if (x < 0 || y < 0 ||
                x >= World.width || y >= World.height)
                return true;

            return false;
        }

        /// <summary>
        /// Coordinates are clamped, so a tile on the top row compares against itself.
        /// </summary>
        public static bool IsTileLava(int x, int y)
        {
            if (x < 0) x = 0;
            if (x >= World.width) x = World.width - 1;
            if (y < 0) y = 0;
            if (y >= World.height) y = World.height - 1;

            if (World.tile[x, y].terrain == MapTerrain.Lava)
                return true;

            return false;
        }

        /// <summary>
        /// Air means neither water nor blocked; coordinates are clamped as in IsTileLava.
        /// </summary>
        public static bool IsTileAir(int x, int y)
        {
            if (x < 0) x = 0;
            if (x >= World.width) x = World.width - 1;
            if (y < 0) y = 0;
            if (y >= World.height) y = World.height - 1;

            if (World.tile[x, y].terrain == MapTerrain.Water)
                return false;

            if (World.tile[x, y].block != MapBlock.No)
                return false;

            return true;
        }


        /// <summary>
        /// Rebuilds each tile's list of nearby line indices. Every active line is sampled every
        /// tileSize pixels from point1 to one step past its end, and each sample registers the line
        /// on the 3x3 tiles around it. A 200-pixel line is sampled at 0, 64, 128, 192 and 256
        /// pixels, since subDistance must stay below 264. DrawTiles pass 1 reads these lists.
        /// </summary>
        public static void BuildLineLookup()
        {
            int i, x, y;
            int j, k;
            int tileX, tileY;
            Line aline;
            Vector2 pt;
            Vector2 direction;
            float distance;
            float subDistance;
            Tile atile;

            // clear
            for (y = 0; y < World.height; y++)
                for (x = 0; x < World.width; x++)
                    World.tile[x, y].ResetLineLookup();


            for (i = 0; i < numLine; i++)
            {
                aline = World.line[i];
                if (!aline.active)
                    continue;

                pt = aline.point1;
                direction = aline.point2 - aline.point1;
                distance = direction.Length();

                direction.Normalize();

                for (subDistance = 0; subDistance < distance + tileSize; subDistance += tileSize)
                {
                    // The sample's pixel position is divided down to a tile, and neighbours
                    // outside the grid come back null from GetTile and are skipped.
                    x = (int)pt.X / World.tileSize;
                    y = (int)pt.Y / World.tileSize;

                    for (j = -1; j <= 1; j++)
                    {
                        for (k = -1; k <= 1; k++)
                        {
                            tileX = x + k;
                            tileY = y + j;
                            atile = World.GetTile(tileX, tileY);

                            if (atile != null)
                                atile.AddLineLookup(i);
                        }
                    }

                    pt += direction * tileSize;
                }
            }
        }



        /// <summary>
        /// Default dirt colours for the particle burst: black and tan.
        /// </summary>
        public static void BreakDirt(int x, int y)
        {
            BreakDirt(x, y, Color.Black, Color.Tan);
        }

        /// <summary>
        /// Sets the tile broken, plays the crumble sound, bursts 32 particles from the tile centre,
        /// recomputes the neighbouring corners and stamps respawnTimer, which ScanTile later uses
        /// to restore the tile. Positions outside the grid do nothing.
        /// </summary>
        public static void BreakDirt(int x, int y, Color color1, Color color2)
        {
            Tile atile;

            if (!GetTile(x, y, out atile))
                return;

            Global.PlaySound("DirtCrumble");

            atile.broken = true;
            Particle.DirtParticles(new Vector2(x * World.tileSize + 32, y * World.tileSize + 32), color1, color2, 32);

            ProcessAdjacentCorner(x, y);

            atile.respawnTimer = Global.secondCounter;
        }

        /// <summary>
        /// Health counts down from 100 and the tile breaks once it reaches zero or less, so three
        /// hits of 40 leave -20 and break it on the third hit. ScanTile resets health to 100 when
        /// the tile comes back.
        /// </summary>
        public static void DamageTile(int x, int y, float amount)
        {
            Tile atile;

            if (!GetTile(x, y, out atile))
                return;

            atile.health -= amount;
            if (atile.health > 0.0f)
                return;

            World.BreakDirt(x, y, Color.Black, new Color(75, 140, 200));
        }




        // TARGETING
        public static bool FindClosestVisibleMob(Vector2 position, ref Vector2 closest)
        {
            // Finds the nearest active mob with line of sight and writes its position into
            // closest, which stays untouched when none is found. LineOfSight is tested only for
            // mobs nearer than the current best, so farther mobs cost no sight walk.
            float distance = 0.0f;
            Mob amob;
            Vector2 vec;
            int i;
            bool found = false;
            float distanceSqrd;

            for (i = 0; i < numMob; i++)
            {
                amob = mob[i];

                if (amob.active)
                {
                    vec = amob.position - position;
                    distanceSqrd = vec.LengthSquared();

                    if (distanceSqrd < distance || !found)
                    {
                        if (LineOfSight(amob.position, position))
                        {
                            distance = distanceSqrd;
                            closest = amob.position;
                            found = true;
                        }
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Considers only tail segments 0 and 2 and picks the nearer visible one; target.active
        /// stays false when neither is active and visible.
        /// </summary>
        public static void FindClosestVisiblePlayer(Vector2 position, Target target)
        {
            float distance = 0.0f;

            target.active = false;

            // every other segment
            Segment seg;
            Vector2 vec;
            float distanceSqrd;
            int i;

            for (i = 0; i < 4; i += 2)
            {
                seg = player.tail.segment[i];
                if (seg.active)
                {
                    vec = seg.position - position;
                    distanceSqrd = vec.LengthSquared();

                    if (distanceSqrd < distance || !target.active)
                    {
                        if (LineOfSight(seg.position, position))
                        {
                            distance = distanceSqrd;
                            target.index = i;
                            target.type = IndexType.Segment;
                            target.active = true;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Same search over every even-numbered segment below numSegment.
        /// </summary>
        public static void FindClosestVisiblePlayerWhole(Vector2 position, Target target)
        {
            float distance = 0.0f;

            target.active = false;

            // every other segment
            Segment seg;
            Vector2 vec;
            float distanceSqrd;
            int i;

            for (i = 0; i < player.tail.numSegment; i += 2)
            {
                seg = player.tail.segment[i];
                if (seg.active)
                {
                    vec = seg.position - position;
                    distanceSqrd = vec.LengthSquared();

                    if (distanceSqrd < distance || !target.active)
                    {
                        if (LineOfSight(seg.position, position))
                        {
                            distance = distanceSqrd;
                            target.index = i;
                            target.type = IndexType.Segment;
                            target.active = true;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Walks from source toward target in 32-pixel steps and fails at the first sampled tile
        /// with blockSight; samples outside the grid are ignored. The source point itself is not
        /// tested, and count = floor(distance / 32), so a distance of 100 is sampled at 32, 64 and
        /// 96 pixels.
        /// </summary>
        public static bool LineOfSight(Vector2 source, Vector2 target)
        {
            Vector2 diffVec = target - source;
            float distance = diffVec.Length();

            // Identical points count as visible, which also keeps the division below away from
            // zero.
            if (distance == 0.0f)
                return true;

            int count = (int)(distance / 32.0f); // number of times to loop

            diffVec /= distance;

            int tileX, tileY;

            // walk the line in 32 pixel steps to look for hits!
            for (int i = 0; i < count; i++)
            {
                // source is a Vector2 passed by value, so advancing it here does not change the
                // caller's vector.
                source += diffVec * 32.0f;

                tileX = (int)source.X / World.tileSize;
                tileY = (int)source.Y / World.tileSize;

                Tile atile = World.GetTile(tileX, tileY);
                if (atile != null)
                {
                    if (atile.blockSight)
                        return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Checks run in a fixed order: two-wall corners first (left and above 315, right and above
        /// 225, right and below 135, left and below 45), then single walls (left 0, right 180,
        /// above 270, below 90), else 0. The first match wins, so a tile with walls on three sides
        /// takes a corner result.
        /// </summary>
        public static float GetIdealDirection(int x, int y)
        {
            // inner corners
            if (Collision.IsTileCollision(x - 1, y) &&
                Collision.IsTileCollision(x, y - 1))
                return 315;

            if (Collision.IsTileCollision(x + 1, y) &&
                Collision.IsTileCollision(x, y - 1))
                return 225;

            if (Collision.IsTileCollision(x + 1, y) &&
                Collision.IsTileCollision(x, y + 1))
                return 135;

            if (Collision.IsTileCollision(x - 1, y) &&
                Collision.IsTileCollision(x, y + 1))
                return 45;


            // single sides
            if (Collision.IsTileCollision(x - 1, y))
                return 0;

            if (Collision.IsTileCollision(x + 1, y))
                return 180;

            if (Collision.IsTileCollision(x, y - 1))
                return 270;

            if (Collision.IsTileCollision(x, y + 1))
                return 90;

            return 0.0f;
        }

        /// <summary>
        /// Returns a mounting rotation from the first colliding side in the order above (90), below
        /// (270), right (0) and left (180), or 0 when all four are open; unlike GetIdealDirection
        /// it does not test corners.
        /// </summary>
        public static float GetAttachedRotation(int x, int y)
        {
            // single sides
            if (Collision.IsTileCollision(x, y - 1))
                return 90.0f;

            if (Collision.IsTileCollision(x, y + 1))
                return 270.0f;

            if (Collision.IsTileCollision(x + 1, y))
                return 0.0f;

            if (Collision.IsTileCollision(x - 1, y))
                return 180.0f;

            return 0.0f;
        }

        /// <summary>
        /// On one update in four, spawns one rain particle at a random pixel in an area from two
        /// tiles beyond the left, right and top of the view down to eight tiles above its bottom.
        /// Nothing is spawned when that area is empty or the particle pool refuses.
        /// </summary>
        public static void RandomParticles()
        {
            if (Global.updateCounter % 4 != 0)
                return;

            int tx, ty;
            int minX = visibleX1 - 2;
            int maxX = visibleX2 + 2;
            int minY = visibleY1 - 2;
            int maxY = visibleY2 - 8;

            if (maxY <= minY)
                return;

            if (maxX <= minX)
                return;

            // Random.Next excludes its upper bound, so with visibleX1 = 10 and visibleX2 = 30
            // (minX 8, maxX 32) tx falls from 512 to 2047.
            tx = minX * World.tileSize + Global.random.Next((maxX - minX) * World.tileSize);
            ty = minY * World.tileSize + Global.random.Next((maxY - minY) * World.tileSize);

            Vector2 position = new Vector2(tx, ty);

            Particle particle;
            CreateParticle(out particle);
            if (particle == null)
                return;

            particle.position = position;

            particle.fade = 6.0f;
            particle.fadeSpeed = 0.5f;
            particle.bounce = false;
            particle.animation = 0.0f;

            particle.type = ParticleType.Rain;

            particle.size = new Vector2(16);
            particle.color = Particle.GetRandomRainColor();

            particle.SetRainState();

            // The fall speed is 100 times mvel, so 50 to 99, with sideways drift from -40 to +40;
            // the spin is 180 to 359 in a random direction.
            float mvel = (float)Global.random.Next(50) / 100 + .5f;
            float direction = Global.random.Next(360);
            particle.rotationVelocity = 180 + Global.random.Next(180);


            particle.velocity = new Vector2(0, 1) * 100.0f * mvel;
            particle.velocity.X += (Global.random.Next(101) / 50.0f - 1.0f) * 40.0f;



            if (Global.random.Next(2) == 0)
                particle.rotationVelocity = -particle.rotationVelocity;
        }

        /// <summary>
        /// Counts every tile on the map that holds the item, and how many of those are activated.
        /// </summary>
        public static void GetMapItemCount(MapItem item, out int total, out int activated)
        {
            total = 0;
            activated = 0;

            int x;
            int y;

            Tile atile;

            for (y = 0; y < height; y++)
            {
                for (x = 0; x < width; x++)
                {
                    atile = tile[x, y];

                    if (atile.item == item)
                    {
                        total++;
                        if (atile.activated)
                            activated++;
                    }
                }
            }
        }

    } // this is the end of class World

} // this is the end of namespace Coral
