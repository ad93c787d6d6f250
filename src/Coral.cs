using System;
using Microsoft.Xna.Framework;
using System.Threading;

namespace Coral
{
    /// <summary>
    /// One circle of the tail chain, integrated with Verlet steps. Fields written by the constraint
    /// pass can be touched from a worker thread, so readers and writers take this segment's locker.
    /// </summary>
    class Segment
    {
        /// <summary>
        /// Guards position during threaded constraint solving. Draw and Constraints lock a
        /// neighbouring segment's locker while holding their own, so lock order matters.
        /// </summary>
        public object locker = new object();

        public bool active;
        public int index = -1;
        public Tail tail;

        public float radius = 32;
        public float mass = 1;
        public int radiusInt = 32;
        public float heat;
        public float frost;

        public int touchFlame;
        public int touchFrost;

        public bool inWater;
        public bool traction;
        public bool anyTrack;
        public bool wallTrack;
        public float direction;
        public float subDirection;
        public float velocitySquared;
        public bool fullBrake;
        public Vector2 directionVector = new Vector2(1, 0);
        public Vector2 subDirectionVector = new Vector2(1, 0);
        public Vector2 position = Vector2.Zero;
        public Vector2 oldPosition = Vector2.Zero;
        public Vector2 forceAccum = Vector2.Zero;
        public Vector2 surfNormal = Vector2.Zero;
        public Vector2 tempPosition = Vector2.Zero;
        public Vector2 velocity = Vector2.Zero;

        public Segment()
        {
        }

        public void Draw()
        {
            // The last segment has no successor, so it draws only its own scales.
            if (index != World.player.tail.numSegment - 1)
            {
                Segment otherSegment = World.player.tail.segment[index + 1];
                lock (otherSegment.locker)
                {
                    // The extra ring sits between this segment and the next, weighted by radius so
                    // it lands nearer the larger one. For radii 32 and 16 at x=0 and x=48 it falls
                    // at x=16. Its size is the average of the two integer radii.
                    DrawScales((position * radius + otherSegment.position * otherSegment.radius) / (radius + otherSegment.radius), (otherSegment.radiusInt + radiusInt) / 2);
                }
            }
            DrawScales(position, radiusInt);
        }

        /// <summary>
        /// Draws five scales around a centre at -90, 90, -45, 45 and 0 degrees from the segment's
        /// facing. Segment 4 skips the two side scales.
        /// </summary>
        public void DrawScales(Vector2 tempPosition, int width)
        {
            Vector2 scalePos;
            int i;
            int angle = 0;
            for (i = 0; i < 5; i++)
            {
                if (index == 4 && i < 2)
                {
                    i = 2;
                }
                if (i == 0)
                {
                    angle = -90;
                }
                if (i == 1)
                {
                    angle = 90;
                }
                if (i == 2)
                {
                    angle = -45;
                }
                if (i == 3)
                {
                    angle = 45;
                }
                if (i == 4)
                {
                    angle = 0;
                }

                // Adding 360 keeps the index non-negative for direction down to -450. Adding 180
                // points the scales back along the tail, at three quarters of the radius from the
                // centre.
                scalePos = tempPosition + Global.angleLookup[((int)direction + angle + 360 + 180) % 360] * radius * 0.75f;
                DrawDisc(scalePos, width, angle);
            }
        }

