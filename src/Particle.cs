using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Coral {
    class Particle {

        public bool active;
        public int index;

        public float fade;
        public float life;
        public float animation;
        public float animationSpeed;
        public ParticleType type;
        public ParticleSubType subType;
        public Vector2 position;
        public Vector2 velocity;
        public Vector2 size;
        public float scale;
        public float rotation;
        public float rotationVelocity;
        public float startRotation;
        public int radius;
        public float fadeSpeed;
        public Texture2D texture;
        public Vector2 center;
        public Vector2 centerVelocity;
        public bool onGround;
        public bool bounce;
        public Color color;
        public string text;

        public Particle() {
            Reset();
        }

        public void Reset() {
            active = false;
            index = -1;

            fade = 0;
            life = 0;
            animation = 0f;
            animationSpeed = 1f;
            type = ParticleType.None;
            subType = ParticleSubType.None;
            position = Vector2.Zero;
            velocity = Vector2.Zero;

            size = new Vector2(32, 32);
            scale = 1f;
            rotation = 0;
            rotationVelocity = 0;
            startRotation = 0;
            radius = 16;
            fadeSpeed = 1.0f;

            texture = null;

            center = Vector2.Zero;
            centerVelocity = Vector2.Zero;
            onGround = false;
            bounce = true;

            color = Color.White;
            text = "";
        }

        /// <summary>
        /// Draws with Global.spriteBatch, so it must be called between Begin and End of that batch.
        /// Rotation is stored in degrees and converted to radians for each draw.
        /// </summary>
        public void Draw() {
            Color drawColor;
            if (type == ParticleType.Rain) {
                // Rain alpha is fade times the twinkle value in animation, clamped to 0..255. For
                // example, fade 0.5 and animation 0.5 give 127 * 0.5 = 63.
                int alpha = (int) (fade * 255);
                if (alpha > 255) alpha = 255;
                alpha = (int) (alpha * animation);
                if (alpha < 0) alpha = 0;
                if (alpha > 255) alpha = 255;
                drawColor = new Color(color.R, color.G, color.B, (byte) alpha);
                //draw a rectangle representing the droplet
                Global.spriteBatch.Draw(texture, new Rectangle((int) position.X, (int) position.Y, (int) size.X, (int) size.Y), null, drawColor, rotation * (float) Math.PI / 180f, new Vector2(32, 32), SpriteEffects.None, 0);
            } else {
                byte alpha = 255;
                // Smoke has a maximum alpha of 128. Fade above 1 keeps full alpha, and fade below
                // 1 scales alpha down in proportion.
                if (type == ParticleType.Smoke) alpha = 128;
                if (fade < 1) alpha = (byte) (fade * alpha);
                float startAlpha = 0.0f;
                drawColor = new Color(color.R, color.G, color.B, alpha);
                SpriteEffects flip = SpriteEffects.None;
                // The pool index picks one of three flips, so neighboring smoke puffs don't look
                // the same. This stays fixed for the slot's whole life.
                if (index % 3 == 1) flip = SpriteEffects.FlipHorizontally;
                if (index % 3 == 2) flip = SpriteEffects.FlipVertically;
                // Non-rain particles that are more than 32 beyond the screen edge are not drawn.
                // Rain is always drawn.
                if (Camera.IsOnScreen(position, 32)) {
                    if (type == ParticleType.Dirt) {
                        Global.spriteBatch.Draw(Tex.particleDirt, new Rectangle((int) position.X, (int) position.Y, (int) size.X, (int) size.Y), null, drawColor, rotation * (float) Math.PI / 180f, new Vector2(32, 32), SpriteEffects.None, 0);
                    } else if (type == ParticleType.Blood) {
                        Global.spriteBatch.Draw(Tex.particleBlood, new Rectangle((int) position.X, (int) position.Y, 32, 32), null, drawColor, rotation * (float) Math.PI / 180f, new Vector2(8, 8), SpriteEffects.None, 0);
                    } else if (type == ParticleType.Point) {
                        Global.spriteBatch.Draw(Tex.particlePoint, new Rectangle((int) position.X, (int) position.Y, (int) size.X, (int) size.Y), null, drawColor, rotation * (float) Math.PI / 180f, new Vector2(32, 32), SpriteEffects.None, 0);
                    } else if (type == ParticleType.Spark) {
                        //needs special fading
                        drawColor = GetSparkColor(fade, fade, color);
                        Global.spriteBatch.Draw(Tex.particleStar, new Rectangle((int) position.X, (int) position.Y, (int) size.X, (int) size.Y), null, drawColor, rotation * (float) Math.PI / 180f, new Vector2(32, 32), SpriteEffects.None, 0);
                    } else if (type == ParticleType.Star) {
                        Global.spriteBatch.Draw(Tex.particleStar, new Rectangle((int) position.X, (int) position.Y, (int) size.X, (int) size.Y), null, drawColor, rotation * (float) Math.PI / 180f, new Vector2(32, 32), SpriteEffects.None, 0);
                    } else if (type == ParticleType.Glow) {
                        Global.spriteBatch.Draw(Tex.particleGlow, new Rectangle((int) position.X, (int) position.Y, (int) size.X, (int) size.Y), null, drawColor, rotation * (float) Math.PI / 180f, new Vector2(16, 16), SpriteEffects.None, 0);
                    } else if (type == ParticleType.Smoke) {
                        Global.spriteBatch.Draw(Tex.particleSmoke, new Rectangle((int) position.X, (int) position.Y, 192, 192), null, drawColor, rotation * (float) Math.PI / 180f, new Vector2(48, 48), flip, 0);
                    } else if (type == ParticleType.Gravity) {
                        Global.spriteBatch.Draw(Tex.particleDirt, new Rectangle((int) position.X, (int) position.Y, (int) size.X, (int) size.Y), null, drawColor, 0, new Vector2(32, 32), SpriteEffects.None, 0);
                    } else if (type == ParticleType.Teleport) {
                        Global.spriteBatch.Draw(Tex.particleTeleport, new Rectangle((int) position.X, (int) position.Y, (int) size.X, (int) size.Y), null, drawColor, rotation * (float) Math.PI / 180f, new Vector2(32, 32), SpriteEffects.None, 0);
                    } else if (type == ParticleType.Shockwave) {
                        // The ring grows as fade drops: at fade 1 it is 64 wide, and at fade 0 it
                        // is size.X + 64. For example, with size 768 and fade 0.5 it is 448.
                        int w = (int) ((1 - fade) * size.X + 64);
                        Texture2D tex = Tex.shockwave;
                        if (subType == ParticleSubType.ThickShockwave) tex = Tex.teleportEffect;
                        Global.spriteBatch.Draw(tex, new Rectangle((int) position.X, (int) position.Y, w, w), null, drawColor, 0, new Vector2(tex.Width / 2, tex.Height / 2), SpriteEffects.None, 0);
                    } else if (type == ParticleType.SparkFloat) {
                        drawColor = GetSparkColor(fade, fade);
                        Global.spriteBatch.Draw(Tex.sparkFloat, new Rectangle((int) position.X, (int) position.Y, 24, 24), null, drawColor, 0, new Vector2(8, 8), SpriteEffects.None, 0);
                    } else if (type == ParticleType.Flame) {
                        // This gives a triangle that peaks at fade 0.8: 1.0 * 1.25 = 1.25 gives
                        // 0.3, 0.8 gives 0.4, and 0.4 gives 0.2. The maximum alpha is 0.4.
                        startAlpha = fade * 1.25f;
                        startAlpha = (1f - Math.Abs(1f - startAlpha)) * 0.4f;

                        float colorAlpha = startAlpha;
                        drawColor = GetFlameColor(fade, colorAlpha);

                        // Eight 32px frames sit side by side in one row. At 16 frames per time
                        // unit the strip loops every half unit.
                        int flameFrame = (int) (animation * 16) % 8;
                        SpriteEffects myFlip = SpriteEffects.None;
                        // The even/odd index picks a horizontal mirror, so nearby flames don't
                        // look identical.
                        if ((index & 1) == 0) myFlip = SpriteEffects.FlipHorizontally;
                        int width = 48;
                        int height = 48;
                        Global.spriteBatch.Draw(Tex.flame, new Rectangle((int) position.X, (int) position.Y, width, height), new Rectangle(flameFrame * 32, 0, 32, 32), drawColor, -rotation * (float) Math.PI / 180f, new Vector2(16, 16), myFlip, 0);
                    }  else if (type == ParticleType.Frost) {
                        startAlpha = fade * 1.25f;
                        startAlpha = (1f - Math.Abs(1f - startAlpha)) * 0.4f;

                        float colorAlpha = startAlpha;
                        drawColor = GetFrostColor(fade, colorAlpha);

                        int flameFrame = (int) (animation * 16) % 8;
                        SpriteEffects myFlip = SpriteEffects.None;
                        if ((index & 1) == 0) myFlip = SpriteEffects.FlipHorizontally;
                        int width = 48;
                        int height = 48;
                        Global.spriteBatch.Draw(Tex.flame, new Rectangle((int) position.X, (int) position.Y, width, height), new Rectangle(flameFrame * 32, 0, 32, 32), drawColor, -rotation * (float) Math.PI / 180f, new Vector2(16, 16), myFlip, 0);
                    } else if (type == ParticleType.Damage) {
                        Global.spriteBatch.Draw(texture, new Rectangle((int) position.X, (int) position.Y, (int) size.X, (int) size.Y), null, drawColor, rotation * (float) Math.PI / 180f, new Vector2(32, 32), SpriteEffects.None, 0);
                    } else if (type == ParticleType.Spiral) {
                        Global.spriteBatch.Draw(Tex.particleDirt, new Rectangle((int) position.X, (int) position.Y, (int) size.X, (int) size.Y), null, drawColor, rotation * (float) Math.PI / 180f, new Vector2(32, 32), SpriteEffects.None, 0);
                    } else if (type == ParticleType.Text) {
                        // This local variable hides the size field on purpose. It centers the text
                        // by its measured size at the given scale.
                        Vector2 size = Global.font1.MeasureString(text) * scale;
                        Hud.DrawHighlighted(text, position - size / 2f, drawColor, scale);
                    }
                }
            }
        }

        public static Color[] tempColorBuffer = null;

        public static object processLock = new object();
        public static bool process = false;
        //singleton thread for all particles
        public static void MainThread() {
            // Pins this worker to hardware thread 3 so particle updates stay off the threads used
            // by the game loop and rendering.
#if XBOX
            Thread.CurrentThread.SetProcessorAffinity(new int[1] {3});
#endif

            // Runs forever and does one update pass over the pool per Process() call. Several
            // Process() calls made before the worker wakes merge into a single pass, because the
            // flag is a bool and not a counter.
            while(true) {
                bool canProcess = true;
                while (canProcess) {
                    bool shouldProcess = false;
                    lock (processLock) {
                        if (process) {
                            process = false;
                            shouldProcess = true;
                        }
                    }
                    if (shouldProcess) {
                        canProcess = false;
                    } else {
                        // Sleep(0) gives up the rest of the time slice without blocking, so the
                        // worker stays responsive but spins while idle.
                        Thread.Sleep(0);
                    }
                }
                // Pool slots are filled in order, so the first null slot marks the end of the used
                // range and stops the scan. Each slot is locked on its own, so spawning code only
                // waits for the particle being updated, not for the whole pass.
                for (int i = 0; i < World.maxParticle; i++) {
                    lock (World.particleLocker[i]) {
                        if (World.particle[i] == null) {
                            break;
                        }
                        if (!World.particle[i].active) continue;
                        World.particle[i].Update();
                    }
                }
            }
        }

        /// <summary>
        /// Asks the particle thread for one update pass. This call never waits for the pass to run
        /// or finish.
        /// </summary>
        public static void Process() {
            lock (processLock) {
                process = true;
            }
        }

        /// <summary>
        /// Advances one particle by Global.moveAmount (time per step). Each type has its own
        /// motion, and a particle is deactivated once its fade reaches zero. Runs on the particle
        /// thread while the caller holds this slot's lock.
        /// </summary>
        public void Update() {
            if (type == ParticleType.Rain) {
                position += velocity * Global.moveAmount;
                rotation += rotationVelocity * Global.moveAmount;
                animation += animationSpeed * Global.moveAmount;
                // Rain alpha goes up from 0 to 1, then back down to 0. When it reaches 0 the
                // droplet gets a new color and texture and starts again, so one particle twinkles
                // several times until fade runs out.
                if (animation > 1) {
                    animation = 1;
                    animationSpeed = -animationSpeed;
                } else if (animation < 0) {
                    animation = 0;
                    //repurpose particle
                    color = GetRandomRainColor();
                    SetRainState();
                }
                fade -= Global.moveAmount * fadeSpeed;
                if (fade <= 0) active = false;
                // Rain returns early, so it skips both the below-world cull and the shared
                // animation step at the end.
                return;
            } else if (type == ParticleType.Text) {
                position += velocity * Global.moveAmount;
                fade -= Global.moveAmount;
                // Text moves at a fixed speed and ignores fadeSpeed. With fade = 1.5 it lasts 1.5
                // time units, even though ScrollText sets fadeSpeed.
                if (fade <= 0) { active = false; return; }
            } else if (type == ParticleType.Dirt) {
                // Dirt and Blood have their own fixed downward acceleration (150 and 100) instead
                // of Global.gravity. PointCollision moves the position, so there is no separate
                // position step here.
                velocity += new Vector2(0, 150) * Global.moveAmount;
                Collision.PointCollision(ref position, ref velocity);
                fade -= Global.moveAmount;
                if (fade <= 0) { active = false; return; }
            } else if (type == ParticleType.Blood) {
                velocity += new Vector2(0, 100) * Global.moveAmount;
                Collision.PointCollision(ref position, ref velocity);
                rotation += rotationVelocity * Global.moveAmount;
                fade -= Global.moveAmount;
                if (fade <= 0) { active = false; return; }
            } else if (type == ParticleType.Shockwave) {
                fade -= fadeSpeed * Global.moveAmount;
                if (fade <= 0) { active = false; return; }
            } else if (type == ParticleType.Smoke) {
                velocity += Global.gravity * Global.moveAmount * 0.1f;
                Collision.PointCollision(ref position, ref velocity);
                rotation += rotationVelocity * Global.moveAmount;
                fade -= Global.moveAmount * fadeSpeed;
                if (fade <= 0) { active = false; return; }
            } else if (type == ParticleType.Star || type == ParticleType.Point || type == ParticleType.Spark) {
                velocity += Global.gravity * Global.moveAmount * 0.1f;
                // PointCollision returns true on a hit. A particle with bounce set to false
                // disappears on its first hit instead of bouncing.
                if (Collision.PointCollision(ref position, ref velocity)) {
                    if (!bounce) active = false;
                }
                rotation += rotationVelocity * Global.moveAmount;
                fade -= Global.moveAmount * fadeSpeed;
                if (fade <= 0) { active = false; return; }
            } else if (type == ParticleType.Glow) {
                // Glow, SparkFloat, Flame and Frost speed up upward at 400 per unit squared, which
                // makes them rise.
                velocity += new Vector2(0, -400) * Global.moveAmount;
                position += velocity * Global.moveAmount;
                fade -= Global.moveAmount * fadeSpeed;
                if (fade <= 0) { active = false; return; }
            } else if (type == ParticleType.SparkFloat) {
                velocity += new Vector2(0, -400) * Global.moveAmount;
                Collision.PointCollision(ref position, ref velocity);
                fade -= Global.moveAmount * fadeSpeed;
                if (fade <= 0) { active = false; return; }
            } else if (type == ParticleType.Flame || type == ParticleType.Frost) {
                velocity += new Vector2(0, -400) * Global.moveAmount;
                position += velocity * Global.moveAmount;
                fade -= Global.moveAmount * fadeSpeed;
                if (fade <= 0) { active = false; return; }
            } else if (type == ParticleType.Spiral) {
                // Spiral is pulled toward a moving center. The pull gets weaker with distance: at
                // distance 0 it is 5000/400 = 12.5, and at 600 it is 5000/1000 = 5, each times 20
                // and moveAmount.
                Vector2 pullVelocity = center - position;
                float distance = pullVelocity.Length();
                // If position equals center, distance is 0 and Normalize produces NaN components.
                pullVelocity.Normalize();

                velocity += pullVelocity * (5000 / (400 + distance)) * Global.moveAmount * 20f;
                position += velocity * Global.moveAmount;
                center += centerVelocity * Global.moveAmount;

                fade -= Global.moveAmount * fadeSpeed;
                if (fade <= 0) { active = false; return; }
            } else if (type == ParticleType.Damage) {
                velocity += Global.gravity * Global.moveAmount * 0.1f;
                Collision.PointCollision(ref position, ref velocity, 0.75f);
                rotation += rotationVelocity * Global.moveAmount;
                fade -= Global.moveAmount * fadeSpeed;
                if (fade <= 0) { active = false; return; }
            } else if (type == ParticleType.Gravity) {
                // Subtracting a downward vector makes Gravity particles speed up upward at 120.
                velocity -= new Vector2(0, 120) * Global.moveAmount;
                position += velocity * Global.moveAmount;
                fade -= Global.moveAmount * fadeSpeed;
                if (fade <= 0) { active = false; return; }
            }

            // Removes particles that have fallen more than 256 below the world's bottom edge,
            // which is World.height * 64 (64 per tile row).
            if (position.Y > World.height * World.tileSize + 256) {
                active = false;
            }

            // This is a shared frame clock for every type except Rain. Flame and Frost use it to
            // pick their sprite frame.
            animation += Global.moveAmount;
        }

        /// <summary>
        /// Floating text that rises at 50 per unit and lasts 1.5 units.
        /// </summary>
        public static void ScrollText(Vector2 position, string text, Color color, float scale) {
            Particle particle;
            World.CreateParticle(out particle);
            if (particle == null) return;
            particle.position = position;
            particle.fade = 1.5f;
            particle.fadeSpeed = 0.667f;
            particle.text = text;
            particle.type = ParticleType.Text;
            particle.scale = scale;
            particle.velocity = new Vector2(0, -50f);
            particle.color = color;
        }

        /// <summary>
        /// Breaks a texture into a 24x24 grid of spiral particles, each taking the color of its
        /// sample. The particles circle position while their center drifts toward target. Reading
        /// pixels with GetData is slow and replaces the shared tempColorBuffer, so call this from
        /// the thread that owns the graphics device.
        /// </summary>
        public static void SpiralEffect(Vector2 position, Vector2 target, Texture2D texture, float radius, Color shockColor) {
            tempColorBuffer = new Color[texture.Width * texture.Height];
            texture.GetData(tempColorBuffer);
            int quality = 24, quality2 = 24;
            ShockwaveParticle(position, shockColor, 2f, 768, ParticleSubType.ThickShockwave);
            for (int j = 0; j < quality2; j++) {
                for (int i = 0; i < quality; i++) {
                    // This samples row j*H/24 and column i*W/24 using integer division. Any
                    // texture at least 1x1 stays within bounds.
                    Color currentColor = tempColorBuffer[j * texture.Height / quality2 * texture.Width + i * texture.Width / quality];
                    // Nearly transparent samples (alpha below 16) create no particle.
                    if (currentColor.A >= 16) {
                        Particle particle;
                        World.CreateParticle(out particle);
                        // When the pool is full, this break only leaves the inner loop. The outer
                        // loop keeps trying for the next rows.
                        if (particle == null) break;
                        particle.center = position;
                        // This maps grid cells onto a square 2*radius wide centered on position.
                        // The next line moves each particle to the middle of its cell.
                        particle.position = position + new Vector2((i - quality / 2) * radius / (quality / 2), (j - quality2 / 2) * radius / (quality2 / 2));
                        particle.position += new Vector2((radius * 2) / quality * 0.5f, (radius * 2) / quality2 * 0.5f);
                        particle.fade = 2f;
                        particle.fadeSpeed = 0.667f;
                        particle.type = ParticleType.Spiral;
                        particle.size = new Vector2(12, 12);
                        Vector2 pullPower = particle.position - position;
                        // The starting velocity is the offset from the center turned 90 degrees,
                        // which makes particles orbit. Farther particles start faster.
                        particle.velocity.X = -pullPower.Y;
                        particle.velocity.Y = pullPower.X;
                        particle.velocity *= 3.25f;
                        // The center reaches target after 4 time units.
                        particle.centerVelocity = (target - position) * 0.25f;
                        particle.velocity += particle.centerVelocity;
                        particle.rotation = Global.random.Next(360);
                        particle.rotationVelocity = Global.random.Next(200) - 100;
                        particle.color = currentColor;
                    }
                }
            }
        }

        /// <summary>
        /// Maps value (fade) to a color ramp: primary above 0.875, then yellow, then red, then
        /// black at 0. For example, value 0.5 gives progress 0.5 between yellow and red. Alpha is
        /// clamped to at most 1.
        /// </summary>
        public static Color GetSparkColor(float value, float alpha) {
            return GetSparkColor(value, alpha, Color.White);
        }
        public static Color GetSparkColor(float value, float alpha, Color primary) {
            if (alpha > 1) {
                alpha = 1;
            }
            byte iAlpha = (byte) (alpha * 255);
            if (value > 0.875) {
                return new Color(primary.R, primary.G, primary.B, iAlpha);
            }
            if (value > 0.625) { //primary to yellow
                float progress = (value - 0.625f) / 0.25f;
                return Global.AverageColors(primary, Color.Yellow, progress, iAlpha);
            }
            if (value > 0.375) { //yellow to red
                float progress = (value - 0.375f) / 0.25f;
                return Global.AverageColors(Color.Yellow, Color.Red, progress, iAlpha);
            }
            else { //red to black (well, nearly black)
                float progress = value / 0.375f;
                return Global.AverageColors(Color.Red, Color.Black, progress, iAlpha);
            }
        }

        /// <summary>
        /// Goes from yellow to red over value 1 to 0.5, then from red to black down to 0. Alpha is
        /// capped at 1.
        /// </summary>
        public static Color GetFlameColor(float value, float alpha) {
            Color myColor = Color.White;
            float progress;

            if (alpha > 1) {
                alpha = 1;
            }
            byte iAlpha = (byte) (alpha * 255);
            if (value > 0.5f) {
                progress = (value - 0.5f) / 0.5f;
                myColor = Global.AverageColors(Color.Yellow, Color.Red, progress, iAlpha);
            } else {
                progress = (value) / 0.5f;
                myColor = Global.AverageColors(Color.Red, Color.Black, progress, iAlpha);
            }
            return myColor;
        }

        /// <summary>
        /// The same ramp as GetFlameColor, but from cyan to blue and then to black.
        /// </summary>
        public static Color GetFrostColor(float value, float alpha) {
            Color myColor = Color.White;
            float progress;

            if (alpha > 1) {
                alpha = 1;
            }
            byte iAlpha = (byte) (alpha * 255);
            if (value > 0.5f) {
                progress = (value - 0.5f) / 0.5f;
                myColor = Global.AverageColors(Color.Cyan, Color.Blue, progress, iAlpha);
            } else {
                progress = (value) / 0.5f;
                myColor = Global.AverageColors(Color.Blue, Color.Black, progress, iAlpha);
            }
            return myColor;

        }

        public static void BloodSplatter(Vector2 position, int amount, Color color) {
            for (int i = 0; i < amount; i++) {
                Particle particle;
                World.CreateParticle(out particle);
                if (particle == null) return;
                particle.type = ParticleType.Blood;
                particle.position = position;
                // The speed is random in 0..99 and can be zero, so some drops start standing
                // still.
                particle.velocity = Global.angleLookup[Global.random.Next(360)];
                particle.velocity *= Global.random.Next(100);
                particle.rotation = Global.random.Next(360);
                particle.fade = 1.0f;
                particle.color = color;
            }
        }

        public static void DirtParticles(Vector2 position, Color color1, Color color2, int count) {
            for (int i = 0; i < count; i++) {
                float alpha = Global.random.Next(6) / 10f;
                Particle particle;
                World.CreateParticle(out particle);
                if (particle == null) return;
                Color color = Global.AverageColors(color1, color2, Global.random.Next(100) / 100f, 255);
                particle.type = ParticleType.Dirt;
                particle.position = new Vector2(position.X + Global.random.Next(56) - 28, position.Y + Global.random.Next(56) - 28);
                particle.velocity = new Vector2(0, 0);
                particle.color = color;
                particle.fade = 1f;
                particle.size.X = Global.random.Next(24) + 8;
                // Two in three chunks are 12x12. The rest are square, from 16 to 35. This
                // overwrites the size.X picked just before.
                if (Global.random.Next(3) != 2) particle.size = new Vector2(12, 12);
                else {
                    particle.size.X = Global.random.Next(20) + 16;
                    particle.size.Y = particle.size.X;
                }
            }
        }

        public static void DriftParticle(Vector2 position, Vector2 velocity, ParticleType type, Color color, float power, float fadeSpeed) {
            DriftParticle(position, velocity, type, color, power, fadeSpeed, 16);
        }
        public static void DriftParticle(Vector2 position, Vector2 velocity, ParticleType type, Color color, float power, float fadeSpeed, float size) {
            Particle particle;
            World.CreateParticle(out particle);
            if (particle == null) return;
            int angle = Global.random.Next(360);
            // Power is scaled by a random factor from 50 up to 99.5.
            power *= (Global.random.Next(100) + 100) / 2f;
            particle.size.X = size;
            particle.size.Y = particle.size.X;
            particle.fade = 1f;
            particle.fadeSpeed = fadeSpeed;
            particle.position = position;
            particle.velocity = velocity + Global.angleLookup[angle] * power;
            particle.type = type;
            particle.color = color;
            particle.rotation = Global.random.Next(360);
            particle.rotationVelocity = Global.random.Next(400) - 200;
        }
        public static Particle SimpleParticle(Vector2 position, Vector2 velocity, ParticleType type, Color color, float power, float fadeSpeed, float size) {
            Particle particle;
            World.CreateParticle(out particle);
            if (particle == null) return null;
            int angle = Global.random.Next(360);
            particle.size.X = size;
            particle.size.Y = particle.size.X;
            particle.fade = 1f;
            particle.fadeSpeed = fadeSpeed;
            particle.position = position;
            particle.velocity = velocity + Global.angleLookup[angle] * power;
            particle.type = type;
            particle.color = color;
            particle.rotation = Global.random.Next(360);
            particle.rotationVelocity = Global.random.Next(400) - 200;
            return particle;
        }

        public static void ShockwaveParticle(Vector2 position, Color color) {
            // 6 * 128 = 768, which is the same default size SpiralEffect uses.
            ShockwaveParticle(position, color, 2f, 6 * 128, ParticleSubType.None);
        }
        public static void ShockwaveParticle(Vector2 position, Color color, float fadeSpeed, float size) {
            ShockwaveParticle(position, color, fadeSpeed, size, ParticleSubType.None);
        }
        public static void ShockwaveParticle(Vector2 position, Color color, float fadeSpeed, float size, ParticleSubType subType) {
            Particle particle;
            World.CreateParticle(out particle);
            if (particle == null) return;
            particle.size.X = size;
            particle.size.Y = particle.size.X;
            particle.fade = 1f;
            particle.fadeSpeed = fadeSpeed;
            particle.position = position;
            particle.type = ParticleType.Shockwave;
            particle.color = color;
            particle.subType = subType;
        }

        /// <summary>
        /// Tells whether outside forces push this particle. Shockwave, Teleport and SparkFloat are
        /// not affected.
        /// </summary>
        public bool ForceAffects() {
            if (type == ParticleType.Shockwave) return false;
            if (type == ParticleType.Teleport) return false;
            if (type == ParticleType.SparkFloat) return false;
            return true;
        }

        public static void ExplodeMob(Vector2 position, Color colora, Color colorb, int count) {
            ExplodeMob(position, colora, colorb, count, Vector2.Zero);
        }
        public static void ExplodeMob(Vector2 position, Color colora, Color colorb, int count, Vector2 velocity) {
            float power;
            int angle, randomType;
            Particle particle;
            Color color1, color2;
            for (int i = 0; i < count; i++) {
                World.CreateParticle(out particle);
                if (particle == null) return;
                particle.position = position;
                particle.fade = 2f;
                particle.fadeSpeed = 0.5f;
                randomType = Global.random.Next(3);
                if (randomType == 0) {
                    particle.type = ParticleType.Star;
                    particle.size = new Vector2(16, 16);
                } else if (randomType == 1) {
                    particle.type = ParticleType.Point;
                    particle.size = new Vector2(16, 16);
                } else {
                    particle.type = ParticleType.Smoke;
                    particle.size.X = Global.random.Next(16) + 16;
                    particle.size.Y = particle.size.X;
                }
                power = (Global.random.Next(50) / 100f + 0.5f);
                angle = Global.random.Next(360);
                if (particle.type == ParticleType.Smoke) {
                    // Smoke speed can be anywhere from 0 up to nearly 149 * power, so smoke
                    // spreads unevenly. Stars and points always get 150 * power.
                    particle.velocity = Global.angleLookup[angle] * power * Global.random.Next(150);
                    particle.rotationVelocity = (30 + Global.random.Next(60));
                } else {
                    particle.velocity = Global.angleLookup[angle] * 150f * power;
                    particle.rotationVelocity = (180 + Global.random.Next(180));
                }
                if (Global.random.Next(2) == 0) particle.rotationVelocity = -particle.rotationVelocity;
                if (Global.random.Next(2) == 0) {
                    color1 = colora;
                    color2 = new Color(colora.R / 2, colora.G / 2, colora.B / 2);
                } else {
                    color1 = colora;
                    color2 = colorb;
                }
                particle.color = Global.AverageColors(color1, color2, Global.random.Next(100) / 100f, 255);
                particle.velocity += velocity;
            }
        }

        public static Particle SparkFloat(Vector2 position) {
            Particle particle;
            World.CreateParticle(out particle);
            if (particle == null) return null;
            int angle = Global.random.Next(360);
            particle.type = ParticleType.SparkFloat;
            particle.fade = 1.2f;
            particle.fadeSpeed = 4;
            particle.position = position;
            particle.velocity = Global.angleLookup[angle] * 200;
            particle.color = Color.White;
            return particle;
        }

        public static Particle ParticleGlow(Vector2 position, float radius, Color color) {
            Particle particle;
            World.CreateParticle(out particle);
            if (particle == null) return null;
            int angle = Global.random.Next(180);
            // This extra random draw keeps the number of Global.random calls the same as
            // elsewhere, so the random sequence stays in step between host and client.
            int angleb = Global.random.Next(360); //this is just to shift global random index, resolves seed syncing issue with host mode
            particle.type = ParticleType.Glow;
            particle.fade = 1.2f;
            particle.fadeSpeed = 2f;
            particle.size = new Vector2(32);
            particle.position = position + Global.angleLookup[angle] * radius;
            particle.velocity = new Vector2((Global.random.Next(40) - 20), -100);
            particle.color = color;
            return particle;
        }

        public static void OnFire(Vector2 position, Vector2 velocity, float radius, bool frost) {
            for (int f = 0; f < 2; f++) {
                int angle = Global.random.Next(360);
                float power = Global.random.Next(101) / 100f;
                FlameParticle(position + Global.angleLookup[angle] * power * radius, velocity + new Vector2(0, -50), frost, 0f);
            }
        }
        public static Particle FlameParticle(Vector2 position, Vector2 velocity, bool frost, float rotation) {
            Particle particle;
            World.CreateParticle(out particle);
            if (particle == null) return null;
            // One in five calls makes a faint smoke puff instead of a flame.
            if (Global.random.Next(5) == 0) {
                particle.type = ParticleType.Smoke;
                particle.fade = 0.5f;
                particle.fadeSpeed = 2;
                particle.position = position;
                if (frost) particle.color = Color.Blue;
                else particle.color = Color.Black;
                int angle = Global.random.Next(360);
                particle.velocity = Global.angleLookup[angle] * 100;
                particle.rotation = Global.random.Next(360);
                particle.rotationVelocity = Global.random.Next(200) - 100;
                // This pushes rotation speed away from zero, so each puff spins at 100 to 199 in
                // magnitude in either direction.
                if (particle.rotationVelocity < 0) particle.rotationVelocity -= 100;
                else particle.rotationVelocity += 100;
                particle.size.X = Global.random.Next(17) + 24;
                particle.size.Y = particle.size.X;
            } else {
                if (frost) particle.type = ParticleType.Frost;
                else particle.type = ParticleType.Flame;
                particle.fade = 1f;
                particle.fadeSpeed = 2f;
                particle.rotation = rotation;
                particle.position = position;
                particle.velocity = velocity;
                particle.velocity -= new Vector2(0, 25);
                // A random start frame keeps flames spawned together from animating in step.
                particle.animation = Global.random.Next(60) / 60f;
            }
            return particle;
        }

        public static void ExplodePlayer(Vector2 position, Color color) {
            float power;
            int angle, randomType;
            Particle particle;
            Color color1, color2;
            // Always tries to spawn 200 particles and stops early if the pool runs out.
            for (int i = 0; i < 200; i++) {
                World.CreateParticle(out particle);
                if (particle == null) return;
                particle.position = position;
                particle.fade = 2f;
                particle.fadeSpeed = 0.5f;
                randomType = Global.random.Next(3);
                if (randomType == 0) {
                    particle.type = ParticleType.Star;
                    particle.size = new Vector2(16, 16);
                } else if (randomType == 1) {
                    particle.type = ParticleType.Point;
                    particle.size = new Vector2(16, 16);
                } else {
                    particle.type = ParticleType.Smoke;
                    particle.size.X = Global.random.Next(16) + 16;
                    particle.size.Y = particle.size.X;
                }
                power = (Global.random.Next(50) / 100f + 0.5f);
                angle = Global.random.Next(360);
                particle.velocity = Global.angleLookup[angle] * 150f * power;
                if (Global.random.Next(2) == 0) {
                    color1 = color;
                    color2 = new Color(color.R / 2, color.G / 2, color.B / 2);
                } else {
                    color1 = color;
                    color2 = Color.White;
                }
                particle.color = Global.AverageColors(color1, color2, Global.random.Next(100) / 100f, 255);
            }
        }

        public static void DamageSpark(Vector2 position, Color color) {
            Particle particle;
            World.CreateParticle(out particle);
            if (particle == null) return;
            int random = Global.random.Next(3);
            if (random == 0) particle.texture = Tex.particleDirt;
            if (random == 1) particle.texture = Tex.particleStar;
            if (random == 2) particle.texture = Tex.particlePoint;
            int angle = Global.random.Next(360);
            float power = (Global.random.Next(100) + 100) / 2f;
            particle.type = ParticleType.Damage;
            particle.color = color;
            particle.position = position;
            particle.velocity = Global.angleLookup[angle] * power;
            particle.rotation = Global.random.Next(360);
            particle.rotationVelocity = Global.random.Next(200) - 100;
            particle.fade = 1f;
            particle.fadeSpeed = 0.5f;
            if (random == 0) particle.size = new Vector2(8, 8);
            else particle.size = new Vector2(16, 16);
        }

        public static void SmokeParticles(Vector2 position, Color color) {
            // Spawns at most once every 4 update counts, however often this is called.
            if (Global.updateCounter % 4 != 0) return;
            Particle particle;
            World.CreateParticle(out particle);
            if (particle == null) return;
            int angle = Global.random.Next(360);
            float power = (Global.random.Next(100) + 100) / 2f;
            particle.type = ParticleType.Smoke;
            particle.color = color;
            particle.position = position;
            particle.velocity = Global.angleLookup[angle] * power;
            particle.rotation = Global.random.Next(360);
            particle.rotationVelocity = Global.random.Next(200) - 100;
            particle.fade = 1f;
            particle.fadeSpeed = 0.5f;
        }

        public static void GravityParticles(Vector2 position) {
            for (int i = 0; i < 1; i++) {
                byte light = (byte) Global.random.Next(128);
                Color color = new Color(light, (byte) 0, light);
                int angle = Global.random.Next(180);
                Particle particle;
                World.CreateParticle(out particle);
                if (particle == null) return;
                particle.type = ParticleType.Gravity;
                particle.color = color;
                particle.position = position + Global.angleLookup[angle] * 16;
                particle.rotation = 0;
                particle.size = new Vector2(Global.random.Next(8) + 16);
                // Lifetime is from 1.0 to 1.9 fade. With fadeSpeed 2 that is 0.5 to 0.95 time
                // units.
                particle.fade = 1 + (Global.random.Next(10) / 10f);
                particle.fadeSpeed = 2;
                particle.velocity = new Vector2(0, -Global.random.Next(50));
            }
        }

        public static Color GetRandomRainColor() {
            int specialRandom = Global.random.Next(7); //one-seventh odds of being white
            if (specialRandom == 0) return Color.White;
            //create random color from purple to white: 
            float power = Global.random.Next(101) / 100f;
            Color color = Global.AverageColors(Color.Purple, Color.White, power, 255);
            return color;
        }

        /// <summary>
        /// White droplets sparkle: they are faster, larger and use the point texture. Other colors
        /// are small dirt-textured specks. This must run after color is set.
        /// </summary>
        public void SetRainState() {
            if (color == Color.White) {
                animationSpeed = 3f; //sparkle!
                texture = Tex.particlePoint;
                size = new Vector2(16, 16);
            } else {
                animationSpeed = 1f;
                texture = Tex.particleDirt;
                size = new Vector2(8, 8);
            }
        }
    }
}
