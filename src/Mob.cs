/*
 * Simulates and draws one creature or physics object in a tile world. Each Update adds forces to
 * forceAccum, then Verlet integrates position against oldPosition. The mob is then resolved
 * against the map and against higher-indexed entries of World.mob. After that a MobType-specific
 * behaviour runs, and CheckLocation refreshes water, switch and despawn state. Behaviours steer
 * only by adding to forceAccum, because velocity is rebuilt each step from position minus
 * oldPosition, so relocating a mob without its speed means moving both points. Kill, Deactivate
 * and CheckLocation retire a mob by clearing active and, where a spawn tile exists, marking that
 * tile for respawn.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Coral
{
    /// <summary>
    /// Angles held in rotation, direction and targetDirection are in degrees and turn into radians
    /// only inside Draw. The public fields are also written directly by other code, as FireMob and
    /// Split do when they set up a new mob taken from World.
    /// </summary>
    class Mob
    {
        /// <summary>
        /// Cleared by Kill, Deactivate and CheckLocation. MobToMobCollision ignores other mobs
        /// whose flag is false.
        /// </summary>
        public bool active;
        /// <summary>
        /// Slot in World.mob, or -1 after Reset. It staggers player searches in UpdateScheduler and
        /// sets where MobToMobCollision starts its scan.
        /// </summary>
        public int index;
        /// <summary>
        /// Physics and collision use the float radius, while most sprites are sized from radiusInt,
        /// so any code that changes one also updates the other, as FireMob and Split do.
        /// </summary>
        public float radius;
        public int radiusInt;
        public bool dead;
        public int value;
        public MobType type;
        public MobSubType subType;
        /// <summary>
        /// Position at the previous step. Verlet derives velocity from position minus this, so
        /// shifting only position gives the mob speed, which FireMob uses to launch a cannon ball.
        /// </summary>
        public Vector2 position;
        public Vector2 oldPosition;
        /// <summary>
        /// Displacement per step, rebuilt by Verlet and capped there. Behaviours compare velocity *
        /// 60 against thresholds such as 150 or 400.
        /// </summary>
        public Vector2 velocity;
        /// <summary>
        /// Only UpdateGate reads this, to spot the frame where the gate comes to rest.
        /// </summary>
        public Vector2 oldVelocity;
        /// <summary>
        /// Scratch copy inside Verlet that holds the pre-step position until it becomes
        /// oldPosition.
        /// </summary>
        public Vector2 tempPosition;
        public Vector2 surfNormal;
        /// <summary>
        /// Summed by Update, the behaviours and CheckLocation, then applied and zeroed by Verlet.
        /// Anything added after Verlet in a frame, such as jumps and water drag, takes effect on
        /// the next frame's step.
        /// </summary>
        public Vector2 forceAccum;
        /// <summary>
        /// Fixed mobs are snapped back here every Update, and gates and movers keep one axis pinned
        /// to it.
        /// </summary>
        public Vector2 spawnPosition;
        /// <summary>
        /// Result of this frame's world collision test, which UpdateMover uses to reverse
        /// direction.
        /// </summary>
        public bool collision;
        /// <summary>
        /// Travel direction flag for movers, flipped on every world collision.
        /// </summary>
        public bool toggle;
        /// <summary>
        /// Set by Verlet from the velocity before the speed cap is applied.
        /// </summary>
        public float velocitySquared;
        /// <summary>
        /// Rolling angle in degrees, advanced from horizontal travel in Update and drawn negated.
        /// </summary>
        public float rotation;
        /// <summary>
        /// Facing in degrees. It is used for thrust and aiming through Global.angleLookup and for
        /// drawing fish, flies, cannon barrels and flower heads.
        /// </summary>
        public float direction;
        /// <summary>
        /// Turn rate carried between frames by Global.SeekRotationNatural for flowers and cannons.
        /// </summary>
        public float directionVelocity;
        /// <summary>
        /// Last aim direction at the player, kept when sight is lost so turrets hold their heading.
        /// </summary>
        public float targetDirection;
        /// <summary>
        /// Lifetime countdown. Zero means no limit, and once a positive value counts down to zero
        /// or below the mob is killed.
        /// </summary>
        public float timer;
        /// <summary>
        /// Wander countdown: when it runs out with no player in sight, a fresh random target point
        /// is chosen.
        /// </summary>
        public float targetTimer;
        /// <summary>
        /// Fish only: seconds of delay after entering water before steering starts.
        /// </summary>
        public float actionTimer;
        /// <summary>
        /// Cooldown between hops and jumps, counted down in Update.
        /// </summary>
        public float jumpTimer;
        /// <summary>
        /// Cooldown between shots. FireBullet and FireMob set it to 2, and shooters add to it.
        /// </summary>
        public float fireDelay;
        /// <summary>
        /// Wing animation phase in 0..1, advanced only by DrawFly.
        /// </summary>
        public float animate;
        /// <summary>
        /// Freeze countdown, set to 10 by Freeze. While above zero most behaviours stop, the speed
        /// cap and bounce change, and Draw tints and overlays the sprite.
        /// </summary>
        public float freezeEffect;
        public float health;
        public float maxHealth;
        /// <summary>
        /// Created on first use by the steering behaviours and filled by the World player searches.
        /// It is either an active chase target or a wander point.
        /// </summary>
        public Target target;
        /// <summary>
        /// Tile the mob was spawned from, or -1. Deactivate marks this tile inactive and sets its
        /// respawn time.
        /// </summary>
        public int mapX;
        public int mapY;
        /// <summary>
        /// Tile coordinates of the gate's first and second linked switches; -1 for linkX means not
        /// found yet.
        /// </summary>
        public int linkX;
        public int linkY;
        public int linkX2;
        public int linkY2;
        /// <summary>
        /// Gate only: largest Y reached while no switch is on, used to stop the gate moving back
        /// more than 4 units.
        /// </summary>
        public float limit;
        /// <summary>
        /// Index in World.mob of a mob this one depends on, or -1. When set, the distance despawn
        /// is skipped and the mob goes inactive together with its link.
        /// </summary>
        public int linkMob;
        public bool inWater;
        public bool onGround;
        /// <summary>
        /// Cleared each frame by CheckLocation. While set, Update damps vertical motion instead of
        /// adding gravity, unless disableWallGravity is also set.
        /// </summary>
        public bool wallTrack;
        /// <summary>
        /// Written by UpdateJumper and read by the next frame's Update, because the force step runs
        /// before the behaviour.
        /// </summary>
        public bool disableWallGravity;

        /// <summary>
        /// A new Mob starts inactive with default physics values until a caller fills in type and
        /// position.
        /// </summary>
        public Mob()
        {
            Reset();
        }

        /// <summary>
        /// Returns the mob to defaults. index and all link and map fields become -1, meaning none.
        /// collision, toggle and oldVelocity keep their earlier values.
        /// </summary>
        public void Reset()
        {
            active = false;
            index = -1;
            radius = 32.0f;
            radiusInt = 32;
            dead = false;
            value = 1;
            rotation = 0.0f;
            direction = 0.0f;
            directionVelocity = 0.0f;
            targetDirection = 0.0f;
            health = 1.0f;
            maxHealth = 1.0f;
            mapX = -1;
            mapY = -1;
            linkX = -1;
            linkY = -1;
            linkX2 = -1;
            linkY2 = -1;
            limit = 0.0f;
            linkMob = -1;
            inWater = false;
            onGround = false;
            wallTrack = false;
            disableWallGravity = false;
            type = MobType.None;
            subType = MobSubType.None;
            position = Vector2.Zero;
            oldPosition = Vector2.Zero;
            velocity = Vector2.Zero;
            tempPosition = Vector2.Zero;
            surfNormal = Vector2.Zero;
            forceAccum = Vector2.Zero;
            spawnPosition = Vector2.Zero;
            velocitySquared = 0.0f;
            timer = 0.0f;
            targetTimer = 0.0f;
            actionTimer = 0.0f;
            jumpTimer = 0.0f;
            fireDelay = 0.0f;
            animate = 0.0f;
            freezeEffect = 0.0f;
            // Dropping the target makes the next steering behaviour create a fresh one, so no
            // chase state carries over.
            target = null;
        }

        /// <summary>
        /// Draws the mob around its centre for the current frame, choosing sprites by type. The
        /// freeze tint goes on the main sprites, and a separate translucent freeze overlay is drawn
        /// last.
        /// </summary>
        public void Draw()
        {
            // Off-screen mobs return at once. This also skips the smoke and fire particles and the
            // fly animation below, which only advance when drawn.
            if (!Camera.IsOnScreen(position, radius * 3.0f))
                return;
            int alpha;
            Color color = Color.White;

            // Shooters take the world colour and never get the freeze tint, though the overlay at
            // the end still shows.
            if (type == MobType.DartShooter || type == MobType.FlameShooter || type == MobType.FrostShooter)
            {
                color = World.worldColor;
            }
            else
            {
                // Freeze tint drops the red channel (the variable named alpha is used as red
                // here). From 10 down to 1 red is 0, and in the last unit it climbs back;
                // freezeEffect 0.5 gives (127, 255, 255).
                if (freezeEffect > 0.0f)
                {
                    if(freezeEffect > 1.0f)
                        alpha = 0;
                    else
                        alpha = (int)((1.0f - freezeEffect) * 255);
                    color = new Color((byte)alpha, (byte)255, (byte)255);
                }
            }

            if (type == MobType.Zombie)
            {
                // Zombie layers: rotated body, fixed shine, a rotated skin drawn 4 pixels larger,
                // then unrotated eyes on top so they stay level as the body rolls.
                Global.spriteBatch.Draw(Tex.zombie, new Rectangle((int)position.X, (int)position.Y, radiusInt * 2, radiusInt * 2), null, color, -rotation * (float)Math.PI / 180.0f, new Vector2(32, 32), SpriteEffects.None, 0.0f);
                Global.spriteBatch.Draw(Tex.sphereShine, new Rectangle((int)position.X, (int)position.Y, radiusInt * 2, radiusInt * 2), null, new Color((byte)255,(byte)255,(byte)255,(byte)192), 0.0f, new Vector2(32, 32), SpriteEffects.None, 0.0f);
                Global.spriteBatch.Draw(Tex.skeletonSkin, new Rectangle((int)position.X, (int)position.Y, radiusInt * 2 + 4, radiusInt * 2 + 4), null, new Color((byte)255, (byte)255, (byte)255, (byte)192), -rotation * (float)Math.PI / 180.0f, new Vector2(32, 32), SpriteEffects.None, 0.0f);
                Global.spriteBatch.Draw(Tex.evilEyes, new Rectangle((int)position.X, (int)position.Y, radiusInt * 2, radiusInt * 2), null, color, 0.0f, new Vector2(32, 32), SpriteEffects.None, 0.0f);
            }
            else if(type == MobType.Ninja)
            {
                // Ninja opacity grows with speed: |velocity| * 60, minus 200, halved, clamped to
                // 0..255. Speed 8 gives (480 - 200) * 0.5 = 140, and anything at or below about
                // 3.33 gives 0.
                float trailAlpha = velocity.Length() * 60.0f;
                trailAlpha = (trailAlpha - 200.0f) * 0.5f;
                if (trailAlpha < 0.0f)
                    trailAlpha = 0.0f;
                if (trailAlpha > 255.0f)
                    trailAlpha = 255.0f;
                byte alpha8 = (byte)trailAlpha;
                Global.spriteBatch.Draw(Tex.ninja, new Rectangle((int)position.X, (int)position.Y, radiusInt * 2, radiusInt * 2), null, new Color((byte)128, (byte)128, (byte)128, alpha8), -rotation * (float)Math.PI / 180.0f, new Vector2(32, 32), SpriteEffects.None, 0.0f);
                Global.spriteBatch.Draw(Tex.sphereShine, new Rectangle((int)position.X, (int)position.Y, radiusInt * 2, radiusInt * 2), null, new Color((byte)128, (byte)128, (byte)128, alpha8), 0.0f, new Vector2(32, 32), SpriteEffects.None, 0.0f);
                Global.spriteBatch.Draw(Tex.evilEyes, new Rectangle((int)position.X, (int)position.Y, radiusInt * 2, radiusInt * 2), null, color, 0.0f, new Vector2(32, 32), SpriteEffects.None, 0.0f);
            }
            else if(type == MobType.Skeleton)
            {
                // Skeleton back texture is drawn twice, once level and once rolled, under the eyes
                // and the rolled skeleton.
                Global.spriteBatch.Draw(Tex.skeletonBack, new Rectangle((int)position.X, (int)position.Y, radiusInt * 2, radiusInt * 2), null, color, 0.0f, new Vector2(32, 32), SpriteEffects.None, 0.0f);
                Global.spriteBatch.Draw(Tex.skeletonBack, new Rectangle((int)position.X, (int)position.Y, radiusInt * 2, radiusInt * 2), null, color, -rotation * (float)Math.PI / 180.0f, new Vector2(32, 32), SpriteEffects.None, 0.0f);
                Global.spriteBatch.Draw(Tex.evilEyes, new Rectangle((int)position.X, (int)position.Y, radiusInt * 2, radiusInt * 2), null, color, 0.0f, new Vector2(32, 32), SpriteEffects.None, 0.0f);
                Global.spriteBatch.Draw(Tex.skeleton, new Rectangle((int)position.X, (int)position.Y, radiusInt * 2, radiusInt * 2), null, color, -rotation * (float)Math.PI / 180.0f, new Vector2(32, 32), SpriteEffects.None, 0.0f);
            }
            else if(type == MobType.CannonBall)
            { 
                // Cannon ball uses only the top-left 64x64 cell of its texture. The shine uses
                // origin 33 on the same size, shifting it by a pixel.
                Global.spriteBatch.Draw(Tex.cannonBall, new Rectangle((int)position.X, (int)position.Y, radiusInt * 2, radiusInt * 2), new Rectangle(0, 0, 64, 64), color, 0.0f, new Vector2(32, 32), SpriteEffects.None, 0.0f);
                Global.spriteBatch.Draw(Tex.sphereShine, new Rectangle((int)position.X, (int)position.Y, radiusInt * 2, radiusInt * 2), null, new Color((byte)255, (byte)255, (byte)255, (byte)128), 0.0f, new Vector2(33, 33), SpriteEffects.None, 0.0f);
            }
            else if(type == MobType.Bubble)
            {
                Global.spriteBatch.Draw(Tex.bubble, new Rectangle((int)position.X, (int)position.Y, radiusInt * 2, radiusInt * 2), new Rectangle(0, 0, 64, 64), color, 0.0f, new Vector2(32, 32), SpriteEffects.None, 0.0f);
            }
            else if(type == MobType.Spike)
            {
                Global.spriteBatch.Draw(Tex.spike, new Rectangle((int)position.X, (int)position.Y, radiusInt * 2, radiusInt * 2), new Rectangle(0, 0, 64, 64), color, -rotation * (float)Math.PI / 180.0f, new Vector2(32, 32), SpriteEffects.None, 0.0f);
                // Spike halo is drawn at three times radiusInt from a 96x96 source cell, pivoting
                // on its own centre at (48, 48).
                Global.spriteBatch.Draw(Tex.spikeAround, new Rectangle((int)position.X, (int)position.Y, radiusInt * 3, radiusInt * 3), new Rectangle(0, 0, 96, 96), color, -rotation * (float)Math.PI / 180.0f, new Vector2(48, 48), SpriteEffects.None, 0.0f);
                Global.spriteBatch.Draw(Tex.sphereShine, new Rectangle((int)position.X, (int)position.Y, radiusInt * 2, radiusInt * 2), null, new Color((byte)255, (byte)192, (byte)192, (byte)128), 0.0f, new Vector2(33, 33), SpriteEffects.None, 0.0f);
            }
            else if (type == MobType.Food)
            {
                // Food, boulders, movers and the types below draw at a fixed 64 pixels whatever
                // their radius.
                Global.spriteBatch.Draw(Tex.resourceFood, new Rectangle((int)position.X, (int)position.Y, 64, 64), new Rectangle(0, 0, 64, 64), color, -rotation * (float)Math.PI / 180.0f, new Vector2(32, 32), SpriteEffects.None, 0.0f);
                Global.spriteBatch.Draw(Tex.sphereShine, new Rectangle((int)position.X, (int)position.Y, 66, 66), null, new Color((byte)255, (byte)255, (byte)255, (byte)128), 0.0f, new Vector2(33, 33), SpriteEffects.None, 0.0f);
            }
            else if (type == MobType.Boulder)
            {
                Global.spriteBatch.Draw(Tex.boulder, new Rectangle((int)position.X, (int)position.Y, 64, 64), new Rectangle(0, 0, 64, 64), color, -rotation * (float)Math.PI / 180.0f, new Vector2(32, 32), SpriteEffects.None, 0.0f);
                Global.spriteBatch.Draw(Tex.sphereShineSimple, new Rectangle((int)position.X, (int)position.Y, 66, 66), null, new Color((byte)255, (byte)255, (byte)255, (byte)255), 0.0f, new Vector2(33, 33), SpriteEffects.None, 0.0f);
            }
            else if (type == MobType.BoulderFire)
            {
                Global.spriteBatch.Draw(Tex.boulderFire, new Rectangle((int)position.X, (int)position.Y, 64, 64), new Rectangle(0, 0, 64, 64), color, -rotation * (float)Math.PI / 180.0f, new Vector2(32, 32), SpriteEffects.None, 0.0f);
                Global.spriteBatch.Draw(Tex.sphereShineSimple, new Rectangle((int)position.X, (int)position.Y, 66, 66), null, new Color((byte)255, (byte)255, (byte)255, (byte)255), 0.0f, new Vector2(33, 33), SpriteEffects.None, 0.0f);
                // Smoke is emitted once per drawn frame, so on-screen burning and icy boulders
                // trail particles.
                Particle.SmokeParticles(position, new Color((byte)255, (byte)64, (byte)64));
            }
            else if (type == MobType.BoulderIce)
            {
                Global.spriteBatch.Draw(Tex.boulderIce, new Rectangle((int)position.X, (int)position.Y, 64, 64), new Rectangle(0, 0, 64, 64), color, -rotation * (float)Math.PI / 180.0f, new Vector2(32, 32), SpriteEffects.None, 0.0f);
                Global.spriteBatch.Draw(Tex.sphereShineSimple, new Rectangle((int)position.X, (int)position.Y, 66, 66), null, new Color((byte)255, (byte)255, (byte)255, (byte)255), 0.0f, new Vector2(33, 33), SpriteEffects.None, 0.0f);
                Particle.SmokeParticles(position, Color.Cyan);
            }
            else if (type == MobType.MoverHorz || type == MobType.MoverVert)
            {
                Global.spriteBatch.Draw(Tex.mover, new Rectangle((int)position.X, (int)position.Y, 64, 64), new Rectangle(0, 0, 64, 64), color, 0.0f, new Vector2(32, 32), SpriteEffects.None, 0.0f);
                Global.spriteBatch.Draw(Tex.sphereShine, new Rectangle((int)position.X, (int)position.Y, 66, 66), null, new Color((byte)255, (byte)255, (byte)255, (byte)255), 0.0f, new Vector2(33, 33), SpriteEffects.None, 0.0f);
            }
            else if(type == MobType.Cannon)
            {
                // Barrel is 90 wide and follows direction (aim), while the stand follows rotation,
                // both pivoting at (32, 32).
                Global.spriteBatch.Draw(Tex.cannon, new Rectangle((int)position.X, (int)position.Y, 90, 64), null, color, -direction * (float)Math.PI / 180.0f, new Vector2(32, 32), SpriteEffects.None, 0.0f);
                Global.spriteBatch.Draw(Tex.cannonStand, new Rectangle((int)position.X, (int)position.Y, 64, 64), null, color, -rotation * (float)Math.PI / 180.0f, new Vector2(32, 32), SpriteEffects.None, 0.0f);
            }
            else if (type == MobType.Flower)
            {
                Global.spriteBatch.Draw(Tex.rootBall, new Rectangle((int)position.X, (int)position.Y, 64, 64), null, color, -rotation * (float)Math.PI / 180.0f, new Vector2(32, 32), SpriteEffects.None, 0.0f);
                // Flower head is drawn at 128 pixels with pivot (15, 60), so it swings about a
                // point near its base as direction turns.
                Global.spriteBatch.Draw(Tex.flower, new Rectangle((int)position.X, (int)position.Y, 128, 128), null, color, -direction * (float)Math.PI / 180.0f, new Vector2(15, 60), SpriteEffects.None, 0.0f);
            }
            else if (type == MobType.Fish)
            {
                Global.spriteBatch.Draw(Tex.fish, new Rectangle((int)position.X, (int)position.Y, 64, 64), null, color, -direction * (float)Math.PI / 180.0f, new Vector2(32, 32), SpriteEffects.None, 0.0f);
            }
            else if (type == MobType.FlyBlue)
            {
                DrawFly(Tex.flyBlue, color);
            }
            else if (type == MobType.FlyRed)
            {
                DrawFly(Tex.flyRed, color);
            }
            else if(type == MobType.Flame)
            {
                // Flame and Frost are never shooters, so color is white or freeze-tinted here;
                // halving A takes 255 to 127.
                color.A /= 2;
                Global.spriteBatch.Draw(Tex.flameElemental, new Rectangle((int)position.X, (int)position.Y, 64, 64), null, color, -rotation * (float)Math.PI / 180.0f, new Vector2(32, 32), SpriteEffects.None, 0.0f);
                Global.spriteBatch.Draw(Tex.sphereShineSimple, new Rectangle((int)position.X, (int)position.Y, 64, 64), null, new Color((byte)255, (byte)255, (byte)255, (byte)255), 0.0f, new Vector2(33, 33), SpriteEffects.None, 0.0f);
                // Fire particles get the per-step velocity scaled by 60; the last argument
                // separates the frost variant.
                Particle.OnFire(position, velocity * 60.0f, radius, false);
            }
            else if(type == MobType.Frost)
            {
                color.A /= 2;
                Global.spriteBatch.Draw(Tex.frostElemental, new Rectangle((int)position.X, (int)position.Y, 64, 64), null, color, -rotation * (float)Math.PI / 180.0f, new Vector2(32, 32), SpriteEffects.None, 0.0f);
                Global.spriteBatch.Draw(Tex.sphereShineSimple, new Rectangle((int)position.X, (int)position.Y, 64, 64), null, new Color((byte)255, (byte)255, (byte)255, (byte)255), 0.0f, new Vector2(33, 33), SpriteEffects.None, 0.0f);
                Particle.OnFire(position, velocity * 60.0f, radius, true);
            }
            else if(type == MobType.DartShooter)
            {
                Global.spriteBatch.Draw(Tex.dartShooter, new Rectangle((int)position.X, (int)position.Y, 64, 64), null, color, 0.0f, new Vector2(32, 32), SpriteEffects.None, 0.0f);
            }
            else if(type == MobType.FlameShooter)
            {
                Global.spriteBatch.Draw(Tex.flameShooter, new Rectangle((int)position.X, (int)position.Y, 64, 64), null, color, 0.0f, new Vector2(32, 32), SpriteEffects.None, 0.0f);
            }
            else if (type == MobType.FrostShooter)
            {
                Global.spriteBatch.Draw(Tex.frostShooter, new Rectangle((int)position.X, (int)position.Y, 64, 64), null, color, 0.0f, new Vector2(32, 32), SpriteEffects.None, 0.0f);
            }
            else if (type == MobType.Gate)
            {
                Global.spriteBatch.Draw(Tex.gate, new Rectangle((int)position.X, (int)position.Y, 64, 64), null, color, -rotation * (float)Math.PI / 180.0f, new Vector2(32, 32), SpriteEffects.None, 0.0f);
            }

            // Overlay alpha is 192 * freezeEffect capped at 192, so it stays at 192 until the last
            // unit of freeze and then fades.
            if (freezeEffect > 0.0f)
            {
                alpha = (int)(192 * freezeEffect);
                if (alpha > 192)
                    alpha = 192;

                // Overlay size is radiusInt * 5 / 2, for example 80 at radius 32. Shooters get a
                // further 5 / 4, giving 100.
                int rectSize = radiusInt * 5 / 2;
                if (type == MobType.DartShooter || type == MobType.FlameShooter || type == MobType.FrostShooter)
                {
                    rectSize = rectSize * 5 / 4;
                }
                Rectangle wholeRect = new Rectangle((int)position.X, (int)position.Y, rectSize, rectSize);
                Global.spriteBatch.Draw(Tex.freezeEffect, wholeRect, null, new Color((byte)255, (byte)255, (byte)255, (byte)alpha), -rotation * (float)Math.PI / 180.0f, new Vector2(32, 32), SpriteEffects.None, 0.0f);
            }
        }
        
        /// <summary>
        /// Draws a fly from three cut-outs of one texture: back wing, front wing and body. The
        /// sprite is mirrored for left-facing directions so it never appears upside down.
        /// </summary>
        public void DrawFly(Texture2D atexture, Color color)
        {
            float rot = direction;
            bool flip = false;
            // Directions strictly between 90 and 270 flip the sprite and take 180 off. Direction
            // 200 draws flipped at 20 degrees, and 90 and 270 themselves stay unflipped.
            if (rot > 90.0f && rot < 270.0f)
            {
                flip = true;
                rot = direction - 180.0f;
            }
            else
            {
                rot = direction;
            }
            
            // Triangle wave: animate 0 gives 32, 0.5 gives 64, 0.75 gives 128 - 80 = 48. After * 3
            // / 2 the front wing width swings between 48 and 96, and the back wing gets half that.
            int testAni = 32 + (int)(animate * 64);
            if (testAni > 64)
                testAni = 128 - testAni;
            testAni = testAni * 3 / 2;

            Global.spriteBatch.Draw(atexture, new Rectangle((int)position.X, (int)position.Y, testAni / 2, 100), new Rectangle(124, 0, 68, 192), color, -rot * (float)Math.PI / 180.0f, new Vector2(flip ? 0 : 64, 100), flip ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0.0f);
            Global.spriteBatch.Draw(atexture, new Rectangle((int)position.X, (int)position.Y, testAni, 192), new Rectangle(58, 0, 68, 192), color, -rot * (float)Math.PI / 180.0f, new Vector2(flip ? 0 : 64, 100), flip ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0.0f);
            Global.spriteBatch.Draw(atexture, new Rectangle((int)position.X, (int)position.Y, 48, 100), new Rectangle(0, 20, 48, 100), color, -rot * (float)Math.PI / 180.0f, new Vector2(24, 60), flip ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0.0f);

            // Phase advances at six cycles per unit of Global.moveAmount and wraps to 0 once it
            // reaches 1.
            animate += Global.moveAmount * 6.0f;
            if (animate >= 1.0f)
                animate = 0.0f;
        }

        /// <summary>
        /// Position Verlet step: velocity is the gap between position and oldPosition, capped by
        /// type. The accumulated force is applied scaled by moveAmount squared, then the old
        /// position is rolled forward and the force cleared.
        /// </summary>
        public void Verlet()
        {
            tempPosition = position;

            velocity = position - oldPosition;
            velocitySquared = velocity.LengthSquared();

            float maxSpeed = 12.0f; //mob max speed
            // Gates are capped at 4 even when frozen. Flies (6) and bubbles (4) get their lower
            // caps only while not frozen, so frozen ones can fall at the general 12.
            if(type == MobType.Gate)
            {
                maxSpeed = 4.0f;
            }
            else if(freezeEffect <= 0.0f)
            {
                if (type == MobType.FlyBlue || type == MobType.FlyRed)
                {
                    maxSpeed = 6.0f;
                }
                else if (type == MobType.Bubble)
                {
                    maxSpeed = 4.0f;
                }
            }

            // Caps the step length: velocity (15, 0) has square 225 >= 144, so it is scaled by 12
            // / 15 to (12, 0). The square compare avoids a square root on most frames.
            if (velocitySquared >= maxSpeed * maxSpeed)
            {
                float s;
                s = velocity.Length();
                velocity *= maxSpeed / s;
            }
            // Forces change position by force * moveAmount squared on top of the carried velocity.
            position += velocity + forceAccum * Global.moveAmount * Global.moveAmount;

            // Uses the saved pre-step position, because position has already been advanced.
            oldPosition = tempPosition;
            forceAccum = Vector2.Zero;
        }

        /// <summary>
        /// One simulation step, and the order matters. Forces are added, then Verlet moves the mob,
        /// world collision sets onGround, and mob-to-mob contact follows. Then the type behaviour
        /// runs, CheckLocation refreshes tile flags, and the countdown timers tick.
        /// </summary>
        public void Update()
        {
            if (!IsFixed())
            {
                // Flies and movers get no gravity and move only by their own steering forces.
                if(type!= MobType.FlyBlue && type != MobType.FlyRed && type != MobType.MoverVert && type != MobType.MoverHorz)
                {
                    // Bubbles float and only fall while frozen.
                    if(type == MobType.Bubble)
                    {
                        if (freezeEffect > 0.0f)
                        {
                            forceAccum += Global.gravity;
                        }
                    }
                    else
                    {
                        if (wallTrack && !disableWallGravity)
                        {
                            // On a wall the vertical force is -velocity.Y * 3000 instead of
                            // gravity, braking vertical motion so the mob holds its height.
                            forceAccum.Y += -velocity.Y * 60.0f * 50.0f;
                        }
                        else if (inWater)
                        {
                            // In water gravity drops to a tenth, and fish get none.
                            if (type != MobType.Fish)
                            {
                                forceAccum += Global.gravity * 0.1f;
                            }
                        }
                        else
                        {
                            forceAccum += Global.gravity;
                        }
                    }
                }
            }
            else
            {
                // Fixed mobs are put back on their spawn point each frame, with oldPosition equal
                // so Verlet starts from zero velocity.
                oldPosition = spawnPosition;
                position = oldPosition;
            }

            if(type == MobType.Gate)
            {
                // Gates can only move vertically, so the step starts with no horizontal motion.
                position.X = oldPosition.X;
            }

            Verlet(); //must be called before collision, but after gravity is added to force

            if (freezeEffect <= 0.0f)
            {
                // Rolling without slipping: a horizontal move of one circumference (2 * pi *
                // radius, about 201 at radius 32) turns the mob by -360 degrees. Frozen mobs slide
                // without turning.
                rotation += (position.X - oldPosition.X) * -360.0f / (6.28318f * radius);
            }

            // onGround is rebuilt each frame from this frame's contacts, here and in
            // MobToMobCollision.
            onGround = false;
            collision = false;
            // Bouncing types also get oldPosition adjusted so they rebound by GetBounceFactor; the
            // others are only pushed out of the map.
            if (!IsBounce())
            {
                collision = Collision.CircleCollision(ref position, radius, radiusInt, null);
            }
            else
            {
                collision = Collision.CircleCollisionBounce(ref position, ref oldPosition, radius, radiusInt, GetBounceFactor());
            }

            // Collision.surfNormal is shared state from the last collision call, so it must be
            // read right after that call. A negative Y normal counts as standing on ground.
            if (collision && Collision.surfNormal.Y < 0.0f)
            {
                onGround = true;
                if(type == MobType.Bubble && freezeEffect > 0.0f)
                {
                    // A frozen bubble resting on lava takes 1 damage at its lowest point, which
                    // kills it at the default health of 1.
                    int xTile = (int)(position.X / World.tileSize);
                    int yTile = (int)(position.Y / World.tileSize);
                    Tile tile;
                    if(World.GetTile(xTile, yTile + 1, out tile))
                    {
                        if(tile.terrain == MapTerrain.Lava)
                        {
                            Damage(1.0f, position + new Vector2(0.0f, radius), true);
                        }
                    }
                }
            }

            // Runs after the world collision so it can also set onGround for either mob of a pair.
            MobToMobCollision();

            switch (type)
            {
                case MobType.Spike:
                    UpdateSpike();
                    break;
                case MobType.Flower:
                    UpdateFlower();
                    break;
                case MobType.Cannon:
                    UpdateCannon();
                    break;
                case MobType.Flame:
                    UpdateJumper();
                    break;
                case MobType.Frost:
                    UpdateJumper();
                    break;
                case MobType.DartShooter:
                    UpdateShooter();
                    break;
                case MobType.FlameShooter:
                    UpdateShooter();
                    break;
                case MobType.FrostShooter:
                    UpdateShooter();
                    break;
                case MobType.Gate:
                    UpdateGate();
                    break;
                case MobType.Fish:
                    UpdateFish();
                    break;
                case MobType.Bubble:
                    UpdateBubble();
                    break;
                case MobType.FlyBlue:
                    UpdateFly(); 
                    break;
                case MobType.FlyRed:
                    UpdateFly(); 
                    break;
                case MobType.MoverHorz:
                    UpdateMover();
                    break;
                case MobType.MoverVert:
                    UpdateMover();
                    break;
                case MobType.Ninja:
                    UpdateJumper();
                    break;
                case MobType.Skeleton:
                    UpdateJumper();
                    break;
                case MobType.Zombie:
                    UpdateJumper();
                    break;
            }
            // Refreshes inWater and wallTrack for the next frame's forces and adds water drag,
            // which Verlet applies next frame.
            CheckLocation();

            // Countdowns step down by Global.moveAmount and may go slightly below zero; only timer
            // has an action at the end.
            if (fireDelay > 0.0f)
            {
                fireDelay -= Global.moveAmount;
            }

            if (freezeEffect > 0.0f)
            {
                freezeEffect -= Global.moveAmount;
            }

            if (jumpTimer > 0.0f)
            {
                jumpTimer -= Global.moveAmount;
            }

            // Only a positive timer counts, so an unlimited mob (timer 0) never hits the Kill
            // below.
            if (timer > 0.0f)
            {
                timer -= Global.moveAmount;
                if (timer <= 0.0f)
                {
                    Kill();
                }
            }
        }

        /// <summary>
        /// Spike hops at random: once its cooldown is over, it stands on ground and its vertical
        /// speed is at most 6, it gets a 4 second cooldown and a large one-off force.
        /// </summary>
        public void UpdateSpike()
        {
            if (freezeEffect > 0.0f)
                return;

            if (jumpTimer <= 0.0f && Math.Abs(velocity.Y) <= 6.0f && onGround)
            {
                jumpTimer = 4.0f;
                // Random angle from 45 to 134 degrees inclusive, looked up in Global.angleLookup.
                int dir = Global.random.Next(90) + 45;
                forceAccum += Global.angleLookup[dir] * 600.0f * 60.0f;

                // The sound plays only for spikes within 512 units of the visible area.
                if (Camera.IsOnScreen(position,512.0f))
                {
                    Global.PlaySound("Boing1");
                }
            }
        }

        /// <summary>
        /// Fish swim toward the nearest visible player, or wander to random points, while in water.
        /// On land they flop in random hops.
        /// </summary>
        public void UpdateFish()
        {
            if (freezeEffect > 0.0f)
                return;

            if (target == null)
            {
                target = new Target();
            }

            // The player search runs on one frame in thirty for this mob; in between, target keeps
            // its last result.
            bool update = UpdateScheduler();

            if(update)
                World.FindClosestVisiblePlayer(position, target);

            // With no player found, a new wander point is picked whenever targetTimer has run out,
            // then again every 6 units.
            if(!target.active)
            {
                if (targetTimer <= 0.0f)
                {
                    // Next(17) - 8 gives -8..8, so the wander point lies up to 8 tiles away on
                    // each axis from the current position.
                    target.position = position + new Vector2((Global.random.Next(17) - 8) * World.tileSize, (Global.random.Next(17) - 8) * World.tileSize);
                    targetTimer = 6.0f;
                }
                targetTimer -= Global.moveAmount;
            }
            else
            {
                // While chasing, the timer is held at 1, so wandering resumes 1 unit after the
                // player is lost.
                targetTimer = 1.0f;
            }

            if (inWater)
            {
                // Keeps the hop cooldown at 2 while swimming, so a fish leaving water waits that
                // long before its first hop.
                jumpTimer = 2.0f;

                // actionTimer is 0.5 on entering water, so steering and thrust start only after
                // that delay.
                if (actionTimer > 0.0f)
                {
                    actionTimer -= Global.moveAmount;
                    return;
                }

                // Zero offset (fish on its target) skips steering, since normalising a zero vector
                // is undefined.
                Vector2 drift = target.GetPosition() - position;
                if (drift != Vector2.Zero)
                {
                    drift.Normalize();

                    float rotaTarget = Global.FastArcTan(drift);
                    // Turns toward the target by at most moveAmount * 180 degrees per frame.
                    direction = Global.SeekRotation(direction, rotaTarget, Global.moveAmount * 180.0f);

                    // Thrust only fires once the facing is within 60 degrees of the target, so the
                    // fish turns before it swims.
                    if (Global.AngleDifference(direction, rotaTarget) < 60.0f)
                    {
                        float strength = 200.0f;
                        if (target.active)
                            strength = 500.0f;
                        // Adding 360 before the modulo maps a negative direction such as -30 to
                        // table index 330.
                        forceAccum += Global.angleLookup[((int)direction + 360) % 360] * strength;
                    }
                }
            }
            else
            {
                // Out of water, actionTimer is reset to 0.5 for the next time the fish enters
                // water.
                actionTimer = 0.5f;
                if (jumpTimer <= 0.0f && onGround)
                {
                    jumpTimer = 4.0f;
                    // Hop angle is drawn from 60 to 119 degrees, a narrower range than the
                    // spike's.
                    int dir = Global.random.Next(60) + 60;
                    forceAccum += Global.angleLookup[dir] * 400.0f * 60.0f;
                    if (Camera.IsOnScreen(position, 512.0f))
                    {
                        Global.PlaySound("Boing1");
                    }
                }
            }
        }

        /// <summary>
        /// Bubbles drift toward the nearest visible player or a random wander point, using the same
        /// turn-then-thrust steering as fish but with no water rules.
        /// </summary>
        public void UpdateBubble()
        {
            if (freezeEffect > 0.0f)
                return;

            if (target == null)
            {
                target = new Target();
            }

            bool update = UpdateScheduler();

            if (update)
                World.FindClosestVisiblePlayer(position, target);

            if (!target.active)
            {
                if (targetTimer <= 0.0f)
                {
                    target.position = position + new Vector2((Global.random.Next(17) - 8) * World.tileSize, (Global.random.Next(17) - 8) * World.tileSize);
                    targetTimer = 6.0f;
                }
                targetTimer -= Global.moveAmount;
            }
            else
            {
                targetTimer = 1.0f;
            }

            Vector2 drift = target.GetPosition() - position;
            if (drift != Vector2.Zero)
            {
                drift.Normalize();

                float rotaTarget = Global.FastArcTan(drift);
                direction = Global.SeekRotation(direction, rotaTarget, Global.moveAmount * 180.0f);

                if (Global.AngleDifference(direction, rotaTarget) < 60.0f)
                {
                    // Weakest thrust of the steering types: 50 while wandering and 100 while
                    // chasing.
                    float strength = 50.0f;
                    if (target.active)
                        strength = 100.0f;
                    forceAccum += Global.angleLookup[((int)direction + 360) % 360] * strength;
                }
            }
        }
        
        /// <summary>
        /// Flies use the bubble steering with 200 and 400 thrust, and red flies die when frozen or
        /// in water.
        /// </summary>
        public void UpdateFly()
        {
            // A frozen blue fly only stops steering and drops, since gravity applies once its cap
            // is lifted; a frozen red fly dies.
            if (freezeEffect > 0.0f)
            {
                if(type == MobType.FlyRed)
                    Kill();
                return;
            }

            if(inWater && type == MobType.FlyRed)
            {
                Kill();
                return;
            }

            if (target == null)
            {
                target = new Target();
            }

            bool update = UpdateScheduler();

            if (update)
                World.FindClosestVisiblePlayer(position, target);

            if (!target.active)
            {
                if(targetTimer <= 0.0f)
                {
                    target.position = position + new Vector2((Global.random.Next(17) - 8) * World.tileSize, (Global.random.Next(17) - 8) * World.tileSize);
                    targetTimer = 6.0f;
                }
                targetTimer -= Global.moveAmount;
            }
            else
            {
                targetTimer = 1.0f;
            }
            
            Vector2 drift = target.GetPosition() - position;
            if(drift != Vector2.Zero)
            {
                drift.Normalize();

                float rotaTarget = Global.FastArcTan(drift);
                direction = Global.SeekRotation(direction, rotaTarget, Global.moveAmount * 180.0f);

                if (Global.AngleDifference(direction, rotaTarget) < 60.0f)
                {
                    float strength = 200.0f;
                    if (target.active)
                        strength = 400.0f;
                    forceAccum += Global.angleLookup[((int)direction + 360) % 360] * strength;
                }
            }
        }

        /// <summary>
        /// Flower turret: aims at the player within 1600 units in clear line of sight, turning
        /// gradually, and shoots acid once it is within 15 degrees.
        /// </summary>
        public void UpdateFlower()
        {
            if (freezeEffect > 0.0f)
                return;
            
            bool found = false;

            // Only World.player is considered here, unlike the other behaviours that search
            // through World.
            if (!World.player.dead)
            {
                Vector2 targetPosition = World.player.position;
                // Compares squared distance, so 1600 * 1600 stands for 1600 units without a square
                // root.
                if ((targetPosition - position).LengthSquared() <= 1600.0f * 1600.0f)
                {
                    if (World.LineOfSight(position, targetPosition))
                    {
                        // Updated only while the player is seen; otherwise the old value stays and
                        // the flower keeps its aim.
                        targetDirection = Global.FastArcTan(targetPosition - position);
                        found = true;
                    }
                }
            }

            // Turns with carried turn speed in directionVelocity at a rate of 1.0, half the
            // cannon's rate.
            direction = Global.SeekRotationNatural(direction, ref directionVelocity, targetDirection, 1.0f);

            // FireBullet limits itself through fireDelay, so this can be reached every frame while
            // aimed.
            if (found && Global.AngleDifference(direction, targetDirection) < 15.0f)
            {
                FireBullet(16.0f);
            }
        }

        /// <summary>
        /// Cannon: same sighting rules as the flower, but turns at rate 2.0, must be within 7.5
        /// degrees, and fires a CannonBall mob instead of a bullet.
        /// </summary>
        public void UpdateCannon()
        {
            if (freezeEffect > 0.0f)
                return;

            bool found = false;

            if (!World.player.dead)
            {
                Vector2 targetPosition = World.player.position;
                if ((targetPosition - position).LengthSquared() <= 1600.0f*1600.0f)
                {
                    if (World.LineOfSight(position, targetPosition))
                    {
                        targetDirection = Global.FastArcTan(targetPosition - position);                        
                        found = true;
                    }
                }
            }

            direction = Global.SeekRotationNatural(direction, ref directionVelocity, targetDirection, 2.0f);

            if (found && Global.AngleDifference(direction, targetDirection) < 7.5f)
            {
                FireMob(16.0f);
            }
        }

        /// <summary>
        /// Ground walker behaviour shared by Flame, Frost, Ninja, Skeleton and Zombie. It walks
        /// when alone, heads for the player, swims, works walls, and jumps or lunges when its
        /// cooldown allows.
        /// </summary>
        public void UpdateJumper()
        {
            // fireDelay also counts down in Update, so for these types it drops twice per frame.
            if(fireDelay > 0.0f)
            {
                fireDelay -= Global.moveAmount;
            }

            // Frozen jumpers stop acting; a frozen or wet Flame dies instead.
            if (freezeEffect > 0.0f)
            {
                if (type == MobType.Flame)
                    Kill();
                return;
            }

            if (inWater && type == MobType.Flame)
            {
                Kill();
                return;
            }

            if (target == null)
            {
                target = new Target();
            }

            // Cleared before the checks below set it again, so wall gravity only stays off while
            // the chase keeps asking for it.
            disableWallGravity = false;

            bool update = UpdateScheduler();

            if(update)
                World.FindClosestVisiblePlayerWhole(position, target);

            // With no player found, a mob on ground or wall pushes along its current direction
            // until velocity * 60 reaches 150. A mob at rest (velocity.X 0) takes the left branch
            // and starts walking left.
            if (!target.active)
            {
                if (onGround || wallTrack)
                {
                    if (velocity.X <= 0.0f)
                    {
                        if (velocity.X * 60.0f > -150.0f)
                        {
                            forceAccum -= new Vector2(150.0f, 0.0f);
                        }
                    }
                    else
                    {
                        if (velocity.X * 60.0f < 150.0f)
                        {
                            forceAccum += new Vector2(150.0f, 0.0f);
                        }
                    }
                }
            }
            else
            {
                // Chasing needs contact with ground, wall or water, so a mob in mid-air cannot
                // steer.
                if (onGround || wallTrack || inWater)
                {
                    // Each axis pushes toward the target with force 400 only while speed that way
                    // is below 400 after scaling by 60.
                    Vector2 drift = target.GetPosition() - position;
                    if (drift.X < 0.0f)
                    {
                        if (velocity.X * 60.0f > -400.0f)
                        {
                            forceAccum -= new Vector2(400.0f, 0.0f);
                        }
                    }
                    if (drift.X > 0.0f)
                    {
                        if (velocity.X * 60.0f < 400.0f)
                        {
                            forceAccum += new Vector2(400.0f, 0.0f);
                        }
                    }

                    if (inWater)
                    {
                        if (drift.Y < 0.0f)
                        {
                            if (velocity.Y * 60.0f > -400.0f)
                            {
                                forceAccum -= new Vector2(0.0f, 400.0f);
                            }
                        }
                        if (drift.Y > 0.0f)
                        {
                            if (velocity.Y * 60.0f < 400.0f)
                            {
                                forceAccum += new Vector2(0.0f, 400.0f);
                            }
                        }
                    }

                    // On a wall with the target below, wall damping is turned off and the mob is
                    // pushed down. Climbing (velocity.Y < 0) also turns damping off so normal
                    // gravity acts. This takes effect in next frame's Update.
                    if(wallTrack)
                    {
                        if(drift.Y > 0.0f)
                        {
                            disableWallGravity = true;
                            if (velocity.Y * 60.0f < 400.0f)
                            {
                                forceAccum += new Vector2(0.0f, 400.0f);
                            }
                        }
                        else if(velocity.Y < 0.0f)
                        {
                            disableWallGravity = true;
                        }
                    }

                    // Ninjas lunge straight at the target every 2 units. Other jumpers leap only
                    // when the target is more than 32 units above them (drift.Y < -32).
                    if (jumpTimer <= 0.0f)
                    {
                        if (type == MobType.Ninja)
                        {
                            drift.Normalize();
                            onGround = false;
                            forceAccum += drift * 48000.0f;
                            Global.soundBank.PlayCue("Woosh");
                            jumpTimer = 2.0f;
                        }
                        else if (drift.Y < -32.0f)
                        {
                            // Halving X before normalising makes the jump steeper: drift (200,
                            // -100) becomes (100, -100), then about (0.707, -0.707), times 48000.
                            drift.X = drift.X * 0.5f;
                            drift.Normalize();
                            onGround = false;
                            forceAccum += drift * 48000.0f;
                            Global.soundBank.PlayCue("Boing1");
                            jumpTimer = 2.0f;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fixed shooter fires only along the four axis directions, when the target lies within 96
        /// units of that line and the first tile that way is open. Darts are single shots; flame
        /// and frost fire a rapid short-lived stream.
        /// </summary>
        public void UpdateShooter()
        {
            // fireDelay is counted down in Update, so between shots no player search happens
            // either.
            if (fireDelay > 0.0f)
                return;

            if (freezeEffect > 0.0f)
                return;

            if (target == null)
            {
                target = new Target();
            }

            bool update = UpdateScheduler();

            if(update)
                World.FindClosestVisiblePlayerWhole(position, target);

            if (!target.active)
            {
                return;
            }

            Vector2 drift = target.GetPosition() - position;
            // Flame and frost shooters need the target within 640 units; darts have no distance
            // limit here.
            if (type != MobType.DartShooter && drift.LengthSquared() > 640.0f*640.0f)
                return;

            // Horizontal alignment is tested first. Drift (300, 50) fires right as (1, 0), drift
            // (-50, -300) fires up as (0, -1), and drift (200, 200) fits no axis and returns.
            if (drift.X > 0.0f && Math.Abs(drift.Y) < 96.0f)
            {
                drift = new Vector2(1.0f, 0.0f);
            }
            else if (drift.X < 0.0f && Math.Abs(drift.Y) < 96.0f)
            {
                drift = new Vector2(-1.0f, 0.0f);
            }
            else if (drift.Y > 0.0f && Math.Abs(drift.X) < 96.0f)
            {
                drift = new Vector2(0.0f, 1.0f);
            }
            else if (drift.Y < 0.0f && Math.Abs(drift.X) < 96.0f)
            {
                drift = new Vector2(0.0f, -1.0f);
            }
            else
            {
                return;
            }

            // Tests the point one tile ahead along the firing axis, so a shooter facing a wall
            // does not fire.
            if(Collision.IsPointBlocked(position + drift * World.tileSize))
            {
                return;
            }

                Bullet bullet;
            // CreateBullet returns -1 when it gives no slot, and the shot is then skipped.
            int index = World.CreateBullet();
            if (index == -1)
                return;
            bullet = World.bullet[index];
            if (type == MobType.DartShooter)
                bullet.type = BulletType.Dart;
            else if (type == MobType.FlameShooter)
                bullet.type = BulletType.Flame;
            else
                bullet.type = BulletType.Frost;
            bullet.position = position;
            bullet.maxBounces = 1;
            bullet.ignoreCollision = true;

            // Dart: speed 500, spawned 16 units ahead, 2 units between shots.
            if (type == MobType.DartShooter)
            {
                bullet.velocity = drift * 500.0f;
                bullet.position += drift * 16.0f;
                fireDelay += 2.0f;
                Global.soundBank.PlayCue("Air");
            }
            else
            {
                // Flame and frost shots get a 1 unit life, face their travel direction, and leave
                // only 0.1 between shots. Adding rather than assigning carries any overshoot below
                // zero into the delay.
                bullet.direction = Global.FastArcTan(drift);
                bullet.velocity = drift * 400.0f;
                bullet.timer = 1.0f;
                fireDelay += 0.1f;
            }
        }

        /// <summary>
        /// Gate moves vertically under switch control. While any linked switch tile is switched it
        /// is driven toward smaller Y; otherwise it may move back toward larger Y but not back
        /// again. It plays a sound when it settles.
        /// </summary>
        public void UpdateGate()
        {
            position.X = spawnPosition.X;
            // Moves oldPosition 5% closer to position, taking 5% off the implied velocity each
            // frame.
            oldPosition = position + (oldPosition - position) * 0.95f;
            // Switch search runs until one is found. A second switch is kept only if its tile
            // centre (tile * tileSize + 32) is within 384 units.
            if (linkX == -1)
            {
                World.FindClosestMapItem(position, out linkX, out linkY, MapItem.Switch);
                World.FindClosestMapItem(position, out linkX2, out linkY2, MapItem.Switch2);

                // Example: a gate at (100, 100) with Switch2 at tile (10, 1) and tileSize 64
                // measures to (672, 96), about 580 away, so it is ignored.
                Vector2 lineCheck = position - new Vector2(linkX2 * World.tileSize + 32, linkY2 * World.tileSize + 32);
                if (lineCheck.Length() > 384.0f)
                    linkX2 = -1;
            }

            // No first switch means nothing drives the gate yet, and the search repeats next
            // frame.
            if (linkX == -1)
                return;

            bool activate = false;

            if (linkX != -1)
            {
                if (World.tile[linkX, linkY].switched > 0)
                    activate = true;
            }
            if (linkX2 != -1)
            {
                if (World.tile[linkX2, linkY2].switched > 0)
                    activate = true;
            }

            // While switched, force -1200 on Y is applied, and limit follows the gate so it
            // restarts from the current height.
            if (activate)
            {
                forceAccum.Y -= 1200.0f;
                limit = position.Y;
            }
            else
            {
                // limit only grows while unswitched. The gate may not reach a Y below limit - 4:
                // at limit 500, Y is clamped to at least 496.
                if (position.Y > limit)
                    limit = position.Y;
                if (position.Y < limit - 4.0f)
                {
                    position.Y = limit - 4.0f;
                }
            }
            // A local that shadows the field. The close sound plays on the frame speed squared
            // falls more than 1 below last frame's and ends at 1 or less, only for unlinked gates
            // near the screen.
            float velocitySquared = velocity.LengthSquared();
            float oldSlow = oldVelocity.LengthSquared();
            if (linkMob == -1 && velocitySquared < oldSlow - 1.0f && velocitySquared <= 1.0f && Camera.IsOnScreen(position, 64.0f))
            {
                Global.PlaySound("GateClose");
            }
            oldVelocity = velocity;
        }

        /// <summary>
        /// Platform that moves back and forth on one axis, reversing on every world collision and
        /// pushing with force 8000 until speed reaches 4 that way.
        /// </summary>
        public void UpdateMover()
        {
            // The off axis is pinned to the spawn value each frame so collisions cannot knock the
            // mover sideways.
            if (type == MobType.MoverHorz)
            {
                position.Y = spawnPosition.Y;
            }
            else
            {
                position.X = spawnPosition.X;
            }

            // Uses this frame's world collision result from Update, so each contact flips the
            // direction once.
            if (collision)
                toggle = !toggle;

            float strength = 8000.0f;

            // Horizontal movers head toward negative X when toggle is set. Vertical movers head
            // toward positive Y when toggle is set.
            if (type == MobType.MoverHorz)
            {
                if (toggle)
                {
                    if (velocity.X > -4.0f)
                        forceAccum += new Vector2(-strength, 0.0f);
                }
                else
                {
                    if (velocity.X < 4.0f)
                        forceAccum += new Vector2(strength, 0.0f);
                }
            }
            else
            {
                if (toggle)
                {
                    if (velocity.Y < 4.0f)
                        forceAccum += new Vector2(0.0f, strength);
                }
                else
                {
                    if (velocity.Y > -4.0f)
                        forceAccum += new Vector2(0.0f, -strength);
                }
            }
            
            // Light damping: 0.1% of the implied velocity is removed each step.
            oldPosition = position + (oldPosition - position) * 0.999f;
        }

        /// <summary>
        /// Acid shot from the mob's edge: spawned radius + extend along direction, moving at 600
        /// with 5 bounces and a 30 unit life. It sets a 2 unit fire delay.
        /// </summary>
        public void FireBullet(float extend)
        {
            if (fireDelay > 0.0f)
                return;

            Bullet bullet;
            int index = World.CreateBullet();
            if (index == -1)
                return;
            bullet = World.bullet[index];
            bullet.type = BulletType.Acid;
            bullet.maxBounces = 5;
            bullet.position = position;
            bullet.velocity = Global.angleLookup[(int)direction];
            bullet.position += bullet.velocity * (radius + extend);
            bullet.velocity *= 600.0f;
            bullet.timer = 30.0f;
            fireDelay = 2.0f;
            Global.PlaySound("Squish2");
        }

        /// <summary>
        /// Launches a CannonBall mob of radius 24 from the cannon's edge along direction. Its speed
        /// is set through oldPosition because Verlet rebuilds velocity from positions.
        /// </summary>
        public void FireMob(float extend)
        {
            if (fireDelay > 0.0f)
                return;

            Mob mob;
            int index = World.CreateMob();
            if (index == -1)
                return;
            mob = World.mob[index];
            mob.type = MobType.CannonBall;
            mob.radius = 24.0f;
            mob.radiusInt = (int)mob.radius;
            mob.position = position;
            mob.velocity = Global.angleLookup[(int)direction];
            mob.position += mob.velocity * (radius + extend);
            mob.velocity *= 800.0f;
            // oldPosition is set one step behind, so the first step length is 800 / 60, about
            // 13.3. Verlet caps that at 12 on its first Update.
            mob.oldPosition = mob.position - mob.velocity / 60.0f;
            // Cleared because Verlet recomputes velocity from the two positions anyway.
            mob.velocity = Vector2.Zero;
            // Ball is killed when this 8 unit lifetime runs out; Kill gives cannon balls an
            // explosion but no sound.
            mob.timer = 8.0f;
            fireDelay = 2.0f;
            Global.PlaySound("BigExplosion");
        }

        /// <summary>
        /// Resolves overlaps between this mob and every active mob with a higher index. Each pair
        /// is handled once per frame by its lower-indexed member. Collisions involving a gate push
        /// without bouncing.
        /// </summary>
        public void MobToMobCollision()
        {
            int i;
            float mob1Factor = 0.0f;
            bool bounce = false;
            bool bounceMob = false;
            // Starting just past index skips this mob and every pair already handled by a
            // lower-indexed mob.
            for (i = index + 1; i < World.numMob; i++)
            {
                Mob mob = World.mob[i];
                if (mob.active)
                {
                    bounceMob = true;
                    // Gates never bounce off mobs and share the push evenly with a factor of 0.5.
                    if(type == MobType.Gate || mob.type == MobType.Gate)
                    {
                        bounceMob = false;
                    }
                    if (!bounceMob)
                    {
                        mob1Factor = 0.5f;
                    }
                    else if (IsFixed())
                    {
                        mob1Factor = 1.0f;
                    }
                    else if (mob.IsFixed())
                    {
                        mob1Factor = 0.0f;
                    }
                    else
                    {
                        // The factor is this mob's share of the total mass: 1.0 when this mob is
                        // fixed, 0.0 when the other is. A cannon ball (10) against a mass-1 mob
                        // gives 10 / 11, about 0.91.
                        mob1Factor = GetMass() / (GetMass() + mob.GetMass());
                    }
                    
                    if (bounceMob)
                    {
                        bounce = Collision.CircleToCircleCollisionBounce(ref position, ref oldPosition, radius, ref mob.position, ref mob.oldPosition, mob.radius, mob1Factor, 1.0f);
                    }
                    else
                    {
                        bounce = Collision.CircleToCircleCollision(ref position, radius, ref mob.position, mob.radius, mob1Factor);
                    }

                    if (bounce)
                    {
                        // Shared Collision.surfNormal decides which of the two is on top: a
                        // negative Y normal grounds this mob, otherwise the other.
                        if (Collision.surfNormal.Y < 0.0f)
                        {
                            onGround = true;
                        }
                        else
                        {
                            mob.onGround = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Subtracts health, optionally sprays particles in the type's blood colour at location,
        /// and kills the mob at zero or below.
        /// </summary>
        public void Damage(float amount, Vector2 location, bool bleed)
        {
            health -= amount;
            if(bleed)
            {
                Particle.BloodSplatter(location, 20, GetBloodColor());
            }
            if(health <= 0.0f)
            {
                Kill();
            }
        }

        /// <summary>
        /// Freezes for 10 units and returns true. A mob already frozen is left alone and returns
        /// false, and a Flame is killed instead.
        /// </summary>
        public bool Freeze(Vector2 location)
        {
            if (freezeEffect > 0.0f)
                return false;
            
            if(type == MobType.Flame)
            {
                Kill();
                return true;
            }
            
            freezeEffect = 10.0f;
            return true;
        }

        /// <summary>
        /// Removes the mob. Food just goes inactive with no effects and no spawn-tile mark. Other
        /// types explode and are deactivated; apart from cannon balls they also play a sound, and
        /// zombies first burst into acid.
        /// </summary>
        public void Kill()
        {
            if(type == MobType.Food)
            {
                active = false;
                return;
            }

            ParticleExplosion();
            Deactivate();

            // Cannon balls end here with their explosion but no sound.
            if (type == MobType.CannonBall)
            {
                return;
            }

            if(type == MobType.Zombie)
            {
                ExplodeSpit();
            }

            if (type == MobType.Zombie)
            {
                Global.PlaySound("Squish2");
            }
            else if (type == MobType.Bubble)
            {
                Global.PlaySound("Pop");
            }
            else
            {
                Global.PlaySound("Scream");
            }
        }

        /// <summary>
        /// Sprays acid bullets at every 15 degrees from 15 to 165, 11 in all, starting half a
        /// radius out. It stops early if CreateBullet gives no slot.
        /// </summary>
        public void ExplodeSpit()
        {
            Bullet bullet;

            for (int dir = 15; dir < 180; dir += 15)
            {
                int index = World.CreateBullet();
                if (index == -1)
                    return;
                bullet = World.bullet[index];
                bullet.type = BulletType.Acid;
                bullet.maxBounces = 2;
                bullet.position = position;
                bullet.velocity = Global.angleLookup[dir];
                bullet.position += bullet.velocity * radius * 0.5f;
                bullet.velocity *= 600.0f;
                bullet.timer = 30.0f;
            }
        }

        /// <summary>
        /// Shrinks a bubble and splits it in two, pushing the halves apart along a random
        /// direction. Bubbles that get too small are killed instead.
        /// </summary>
        public void Split(Vector2 position)
        {
            // 0.707 squared is about 0.5, so each half has half the area. Radius 32 gives 22.6,
            // then 16.0, then 11.3, which is 12 or less and kills, so a 32 bubble splits twice.
            radius *= 0.707f;
            radiusInt = (int)radius;
            if(radius <= 12)
            {
                Kill();
                return;
            }

            // The parameter position, the hit point, shadows the field; particles appear there,
            // while the new mob uses this.position.
            Particle.ExplodeMob(position, GetRandomColor(), GetRandomColor(), 16, velocity * 10.0f);

            int dir = Global.random.Next(360);
            Vector2 offset = Global.angleLookup[dir];
            Mob mob;
            // The shrink above has already happened, so if no mob is given this bubble stays
            // smaller and alone.
            World.CreateMob(out mob);
            if (mob == null)
                return;
            mob.type = MobType.Bubble;
            mob.radius = radius;
            mob.radiusInt = (int)radius;
            mob.position = this.position;
            // The new half copies oldPosition too, so it keeps the same velocity as this bubble.
            mob.oldPosition = oldPosition;
            // Both points of each half move by the same offset, separating them by two radii
            // without changing their velocities.
            this.position += offset * radius;
            oldPosition += offset * radius;
            mob.position -= offset * radius;
            mob.oldPosition -= offset * radius;
            Global.PlaySound("Pop");
        }

        public void ParticleExplosion()
        {
            Particle.ExplodeMob(position, GetBloodColor(), GetBloodColorAlt(), 32, velocity * 10.0f);
        }

        public void Deactivate()
        {
            Deactivate(0);
        }

        /// <summary>
        /// Clears active and, when the spawn tile exists, marks it inactive with a respawn time of
        /// Global.secondCounter plus adjust.
        /// </summary>
        public void Deactivate(int adjust)
        {
            active = false;
            Tile tile;
            if (World.GetTile(mapX, mapY, out tile))
            {
                tile.inactive = true;
                // CheckLocation passes -600, setting a time 600 before now for mobs that wandered
                // too far.
                tile.respawnTimer = Global.secondCounter + adjust;
            }
        }

        /// <summary>
        /// Samples the tile under the mob's centre to set inWater and light up switches. It applies
        /// water drag and retires mobs that stray too far from the player or whose linked mob is
        /// gone.
        /// </summary>
        public void CheckLocation()
        {
            Tile tile;
            // Integer division truncates toward zero, so positions just left of or above zero also
            // map to tile 0.
            int xTile = (int)(position.X / World.tileSize);
            int yTile = (int)(position.Y / World.tileSize);
            inWater = false;
            wallTrack = false;
            if (World.GetTile(xTile, yTile, out tile))
            {
                if (tile.terrain == MapTerrain.Water)
                {
                    inWater = true;
                }
                // Standing on either kind of switch tile sets its activated flag.
                if (tile.item == MapItem.Switch)
                {
                    tile.activated = true;
                }
                if (tile.item == MapItem.Switch2)
                {
                    tile.activated = true;
                }
            }

            // Drag applies only above speed 4 (square 16), pushing back with force -velocity * 60.
            if (inWater)
            {
                if(velocity.LengthSquared() > 16.0f)
                    forceAccum += -velocity * 60.0f;
            }

            // Unlinked mobs more than 48 tiles sideways or 32 tiles vertically from World.player
            // are deactivated.
            Vector2 offset = World.player.position - position;
            if (linkMob == -1)
            {
                if (Math.Abs(offset.X) > 48 * World.tileSize || Math.Abs(offset.Y) > 32 * World.tileSize)
                {
                    Deactivate(-600);
                }
            }
            else
            {
                // A linked mob only clears active, leaving its spawn tile unmarked.
                if (!World.mob[linkMob].active)
                {
                    active = false;
                }
            }
        }

        /// <summary>
        /// True only for Flame and Frost.
        /// </summary>
        public bool IsLighted()
        {
            if (type == MobType.Flame)
                return true;
            if (type == MobType.Frost)
                return true;
            return false;
        }

        /// <summary>
        /// Fire hurts every type except those listed. Skeletons are fire-proof only while not
        /// frozen.
        /// </summary>
        public bool FireDamages()
        {
            if (type == MobType.Food)
                return false;
            if (type == MobType.Flame)
                return false;
            if (type == MobType.Boulder)
                return false;
            if (type == MobType.BoulderFire)
                return false;
            if (type == MobType.BoulderIce)
                return false;
            if (type == MobType.Gate)
                return false;
            if (type == MobType.DartShooter)
                return false;
            if (type == MobType.FlameShooter)
                return false;
            if (type == MobType.FrostShooter)
                return false;
            if (type == MobType.CannonBall)
                return false;
            if (type == MobType.Cannon)
                return false;
            if (type == MobType.FlyRed)
                return false;
            if (type == MobType.MoverHorz)
                return false;
            if (type == MobType.MoverVert)
                return false;

            if (type == MobType.Skeleton && freezeEffect <= 0.0f)
                return false;
            return true;
        }

        /// <summary>
        /// Frost hurts every type except the listed boulders, Frost, Gate, blue flies and movers.
        /// </summary>
        public bool FrostDamages()
        {
            if (type == MobType.BoulderFire)
                return false;
            if (type == MobType.BoulderIce)
                return false;
            if (type == MobType.Frost)
                return false;
            if (type == MobType.Gate)
                return false;
            if (type == MobType.FlyBlue)
                return false;
            if (type == MobType.MoverHorz)
                return false;
            if (type == MobType.MoverVert)
                return false;
            return true;
        }

        /// <summary>
        /// Passed to CircleCollisionBounce: frozen mobs bounce with 0.1, all others with 0.5.
        /// </summary>
        public float GetBounceFactor()
        {
            if (freezeEffect > 0.0f)
            {
                return 0.1f;
            }
            return 0.5f;
        }

        //return true if the mob is fixed and not subject to gravity
        public bool IsFixed()
        {
            if (type == MobType.Flower)
                return true;
            if (type == MobType.DartShooter)
                return true;
            if (type == MobType.FrostShooter)
                return true;
            if (type == MobType.FlameShooter)
                return true;
            if (type == MobType.Cannon)
                return true;
            return false;
        }
        
        /// <summary>
        /// Main particle colour for explosions and blood. Bubbles pick a random colour each call,
        /// and unlisted types get dark red.
        /// </summary>
        public Color GetBloodColor()
        {
            if (type == MobType.Spike)
                return Color.Tan;
            if (type == MobType.Flower)
                return Color.Pink;
            if (type == MobType.Flame)
                return Color.Red;
            if (type == MobType.FlyRed)
                return Color.Red;
            if (type == MobType.Frost)
                return Color.Cyan;
            if (type == MobType.FlyBlue)
                return Color.Cyan;
            if (type == MobType.Food)
                return Color.Green;
            if (type == MobType.CannonBall)
                return Color.Gray;
            if (type == MobType.Bubble)
                return GetRandomColor();
            return new Color((byte)128, (byte)0, (byte)0);
        }

        public Color GetBloodColorAlt()
        {
            if (type == MobType.Spike)
                return Color.Black;
            if (type == MobType.Flower)
                return Color.Red;
            if (type == MobType.Flame)
                return Color.Yellow;
            if (type == MobType.FlyRed)
                return Color.Yellow;
            if (type == MobType.Frost)
                return Color.Blue;
            if (type == MobType.FlyBlue)
                return Color.Blue;
            if (type == MobType.Food)
                return Color.Black;
            if (type == MobType.CannonBall)
                return Color.Black;
            if (type == MobType.Bubble)
                return GetRandomColor();
            return new Color((byte)128, (byte)0, (byte)0);
        }

        /// <summary>
        /// Picks one of six saturated colours with equal chance.
        /// </summary>
        public Color GetRandomColor()
        {
            int color = Global.random.Next(6);
            if (color == 0)
                return new Color((byte)255, (byte)0, (byte)0);
            if (color == 1)
                return new Color((byte)0, (byte)255, (byte)0);
            if (color == 2)
                return new Color((byte)0, (byte)0, (byte)255);
            if (color == 3)
                return new Color((byte)255, (byte)255, (byte)0);
            if (color == 4)
                return new Color((byte)255, (byte)0, (byte)255);
            if (color == 5)
                return new Color((byte)0, (byte)255, (byte)255);
            return Color.White;
        }

        /// <summary>
        /// Mass used in MobToMobCollision: cannon balls 10, movers and gates 4, all else 1.
        /// </summary>
        public float GetMass()
        {
            if (type == MobType.CannonBall)
                return 10.0f;
            if (type == MobType.MoverHorz || type == MobType.MoverVert)
                return 4.0f;
            if (type == MobType.Gate)
                return 4.0f;
            return 1.0f;
        }

        /// <summary>
        /// Gates, cannons, flowers and movers are only pushed out of the map, with no bounce.
        /// </summary>
        public bool IsBounce()
        {
            if (type == MobType.Gate)
                return false;
            if (type == MobType.Cannon)
                return false;
            if (type == MobType.Flower)
                return false;
            if (type == MobType.MoverHorz)
                return false;
            if (type == MobType.MoverVert)
                return false;
            return true;
        }

        /// <summary>
        /// Spikes hurt every type except the fixed, mechanical and boulder types listed.
        /// </summary>
        public bool SpikesDamage()
        {
            if (type == MobType.Gate)
                return false;
            if (type == MobType.Cannon)
                return false;
            if (type == MobType.CannonBall)
                return false;
            if (type == MobType.MoverHorz)
                return false;
            if (type == MobType.MoverVert)
                return false;
            if (type == MobType.DartShooter)
                return false;
            if (type == MobType.FrostShooter)
                return false;
            if (type == MobType.FlameShooter)
                return false;
            if (type == MobType.Boulder)
                return false;
            if (type == MobType.BoulderFire)
                return false;
            if (type == MobType.BoulderIce)
                return false;
            return true;
        }

        /// <summary>
        /// True on one frame in thirty, staggered by index: mob 7 searches when
        /// Global.updateCounter is 7, 37, 67 and so on, spreading costly player searches across
        /// frames.
        /// </summary>
        public bool UpdateScheduler()
        {
            if (index % 30 == Global.updateCounter % 30)
                return true;
            return false;
        }
    }
}