        public void DrawDisc(Vector2 tempPosition, int width, float angle)
        {
            Color color;
            int r, g, b;
            // Unlike placement, the facing here has no 180 offset, so shading follows the segment
            // direction rather than the reversed one.
            Vector2 scaleDirection = Global.angleLookup[(int)(direction + angle + 360) % 360];

            // dif runs from -1 to 1, so the lit side gains up to 96 green and blue and the dark
            // side loses as much before heat and frost shift the tint.
            float dif = Vector2.Dot(Global.lightingDirection, scaleDirection);
            g = (int)(128 + dif * 96);
            g -= (int)(heat * 255);
            g -= (int)(frost * 255);
            if (g < 0)
            {
                g = 0;
            }
            if (g > 255)
            {
                g = 255;
            }
            r = (int)(heat * 255);
            if (dif > 0)
            {
                // Only lit scales get a red highlight. The red channel is capped at 255 but never
                // clamped below zero, because heat and dif > 0 only add to it.
                r += (int)(dif * 128);
            }
            if (r > 255)
            {
                r = 255;
            }
            b = (int)(144 + dif * 96);
            b += (int)(frost * 255);
            b -= (int)(heat * 255);
            if (b < 0)
            {
                b = 0;
            }
            if (b > 255)
            {
                b = 255;
            }
            color = new Color((byte)r, (byte)g, (byte)b, (byte)255);
            // The first three segments are always drawn solid red, whatever the shading.
            if (index < 3)
            {
                color = Color.Red;
            }
            // Origin 32,32 centres the scale texture. The angle converts degrees to radians,
            // negated to match screen rotation.
            Global.spriteBatch.Draw(Tex.scale, new Rectangle((int)tempPosition.X, (int)tempPosition.Y, width, width), null, color, -direction * (float)Math.PI / 180, new Vector2(32, 32), 0, 0);
        }

        /// <summary>
        /// Position Verlet: the implied velocity is position minus oldPosition. Speed is capped at
        /// 15 units per step (225 squared), so a collision push cannot launch a segment.
        /// </summary>
        public void Verlet()
        {
            tempPosition = position;
            velocity = position - oldPosition;
            velocitySquared = velocity.LengthSquared();
            if (velocitySquared >= 225)
            {
                float length = velocity.Length();
                velocity *= 15 / length;
            }
            position += velocity + forceAccum * Global.moveAmount * Global.moveAmount;
            oldPosition = tempPosition;
            forceAccum = Vector2.Zero;
        }

