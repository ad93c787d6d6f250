/*
 * Builds a light map and blends it over the scene so the world darkens at night. Update eases
 * lightScalar toward night or day and drifts eight sets of flicker colors. CreateShadowMap renders
 * darkness plus lights for the player, fire and frost mobs and bullets, lava surfaces and portals
 * into an off-screen target. Draw then blends that target over the already drawn scene. Initialize
 * must run first to create the target, and CreateShadowMap must run before Draw, since it sets
 * lightingActive and shadowMap, which Draw reads.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Coral
{
    static class Lighting
    {
        /// <summary>
        /// Number of flicker slots; every light index is wrapped into this range, so mob 3 and mob
        /// 11 flicker identically.
        /// </summary>
        public const int maxColors = 8;

        public static RenderTarget2D renderTarget;
        public static Texture2D shadowMap;
        public static PresentationParameters pp;
        /// <summary>
        /// Daylight level, 1 for full day and 0 for full night; it drives the darkness of the map
        /// and the strength of every light.
        /// </summary>
        public static float lightScalar = 1;
        public static bool firstWorldColor = false;

        /// <summary>
        /// Per-slot flicker components in the range 0 to 1, drifted each Update.
        /// </summary>
        public static float[] red, green, alpha;
        static Lighting()
        {
            red = new float[maxColors];
            green = new float[maxColors];
            alpha = new float[maxColors];

            for (int i = 0; i < maxColors; i++)
            {
                red[i] = 0.5f;
                green[i] = 0.25f;
                alpha[i] = 1.0f;
            }
        }
        public static bool lightingActive = false;
        /// <summary>
        /// Adds source times destination to destination times source, giving twice their product,
        /// so a map value of 128 leaves the scene almost unchanged, lower values darken it and
        /// higher ones brighten it.
        /// </summary>
        public static BlendState shadowBlend = new BlendState { ColorSourceBlend = Blend.DestinationColor, AlphaSourceBlend = Blend.DestinationColor, ColorDestinationBlend = Blend.SourceColor, AlphaDestinationBlend = Blend.SourceColor };
        public static float effectAlpha = 0;

		public static void Initialize()
		{
            pp = Global.graphics.GraphicsDevice.PresentationParameters;

            // Sized to the back buffer at this moment, without mipmaps or depth, and stretched
            // back over the whole screen in Draw.
            renderTarget = new RenderTarget2D(
                Global.graphics.GraphicsDevice, 
                pp.BackBufferWidth, 
                pp.BackBufferHeight, 
                false, 
                Global.graphics.GraphicsDevice.DisplayMode.Format, DepthFormat.None);

		}

		public static void Draw()
		{
            if (!lightingActive)
                return;

		    if (Menu.active)
		        return;

            // Drawn without the camera transform because the map already holds world lights in
            // screen space.
            Global.spriteBatch.Begin(SpriteSortMode.Immediate, shadowBlend);

            Global.spriteBatch.Draw(Lighting.shadowMap, new Rectangle(0, 0, pp.BackBufferWidth, pp.BackBufferHeight), Color.White);

            Global.spriteBatch.End();
		}

        public static void Update()
        {
            // Runs before the early returns so the day and night fade keeps going even while
            // lighting is off or a menu is open.
            SetLightScalar();

            if (!lightingActive)
                return;

            if (Menu.active)
                return;

            for (int i = 0; i < maxColors; i++)
            {
                // The random step lies between -1 and 0.98 times moveAmount times 4; a value that
                // falls below 0.25 jumps back to 0.75, which gives a sudden flare.
                alpha[i] += (Global.random.Next(100) - 50) / 50f * Global.moveAmount * 4;

                if (alpha[i] < 0.25f)
                    alpha[i] = 0.75f;

                if (alpha[i] > 1.0f)
                    alpha[i] = 1.0f;

                red[i] += (Global.random.Next(100) - 50) / 50f * Global.moveAmount * 2;

                if (red[i] < 0.5f)
                    red[i] = 0.5f;

                if (red[i] > 1)
                    red[i] = 1;

                green[i] += (Global.random.Next(100) - 50) / 50f * Global.moveAmount * 2;

                if (green[i] < 0.25f)
                    green[i] = 0.25f;

                if (green[i] > 1)
                    green[i] = 1;


                // Caps green at 60% of red, so the fire hue stays red-orange; since red is at
                // least 0.5, the cap is at least 0.3 and never pushes green below its floor.
                if (green[i] > red[i] * 0.6f)
                    green[i] = red[i] * 0.6f;

            }
        }
        /// <summary>
        /// Draws an 800 by 800 glow centred on position; alpha is the slot's flicker times
        /// effectAlpha, so the glow fades out as daylight returns.
        /// </summary>
        public static void FireFlicker(int index, Vector2 position)
        {
            Global.spriteBatch.Draw(Tex.lightItem,
                new Rectangle((int)position.X - 400, (int)position.Y - 400, 800, 800),
                new Color((byte)(red[index % maxColors] * 255),
                            (byte)(green[index % maxColors] * 255), (byte)0,
                            (byte)(alpha[index % maxColors] * effectAlpha)));
        }

        /// <summary>
        /// Puts the green slot in the green channel and the red slot in the blue channel, giving a
        /// blue-cyan version of the fire flicker.
        /// </summary>
        public static void BlueFlicker(int index, Vector2 position)
        {
            Global.spriteBatch.Draw(Tex.lightItem,
                new Rectangle((int)position.X - 400, (int)position.Y - 400, 800, 800),
                new Color((byte)0,
                            (byte)(green[index % maxColors] * 255),
                            (byte)(red[index % maxColors] * 255),
                            (byte)(alpha[index % maxColors] * effectAlpha)));
        }

        public static void CreateShadowMap()
		{
		    lightingActive = false;

		    // In full daylight or with a menu open, lightingActive stays false and Draw leaves the
		    // scene unlit.
		    if (lightScalar == 1)
		        return;

		    if (Menu.active)
		        return;

		    lightingActive = true;

            int lightValue = 128;
            // The alpha for the player light and portals rises as daylight falls; at lightScalar
            // 0.5 it is 255 minus 127.5, cast to 127.
            byte imageValue = (byte)(255 - 255 * lightScalar);

            // Ambient darkness; at night b is 0, so only lights show, and 128 by day would equal
            // no change under shadowBlend.
            byte b = (byte)(lightValue * lightScalar);

            Global.graphics.GraphicsDevice.SetRenderTarget(Lighting.renderTarget);
            Global.graphics.GraphicsDevice.Clear(new Color(b, b, b));
            
            int x, y;

            // Uses the camera matrix so lights can be placed in world coordinates.
            Global.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, null,
                Camera.GetTransformationMatrix());

            Global.spriteBatch.Draw(Tex.lightBasic, new Rectangle((int)World.player.position.X - 900,
                                                                  (int)World.player.position.Y - 900,
                                                                  1800,
                                                                  1800),
                                    new Color((byte)96,
                                              (byte)96,
                                              (byte)128,
                                              imageValue));

            for (int i = 0; i < World.maxMob; i++)
            {
                var mob = World.mob[i];

                // The scan stops at the first empty slot, so any mob after a null entry is not
                // lit.
                if (mob == null)
                    break;

                if (mob.active &&
                    !mob.dead &&
                    mob.IsLighted() &&
                    Camera.IsOnScreen(mob.position, 400))
                {
                    switch (mob.type)
                    {
                        case MobType.Flame:
                            FireFlicker(i, mob.position);
                            break;

                        case MobType.Frost:
                            BlueFlicker(i, mob.position);
                            break;
                    }
                }
            }

            for (int i = 0; i < World.maxBullet; i++)
            {
                var bullet = World.bullet[i];

                if (bullet == null)
                    break;

                if (bullet.active && Camera.IsOnScreen(bullet.position, 0))
                {
                    switch (bullet.type)
                    {
                        case BulletType.Fireball:
                            FireFlicker(i, bullet.position);
                            break;

                        case BulletType.Frostbolt:
                            BlueFlicker(i, bullet.position);
                            break;
                    }
                }
            }

            // Scans four tiles past the visible edges so glows from sources just off screen still
            // reach inward.
            for (y = World.visibleY1 - 4; y <= World.visibleY2 + 4; y++)
            {
                for (x = World.visibleX1 - 4; x <= World.visibleX2 + 4; x++)
                {
                    Tile tile = World.GetTile(x, y);

                    if (tile == null)
                        continue;

                    // Only lava surfaces (no lava above, or the top row) glow.
                    if (tile.terrain == MapTerrain.Lava &&
                        (World.GetTile(x, y - 1) == null || World.GetTile(x, y - 1).terrain != MapTerrain.Lava))
                    {
                        // Lights every fourth column plus tiles where the random pattern's low two
                        // bits are zero, so not every lava tile adds a light; x + y gives
                        // neighbouring tiles different flicker slots.
                        if (((x & 3) == 0) ||
                            ((Global.randomPattern[x % 32, y % 32] &

                              3) == 0))
                        {
                            FireFlicker(x + y, new Vector2(x * World.tileSize + 32,
                                                           y * World.tileSize + 32));
                        }
                    }

                    if (tile.item == MapItem.PortalRed && tile.activated)
                    {
                        Global.spriteBatch.Draw(Tex.lightBasic,
                                                new Rectangle(x * World.tileSize + 32 - 400,
                                                              y * World.tileSize + 32 - 400,
                                                              800,
                                                              800),
                                                new Color((byte)128, (byte)(128 - imageValue / 2), (byte)128, imageValue));
                    }

                    // Only the blue portal at the player's current spawn point glows.
                    if (tile.item == MapItem.PortalBlue && Profile.stats.spawnX == x && Profile.stats.spawnY == y)
                    {
                        Global.spriteBatch.Draw(Tex.lightBasic,
                                                new Rectangle(x * World.tileSize + 32 - 400,
                                                              y * World.tileSize + 32 - 400,
                                                              800,
                                                              800),
                                                new Color((byte)0, (byte)128, (byte)255, imageValue));
                    }
                }
            }

            Global.spriteBatch.End();

            Global.graphics.GraphicsDevice.SetRenderTarget(null);
            // The render target is itself the texture, read only once it is unbound.
            Lighting.shadowMap = Lighting.renderTarget;
		}

        public static void SetLightScalar()
        {
            float seek = 1;

            if (World.nighttime)
            {
                seek = 0;
            }

            // The editor forces full daylight at once, with no fade.
            if (Global.editorMode)
            {
                seek = 1;
                lightScalar = 1;
            }

            // Moves by moveAmount times 0.08 per call, so a full day-to-night change needs
            // moveAmount to add up to 12.5.
            lightScalar = Global.SeekValue(lightScalar, seek, Global.moveAmount * 0.08f);

            // Same scale as imageValue, 0 by day and 255 at night, but kept as a float for the
            // flicker alphas.
            effectAlpha = 255 * (1 - lightScalar);
        }
    }
}