        public void Update()
        {
            Segment prevSegment = null;

            wallTrack = false;
            inWater = false;
            Tile tile = World.GetTile((int)(position.X / World.tileSize), (int)(position.Y / World.tileSize));
            if (tile != null)
            {
                if (tile.terrain == MapTerrain.WallTrack)
                {
                    wallTrack = true;
                }
                if (tile.terrain == MapTerrain.Water)
                {
                    inWater = true;
                }
                if (tile.item == MapItem.Switch)
                {
                    tile.activated = true;
                }
                if (tile.item == MapItem.Switch2)
                {
                    tile.activated = true;
                }
            }

            if (index == 0)
            {
                World.player.wasOnGround = World.player.onGround;
                World.player.onGround = false;
                World.player.inWater = false;
            }
            else
            {
                prevSegment = tail.segment[index - 1];
            }

            // Gravity scales with radius relative to 32, so smaller segments fall more weakly.
            Vector2 gravity = new Vector2(0, Global.gravity.Y * radius / 32);
            if (wallTrack)
            {
                if (tail.brake)
                {
                    gravity = Vector2.Zero;
                }
                else
                {
                    gravity *= 0.5f;
                }
            }
            else if (inWater)
            {
                gravity *= 0.05f;
            }

            // Segments past index 5 are pulled toward segment 5's speed, and sideways motion
            // perpendicular to the chain is heavily damped, so the tail end stops whipping.
            if (tail.dampen && index > 5)
            {
                float targetSpeed = tail.segment[5].velocity.Length();
                float speed = velocity.Length();
                Vector2 direction;
                if (speed > targetSpeed && velocity != Vector2.Zero)
                {
                    direction = velocity;
                    direction.Normalize();
                    forceAccum -= direction * 30 * (speed - targetSpeed);
                }
                Vector2 perpDirection = Global.angleLookup[((int)this.direction + 90 + 360) % 360];
                float forwardVelocity = Vector2.Dot(velocity, perpDirection);
                forceAccum -= perpDirection * forwardVelocity * 300;
            }

            // When airborne, gravity is raised by half unless wings are owned and the right
            // trigger is held.
            if (!World.player.wasOnGround)
            {
                if (!Profile.stats.wings || World.player.gamePadState.Triggers.Right < 0.1f)
                {
                    gravity *= 1.5f;
                }
            }

            // On frost while grounded, strong drag and doubled gravity pin the segment down.
            if (frost > 0)
            {
                if (World.player.wasOnGround)
                {
                    forceAccum += -velocity * 600;
                    gravity *= 2;
                }
            }

            if (tail.brake)
            {
                // The first three segments anchor the brake. They bleed 5% of velocity each step
                // until speed falls under 1, then lock in place by cancelling movement. The rest
                // of the tail eases oldPosition toward position.
                if (index <= 2)
                {
                    if (fullBrake)
                    {
                        position = oldPosition;
                    }
                    else
                    {
                        oldPosition = position + (oldPosition - position) * 0.95f;
                    }
                    if (velocity.LengthSquared() < 1)
                    {
                        fullBrake = true;
                    }
                }
                else
                {
                    oldPosition = Global.SeekVector(oldPosition, position, Global.moveAmount * 10);
                    forceAccum += gravity;
                }
            }
            else
            {
                forceAccum += gravity;
                fullBrake = false;
            }

            Verlet();

            // Mob collision runs after integration, so pushes act on the new position.
            CheckMobCollision();

            if (inWater)
            {
                World.player.inWater = true;
                traction = true;
            }
            else if (anyTrack)
            {
                World.player.onGround = true;
                traction = true;
            }
            else if (wallTrack)
            {
                World.player.onGround = true;
                traction = true;
            }
            else
            {
                traction = false;
            }

            // anyTrack is set during Constraints and mob checks and consumed above, so clearing it
            // here makes each flag last exactly one update.
            anyTrack = false;

            if (index != 0)
            {
                // Direction points toward the previous segment. Segment 0 has none, so it copies
                // segment 1's direction.
                directionVector = prevSegment.position - position;
                if (directionVector != Vector2.Zero)
                {
                    directionVector.Normalize();
                    direction = Global.FastArcTan(directionVector);
                }
                else
                {
                    direction = 0;
                }
                if (index == 1)
                {
                    prevSegment.directionVector = directionVector;
                    prevSegment.direction = direction;
                }
            }

            // Water drag only kicks in above speed 6 (36 squared).
            if (inWater && velocity.LengthSquared() > 36)
            {
                forceAccum += -velocity * 60;
            }
        }

        /// <summary>
        /// Pulls this segment and its predecessor to a spacing equal to this radius, split by
        /// inverse mass. A zero distance divides by zero. It then resolves terrain, and then every
        /// segment at least two further along the chain. Direct neighbours are skipped because the
        /// link already spaces them.
        /// </summary>
        public void Constraints()
        {
            Vector2 delta;
            float distance;
            float sizeBalance;
            float sizeBalance2;
            int j;

            float balance = 1 / mass;
            float balance2 = balance;
            if (index != 0)
            {
                Segment prevSegment = tail.segment[index - 1];
                delta = prevSegment.position - position;
                distance = delta.Length();
                sizeBalance2 = (distance - radius) / (distance * (balance + balance2));
                position += delta * balance * sizeBalance2;
                prevSegment.position -= delta * balance2 * sizeBalance2;
            }

            if (Collision.CircleCollision(ref position, radius, radiusInt, this))
            {
                if (Collision.surfNormal.Y < 0 && radius >= 20)
                {
                    anyTrack = true;
                }
            }

            balance = mass;
            for (j = index + 2; j < tail.numSegment; j++)
            {
                sizeBalance = balance / (balance + tail.segment[j].mass);
                lock (tail.segment[j].locker)
                {
                    // Radii are shrunk by 2 so touching segments do not constantly jitter against
                    // each other.
                    Collision.CircleToCircleCollision(ref position, radius - 2, ref tail.segment[j].position, tail.segment[j].radius - 2, sizeBalance);
                }
            }
        }

        public void ProcessTileCollision(int x, int y)
        {
            Tile tile;
            int keyIndex;

            if (World.GetTile(x, y, out tile))
            {
                if (tile.terrain == MapTerrain.Lava)
                {
                    touchFlame = 15;
                    touchFrost = 0;
                }
                if (tile.terrain == MapTerrain.Frost)
                {
                    touchFrost = 15;
                    touchFlame = 0;
                }
                if (tile.breakable == MapBreak.Fragile)
                {
                    World.DamageTile(x, y, Global.moveAmount * 4);
                }
                // Only the head digs dirt, and only when steering is strong and points within
                // about 60 degrees of the tile centre.
                if (index == 0 && tile.broken == false && tile.breakable == MapBreak.Dirt && World.player.steerDirection.LengthSquared() > 0.5f)
                {
                    Vector2 direction = new Vector2(x * World.tileSize + 32, y * World.tileSize + 32) - World.player.position;
                    if (direction != Vector2.Zero)
                    {
                        direction.Normalize();
                        float dot = Vector2.Dot(World.player.steerDirection, direction);
                        if (dot > 0.5f)
                        {
                            World.BreakDirt(x, y);
                        }
                    }
                }
                // Locked tiles open only to the first five segments and only with the matching
                // key.
                if (index < 5 && tile.breakable == MapBreak.Locked)
                {
                    keyIndex = World.IsKey(tile.item);
                    if (keyIndex != -1)
                    {
                        if (Profile.stats.hasKey[keyIndex])
                        {
                            World.BreakDirt(x, y, World.GetKeyColor(tile.item), Color.Black);
                        }
                    }
                }
            }
        }

        public void CheckMobCollision()
        {
            int i;
            Mob mob;
            float sizeBalance = 0.5f;
            float calculatedRadius = radius;
            bool collision = false;

            // The front five segments use a fixed radius of 24 against mobs.
            if (index < 5)
            {
                calculatedRadius = 24;
            }

            for (i = 0; i < World.numMob; i++)
            {
                mob = World.mob[i];
                if (mob.active)
                {
                    sizeBalance = mass / (mass + mob.GetMass());
                    collision = Collision.CircleToCircleCollision(ref position, calculatedRadius, ref mob.position, mob.radius, sizeBalance);

                    if (collision && !World.player.dead && !(mob.freezeEffect > 0))
                    {
                        if (Collision.surfNormal.Y > 0)
                        {
                            anyTrack = true;
                        }
                        if (mob.type == MobType.Flame || mob.type == MobType.FlyRed || mob.type == MobType.BoulderFire)
                        {
                            touchFlame = 15;
                            touchFrost = 0;
                        }
                        else if (mob.type == MobType.Frost || mob.type == MobType.FlyBlue || mob.type == MobType.BoulderIce)
                        {
                            touchFrost = 15;
                            touchFlame = 0;
                        }

                        if (index >= 5)
                        {
                            // Tail segments hurt mobs only near the tip (the last five), or, with
                            // tail spikes, from index 6 onward. Front segments instead take
                            // damage, eat or get hit.
                            if ((World.player.tailSpikes > 0 && index >= 6) || index >= tail.numSegment - 5)
                            {
                                if (mob.SpikesDamage())
                                {
                                    mob.Damage(1, (position + mob.position) * 0.5f, true);
                                }
                            }
                        }
                        else if (mob.type == MobType.Spike || mob.type == MobType.Bubble || mob.type == MobType.CannonBall)
                        {
                            mob.Deactivate();
                            World.player.Damage(10, mob.position, true);
                            Global.PlaySound("Squish");
                        }
                        else if (mob.type == MobType.Food)
                        {
                            mob.ParticleExplosion();
                            mob.Deactivate();
                            World.player.AddFood(mob.value);
                            Global.PlaySound("Meh");
                        }
                        else if (mob.type == MobType.Zombie || mob.type == MobType.Skeleton || mob.type == MobType.Ninja || mob.type == MobType.Fish)
                        {
                            if (mob.fireDelay <= 0)
                            {
                                World.player.Damage(10, mob.position, true);
                                Global.PlaySound("Squish");
                                mob.oldPosition = mob.position;
                                // Knocks the mob back opposite its facing. Resetting oldPosition
                                // clears its momentum first, and fireDelay stops repeat hits for
                                // 1.5.
                                mob.forceAccum += Global.angleLookup[((int)mob.direction + 180 + 360) % 360] * 32000;
                                mob.fireDelay = 1.5f;
                            }
                        }
                    }
                }
            }
        }
    }

    class Tail
    {
        public const int maxSegment = 128;
        public int numSegment;
        public Segment[] segment = new Segment[maxSegment];
        public bool brake;
        public bool dampen;

        public Tail()
        {
            Reset();
        }

        public void Reset()
        {
            numSegment = 0;
            brake = false;
            dampen = false;
        }

        public void Draw()
        {
            int i;
            int j = 0;
            if (Global.body)
            {
                j = 4;
            }

            if (Profile.stats.wings)
            {
                World.player.body.DrawWings(segment[2].position, segment[2].direction);
            }
            for (i = numSegment - 1; i >= j; i--)
            {
                lock (segment[i].locker)
                {
                    segment[i].Draw();
                }
            }
        }

        public void Update()
        {
            int i;

            for (i = 0; i < numSegment; i++)
            {
                lock (segment[i].locker)
                {
                    segment[i].Update();
                }
            }
        }

        public static object processLock = new object();
        public static int process = 0;
        public static int cycleCounter = 0;
        /// <summary>
        /// Worker loop pinned to hardware thread 4. Each unit of process granted by Constraints
        /// buys one full constraint sweep. It spins with Sleep(0) while idle and never exits.
        /// </summary>
        public static void MainThread()
        {
#if XBOX
            Thread.CurrentThread.SetProcessorAffinity(new int[] { 4 });
#endif
            Tail tail = null;
            int i;
            bool waiting = false;
            while (true)
            {
                waiting = true;
                while (waiting)
                {
                    lock (processLock)
                    {
                        if (process > 0)
                        {
                            process--;
                            waiting = false;
                        }
                    }
                    Thread.Sleep(0);
                }

                tail = World.player.tail;

                for (i = 0; i < tail.numSegment; i++)
                {
                    // Constraints also moves the previous segment, so its lock is taken first,
                    // in the same ascending order as Draw.
                    lock (tail.segment[Math.Max(i - 1, 0)].locker)
                    lock (tail.segment[i].locker)
                    {
                        tail.segment[i].Constraints();
                    }
                }

                cycleCounter++;
            }
        }

        public void Constraints()
        {
            int i, j;
            int numIterations;
            if (Global.threaded)
            {
                lock (processLock)
                {
                    // Threaded mode hands ten sweeps to the worker and does none on the calling
                    // thread.
                    process = 10;
                }
                numIterations = 0;
            }
            else
            {
                numIterations = 1;
            }
            for (j = 0; j < numIterations; j++)
            {
                for (i = 0; i < numSegment; i++)
                {
                    segment[i].Constraints();
                }
            }
        }

        /// <summary>
        /// Returns the new index, or -1 when the tail is full.
        /// </summary>
        public int CreateSegment()
        {
            if (numSegment == maxSegment)
            {
                return -1;
            }
            int num = numSegment;
            segment[num] = new Segment();
            segment[num].active = true;
            segment[num].index = num;
            segment[num].tail = this;
            if (num >= numSegment)
            {
                numSegment = num + 1;
            }
            return num;
        }
    }
}
