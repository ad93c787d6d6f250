/*
 * Drives the player-controlled segmented creature each frame: Update reads gamepad and keyboard
 * input, turns it into steering forces on the tail's segments, and then runs tail.Update,
 * ProcessBody and tail.Constraints in that order before firing spells and ticking timers.
 * ProcessBody spreads flame and frost along the segments, applies heat damage and collects items
 * from the tiles under the segments. Health, mana, timed power-ups and the fire cooldown live in
 * public fields that Damage, AddMana, AddFood, the Fire methods and RespawnPlayer all read and
 * change. Draw renders spikes, tail, body, shield and the aim marker, and DrawTarget also advances
 * the marker's fade timer, so the fade moves only while Draw is called. A victory sequence, driven
 * by Global.victoryTimer counting frames, overrides damage, heat and movement until the timer is
 * reset to -1.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Coral
{
    class Player
    {
        /// <summary>
        /// Also reused as the rapid-fire cooldown and as one of the wing-resting targets, so
        /// changing it changes those too.
        /// </summary>
        public const float showTargetSetpoint = 0.25f;//amount of time to hold aiming for a full target display

        /// <summary>
        /// Not read or written by any method shown here.
        /// </summary>
        public bool active;
        public bool dead;

        /// <summary>
        /// Counts up by moveAmount while dead; respawn happens when it reaches 6.0.
        /// </summary>
        public float respawnTimer;
        /// <summary>
        /// Set whenever the system guide is not visible; while it is set and the guide is visible,
        /// Update opens the pause menu.
        /// </summary>
        public bool enableGuidePause;
        public GamePadState gamePadState = new GamePadState();
        /// <summary>
        /// Holds the previous frame's state so that Y, Start and Back react only on the frame they
        /// go from released to pressed.
        /// </summary>
        public GamePadState lastGamePadState = new GamePadState();
        /// <summary>
        /// Health and mana start at 80 and change in steps of 20 from pickups; Update calls Kill
        /// once health reaches 0 or below.
        /// </summary>
        public float health = 80;
        public float healthMax = 80;
        public float mana = 80;
        public float manaMax = 80;
        public Vector2 position = new Vector2(0);
        public float direction;
        public float bodyRotation;
        /// <summary>
        /// Smoothed copy of airPower, moved toward it at half of moveAmount per frame by SeekValue.
        /// </summary>
        public float ampInteg;
        /// <summary>
        /// Recomputed every Update from the segment count and whether the creature is on ground, in
        /// water or in the air.
        /// </summary>
        public float movePower;
        /// <summary>
        /// Cooldown after a shot; each Fire method returns early while it is above 0, and Update
        /// counts it down.
        /// </summary>
        public float fireDelay;
        public bool brake;
        public bool disableAButton;
        public bool disableBButton;
        public bool queenMode;
        /// <summary>
        /// Chosen by the last face button pressed (B or X); with primaryControl it decides which
        /// spell the right stick fires.
        /// </summary>
        public bool toggleFrostbolt; //false=fireball, true=frostbolt
        /// <summary>
        /// Set to 1 on each shot and counted down; while positive the body's two arm parts seek
        /// raised rotations.
        /// </summary>
        public float raiseArm;
        /// <summary>
        /// Reset to 0 by every shot and by any shield absorption; passive mana regeneration starts
        /// once it reaches 1.0.
        /// </summary>
        public float manaTimer;
        /// <summary>
        /// The four power-up timers are set to 30 on pickup, count down by moveAmount, and each is
        /// active while above 0.
        /// </summary>
        public float rapidFire;
        public float tailSpikes;
        public float manaSpring;
        public float manaShield;
        /// <summary>
        /// Unit-length form of steerDirectionInteg, or zero when that vector is zero.
        /// </summary>
        public Vector2 steerDirection = Vector2.Zero;
        /// <summary>
        /// Smoothed steering vector that seeks targetSteerDirection; its length becomes airPower,
        /// the strength of the head's push.
        /// </summary>
        public Vector2 steerDirectionInteg = Vector2.Zero;
        /// <summary>
        /// Midpoint of the first two segments, recomputed after constraints each Update; shots
        /// spawn from here.
        /// </summary>
        public Vector2 firePosition = Vector2.Zero;
        /// <summary>
        /// Starts at (1, 0) and is normalized when taken from a stick, so shots have a direction
        /// even before any input.
        /// </summary>
        public Vector2 fireDirection = new Vector2(1, 0);
        public Vector2 targetSteerDirection = Vector2.Zero; // Where the player directs the snake
        /// <summary>
        /// Ramped by DrawTarget between 0 and showTargetSetpoint; the ratio sets the marker's
        /// alpha.
        /// </summary>
        public float showTargetTimer;//0.0=hide, 0.25=show
        public bool showTarget = false;

        /// <summary>
        /// Copied from the head segment every Update.
        /// </summary>
        public float radius = 32;
        public int radiusInt = 32;
        /// <summary>
        /// Number of segments sized by SetTailSize; AddSegment increments it.
        /// </summary>
        public int tailLength = 32;

        public Tail tail = new Tail();
        public Body body = new Body();

        public bool flip;
        public bool onGround;
        public bool wasOnGround;
        public bool inWater;

        /// <summary>
        /// Does nothing; every field is set by its initializer.
        /// </summary>
        public Player()
        {

        }

        /// <summary>
        /// Later draws appear on top with a sprite batch in its default order, so spikes sit under
        /// the tail and the aim marker is drawn last.
        /// </summary>
        public void Draw()
        { 
            DrawSpikes();
            tail.Draw();
            body.Draw();
            DrawShield();
            DrawTarget();
        }

        /// <summary>
        /// Fades the aim marker in and out. Example with moveAmount 0.05: holding aim takes the
        /// timer 0, 0.05 and so on up to 0.25, where alpha is 0.25*128/0.25 = 128; half way, at
        /// 0.125, alpha is 64.
        /// </summary>
        public void DrawTarget()
        {
            if (showTarget)
            {
                // The clamps below catch the step that overshoots either end.
                if(showTargetTimer<showTargetSetpoint)
                    showTargetTimer+=Global.moveAmount;
            }
            else
            {
                if (showTargetTimer > 0)
                    showTargetTimer -= Global.moveAmount;
            }

            if (showTargetTimer >= showTargetSetpoint)
                showTargetTimer = showTargetSetpoint;
            if (showTargetTimer <= 0)
                showTargetTimer = 0;

            if (showTargetTimer > 0)
            {
                // Skips drawing when fireDirection is close to zero, where the angle would be
                // meaningless.
                if (fireDirection.LengthSquared() > 0.1f)
                {                    
                    // The angle is treated as degrees: it is negated and converted to radians for
                    // the sprite rotation.
                    float angle = Global.FastArcTan(fireDirection);
                    Global.spriteBatch.Draw(
                        Tex.aimTarget,
                        new Rectangle((int)firePosition.X, (int)firePosition.Y, 64, 64),
                        null,
                        new Color((byte)255,(byte)255,(byte)0,(byte)((showTargetTimer*128)/showTargetSetpoint)),
                        -angle * (float)Math.PI / 180.0f,
                        new Vector2(-128, 32),
                        SpriteEffects.None,
                        0.0f);
                }
            }
        }

        /// <summary>
        /// Draws only while the shield timer runs, anchored at segment 5 and rotated to point from
        /// it toward the head.
        /// </summary>
        public void DrawShield()//mana shield
        {
            if (manaShield <= 0)
                return;

            // Needs at least six segments, since index 5 is read.
            Vector2 a = tail.segment[0].position;
            Vector2 b = tail.segment[5].position;
            float shieldAngle = Global.FastArcTan(a - b);
            shieldAngle = Global.GetHeadTiltRotation(shieldAngle, 0.2f);
            // The remaining shield time doubles as opacity: from 1 down to 0 it fades out, and
            // above 1 it stays at full strength, which here is alpha 128.
            float newAlpha = manaShield;
            if (newAlpha > 1)
                newAlpha = 1;
            if (newAlpha < 0)
                newAlpha = 0;

            Global.spriteBatch.Draw(
                Tex.shield,
                new Rectangle((int)b.X, (int)b.Y, 300, 150),
                null,
                new Color((byte)128, (byte)255, (byte)255, (byte)(128f * newAlpha)),
                -shieldAngle * (float)Math.PI / 180.0f,
                new Vector2(24, 64),
                SpriteEffects.None,
                0.0f);
        }

        /// <summary>
        /// Normally only the last five segments get spikes; with the tail-spikes power-up every
        /// segment from index 6 to the end gets them.
        /// </summary>
        public void DrawSpikes()
        {
            int i;
            Segment seg;

            int startIndex = tail.numSegment - 5;
            if (tailSpikes > 0)
                startIndex = 6;

            // The sprite is three times the segment radius, so a 32-radius segment gets a 96 pixel
            // spike ring.
            float spikeScale = 3f;
            for (i = startIndex; i < tail.numSegment; i++)
            {
                seg = tail.segment[i];
                Global.spriteBatch.Draw(
                Tex.spikeAround,
                new Rectangle((int)seg.position.X, (int)seg.position.Y,
                    (int)(seg.radiusInt * spikeScale),
                    (int)(seg.radiusInt * spikeScale)),
                null,
                new Color(255, 255, 255, 255),
                (45-seg.direction) * (float)Math.PI / 180.0f,
                new Vector2(48, 48),
                SpriteEffects.None,
                0);
            }
        }

        /// <summary>
        /// Runs once per frame. Editor mode takes over the frame completely, and opening the pause
        /// menu with P or Start also returns before any physics. The Back button opens pause
        /// without returning, so that frame still finishes.
        /// </summary>
        public void Update()
        {
            // Saving the old state before reading the new one gives the press-edge checks below.
            lastGamePadState = gamePadState;
            gamePadState = GamePad.GetState((PlayerIndex)Global.controlPlayer);

            if (Global.editorMode)
            {
                Editor.Update(this);
                return;
            }
            
            // Movement input is still read while dead, but steering and braking are cleared
            // further down.
            if (dead)
            {
                respawnTimer += Global.moveAmount;
                if (respawnTimer >= 6.0f)
                {
                    respawnTimer = 0;
                    RespawnPlayer();
                }
            }
            
            brake = false;
            showTarget = false;
            // Stick Y is flipped so that pushing up gives negative Y, matching screen coordinates
            // where Y grows downward.
            targetSteerDirection = gamePadState.ThumbSticks.Left * new Vector2(1, -1);
            bool alternateSteer = false;
            // Each arrow key overrides only its own axis, so keys and stick can mix on one frame.
            if (Global.keyboardState.IsKeyDown(Keys.Up))
            {
                targetSteerDirection.Y = -1f;
                alternateSteer = true;
            }
            if (Global.keyboardState.IsKeyDown(Keys.Down))
            {
                targetSteerDirection.Y = 1f;
                alternateSteer = true;
            }
            if (Global.keyboardState.IsKeyDown(Keys.Left))
            {
                targetSteerDirection.X = -1f;
                alternateSteer = true;
            }
            if (Global.keyboardState.IsKeyDown(Keys.Right))
            {
                targetSteerDirection.X = 1f;
                alternateSteer = true;
            }
            // Makes keyboard diagonals unit length: Up plus Right gives (1, -1), normalized to
            // about (0.707, -0.707).
            if (alternateSteer && targetSteerDirection!=Vector2.Zero)
                targetSteerDirection.Normalize();
            // Stick input under 0.2 in magnitude counts as no steering and brakes the creature.
            if (targetSteerDirection.LengthSquared() < 0.2f * 0.2f)
                brake = true;

            bool isFireInput = false;
            if (Global.keyboardState.IsKeyDown(Keys.LeftControl))
                isFireInput = true;

            bool isIceInput = false;
            if (Global.keyboardState.IsKeyDown(Keys.LeftAlt))
                isIceInput = true;

            bool isActivateInput = false;
            // True on every frame after the first while Y is held, not only on the press.
            if (Global.keyboardState.IsKeyDown(Keys.Y) && Global.lastKeyboardState.IsKeyDown(Keys.Y))
                isActivateInput = true;

            if (gamePadState.Buttons.B == ButtonState.Pressed && !disableBButton)
            {
                isFireInput = true;
                toggleFrostbolt = false;
            }

            if (gamePadState.Buttons.X == ButtonState.Pressed)//tank controls, mode fire, mode ice
            {
                isIceInput = true;
                toggleFrostbolt = true;
            }
            if (gamePadState.Buttons.Y == ButtonState.Pressed)
            {
                if (lastGamePadState.Buttons.Y == ButtonState.Released)//just pressed
                    isActivateInput = true;
            }

            // With primaryControl, firing only shows the marker. In the other scheme, holding a
            // fire button also brakes so the creature stops to aim, unless a shoulder button is
            // held.
            if (Profile.stats.primaryControl)
            {
                if (isFireInput || isIceInput)
                    showTarget = true;
            }
            else
            {
                if (isFireInput || isIceInput)
                {
                    brake = true;
                    showTarget = true;
                }
            }

            //== Aiming Mode ==
            bool isAimMode = false;
            if (gamePadState.Buttons.LeftShoulder == ButtonState.Pressed ||
                gamePadState.Buttons.RightShoulder == ButtonState.Pressed)
                isAimMode = true;

            if (isAimMode && !Profile.stats.primaryControl)
                brake = false;
                        
            // A, Left Shift, being airborne and being dead each cancel the brake, so these take
            // priority over every brake source above.
            if (gamePadState.Buttons.A == ButtonState.Pressed)
                brake = false;

            if (Global.keyboardState.IsKeyDown(Keys.LeftShift))
                brake = false;

            if (!onGround && !inWater)
                brake = false;

            if (dead)
            {
                brake = false;
                targetSteerDirection = Vector2.Zero;
            }

            Segment head = tail.segment[0];
            Segment second = tail.segment[1];
            Segment last = tail.segment[tail.numSegment - 1];

            radius = head.radius;
            radiusInt = head.radiusInt;
            float airPower = 0;
            // Example: 32 segments with powerScalar 1 gives 5000 + 16000 = 21000, then 10500 in
            // water or 7000 in the air.
            movePower = 5000.0f + tail.numSegment*500*Global.powerScalar;
            if (!onGround)
            {
                if (inWater)
                    movePower /= 2.0f;
                else
                    movePower /= 3.0f;
            }

            // With primaryControl the right stick aims and fires whichever spell the toggle
            // selects; shoulder buttons suspend this so the right stick can move the tail end
            // instead. Otherwise the aim follows the steering direction.
            if (Profile.stats.primaryControl)
            {
                if (!isAimMode && gamePadState.ThumbSticks.Right.LengthSquared() > 0.1f)
                {
                    showTarget = true;
                    fireDirection = gamePadState.ThumbSticks.Right * new Vector2(1, -1);
                    fireDirection.Normalize();

                    if (toggleFrostbolt)
                        isIceInput = true;
                    else
                        isFireInput = true;
                }
                else
                {
                    if (targetSteerDirection != Vector2.Zero)
                    {
                        fireDirection = targetSteerDirection;
                        fireDirection.Normalize();
                    }
                }
            }
            else
            {
                if (targetSteerDirection != Vector2.Zero)
                {
                    fireDirection = targetSteerDirection;
                    fireDirection.Normalize();
                }
            }

            // Braking zeroes the target only after fireDirection has copied it, so the creature
            // can brake and still aim.
            if (brake)
                targetSteerDirection = Vector2.Zero;

            // Seeking at 2×moveAmount per frame spreads a full swing of input over several frames
            // instead of a jump.
            steerDirectionInteg = Global.SeekVector(steerDirectionInteg, targetSteerDirection, Global.moveAmount * 2.0f);
            airPower = steerDirectionInteg.Length();

            ampInteg = Global.SeekValue(ampInteg, airPower, Global.moveAmount * 0.5f);

            steerDirection = steerDirectionInteg;
            if (steerDirection!=Vector2.Zero)
                steerDirection.Normalize();
            // Speed of the head along the steer direction; above 500 per unit of moveAmount the
            // push is cut to stop further acceleration. ampInteg has already been updated from the
            // uncut value.
            float headSpeed = Vector2.Dot(steerDirection, head.velocity / Global.moveAmount);
            if (headSpeed > 500.0f)
                airPower = 0;

            //== Pause Mode ==
            if (Global.keyboardState.IsKeyDown(Keys.P) && Global.lastKeyboardState.IsKeyUp(Keys.P)
                || gamePadState.Buttons.Start == ButtonState.Pressed
                && lastGamePadState.Buttons.Start == ButtonState.Released)
            {
                Menu.ShowMenu(MenuType.Pause);
                return;
            }

            if ((gamePadState.Buttons.Back == ButtonState.Pressed)
                && (lastGamePadState.Buttons.Back == ButtonState.Released))
            {
                Menu.ShowMenu(MenuType.Pause);
                // Highlights the resume entry after the menu is opened.
                Menu.selection = 2;//display resume highlighted first
            }

            if (Global.IsGuideVisible())
            {
                if (enableGuidePause)
                    Menu.ShowMenu(MenuType.Pause);
            }
            else
                enableGuidePause = true;//wait for next guide to be visible before enabling

            // Only the head gets the steering force; the rest of the tail follows through the
            // tail's own update and constraints.
            if (brake)
                tail.brake = true;
            else
            {
                head.forceAccum += steerDirection * movePower * airPower;
                tail.brake = false;
            }
            tail.dampen = false;
            // Right-stick input, when allowed, pushes the last segment, so the player can swing
            // the tail end directly.
            Vector2 headfire = gamePadState.ThumbSticks.Right;
            if (Profile.stats.primaryControl)
            {
                if (isAimMode)//mods target and position
                    headfire = gamePadState.ThumbSticks.Right;
                else
                    headfire = Vector2.Zero;
            }
            if (headfire.Length() >= 0.1f)
            {//dampen tail if steer input, use it to control lead tail first
                if (!dead)
                {
                    Vector2 steerDir2 = headfire * new Vector2(1, -1);
                    steerDir2.Normalize();
                    Vector2 steerDir3 = steerDir2 * movePower;
                    // Reuses headSpeed for the last segment's speed along the push; the push stops
                    // above 400 and is applied only on ground or in water.
                    headSpeed = Vector2.Dot(steerDir2, last.velocity / Global.moveAmount);
                    if (headSpeed < 400)
                    {
                        if (onGround || inWater)
                            last.forceAccum += steerDir3;
                    }
                }
            }
            else
            {
                if (onGround || inWater)
                    tail.dampen = true;//only dampen if on the ground (why? let tail fly off the group in order to move around)
            }

            // Facing down means the head is below segment 5 and the drop is steeper than the
            // sideways offset; left and right flips are inverted then, so the head art matches the
            // stick direction.
            bool facingDown = false;
            Vector2 delta = tail.segment[0].position - tail.segment[5].position;
            if (delta.Y > 0 && delta.Y > Math.Abs(delta.X))
                facingDown = true;

            if (!dead)
            {
                //== Flip Head ==
                if (gamePadState.ThumbSticks.Left.X < -0.2f
                    || Global.keyboardState.IsKeyDown(Keys.Left))
                    body.SetFlip(facingDown ? false : true);
                if (gamePadState.ThumbSticks.Left.X > 0.2f
                    || Global.keyboardState.IsKeyDown(Keys.Right))
                    body.SetFlip(facingDown ? true : false);
            }

            if (Profile.stats.wings)
                UpdateWings();

            if (Global.victoryTimer >= 0)
                UpdateVictory();
            
            // Forces collected above are consumed by tail.Update; ProcessBody runs before
            // Constraints, and firePosition and position are read only after both.
            tail.Update();
            ProcessBody();
            tail.Constraints();
            
            firePosition = (tail.segment[0].position + tail.segment[1].position) / 2.0f;
            position = head.position;

            //= Fire Missle ==

            if (fireDirection != Vector2.Zero)
                direction = Global.FastArcTan(fireDirection);
                        
            // Both spells can be attempted on one frame, but the first successful shot sets
            // fireDelay, which blocks the second.
            if (isFireInput && !dead)
            {
                FireFireball();
                raiseArm = 1.0f;
            }
            if (isIceInput && !dead)
            {
                FireFrostbolt();
                raiseArm = 1.0f;
            }

            if (isActivateInput && !dead)
            {
                CheckActivation();
            }
            
            if (raiseArm > 0)
            {
                raiseArm -= Global.moveAmount;
                // Target rotations for the two arm parts: raised while the arm timer runs, lowered
                // otherwise.
                body.part[0].seekRotation = 115;
                body.part[1].seekRotation = 250;
            }
            else
            {
                body.part[0].seekRotation = 80;
                body.part[1].seekRotation = 100;
            }

            // Kill ignores repeat calls while dead and during the victory sequence.
            if (health <= 0)
                Kill();

            //== Mana ==                        
            manaTimer += Global.moveAmount;
            // Passive and spring regeneration add together: with both active, mana grows 10 per
            // unit of moveAmount.
            if (manaTimer >= 1.0f)
                mana += Global.moveAmount * 5;
            if (manaSpring > 0)
                mana += Global.moveAmount * 5;
            if (mana > manaMax) mana = manaMax;

            //== Input ==

            if (gamePadState.Buttons.A == ButtonState.Released)
                disableAButton = false;
            if (gamePadState.Buttons.B == ButtonState.Released)
                disableBButton = false;
            
            // Timers may end slightly below zero; every test treats any value not above 0 as
            // expired.
            if (fireDelay > 0)
                fireDelay -= Global.moveAmount;
            if (rapidFire > 0)
                rapidFire -= Global.moveAmount;
            if (tailSpikes > 0)
                tailSpikes -= Global.moveAmount;
            if (manaSpring > 0)
                manaSpring -= Global.moveAmount;
            if (manaShield > 0)
                manaShield -= Global.moveAmount;

            //== Debug Key Input ==

            if (Global.KeyPressed(Keys.N))
                World.nighttime = !World.nighttime;
            if (Global.KeyPressed(Keys.E))
                Editor.Activate();
            if (Global.KeyPressed(Keys.K))
            {
                Profile.stats.AllKeys();
                World.DeactivateMobs(MobType.Gate);
            }
            if (Global.KeyPressed(Keys.V))
                Global.victoryTimer = 0;
        }

        /// <summary>
        /// Runs between tail.Update and tail.Constraints. It spreads heat and frost along the
        /// segments, deals heat damage, updates the camera's water flag, checks for nearby portals
        /// and collects items under each segment.
        /// </summary>
        public void ProcessBody()
        {
            int i;
            Segment seg;
            bool nearHeat = false;

            //== Breathe Fire, Ice ==
            
            for (i = 0; i < tail.numSegment; i++)
            {
                seg = tail.segment[i];
                // During victory every segment is cleared of heat and frost, and the touch
                // counters are not counted down in the loop below.
                if (Global.victoryTimer >= 0)
                {
                    seg.touchFlame = 0;
                    seg.touchFrost = 0;
                    seg.heat = 0;
                    seg.frost = 0;
                    continue;
                }

                //== Handle Flame ==

                bool hasFlame = false;

                // A segment catches flame from its own touch or from either neighbour, so fire
                // spreads one segment each way.
                if (seg.touchFlame > 0)
                    hasFlame = true;
                if (i > 0 && tail.segment[i - 1].touchFlame > 0)
                    hasFlame = true;
                if (i < tail.numSegment - 1 && tail.segment[i + 1].touchFlame > 0)
                    hasFlame = true; 

                if (hasFlame)
                {
                    seg.frost = 0;
                    // The first four segments jump straight to full heat; later ones build up by
                    // moveAmount per frame, for example 1 / 0.05 = 20 frames at moveAmount 0.05.
                    if (i < 4)
                        seg.heat = 1;//lock in head because of skew
                    else
                    {
                        seg.heat += Global.moveAmount;
                        if (seg.heat > 1)
                            seg.heat = 1;
                    }
                }
                else
                {
                    seg.heat -= Global.moveAmount;
                    if (seg.heat < 0)
                        seg.heat = 0;
                }
                
                // Checked before frost is handled, so a segment that both burns and freezes in one
                // frame still counts as hot for that frame's damage.
                if (seg.heat >= 1.0f)
                    nearHeat = true;

                //== Handle Frost ==

                bool hasFrost = false;

                if (seg.touchFrost > 0)
                    hasFrost = true;
                if (i > 0 && tail.segment[i - 1].touchFrost > 0)
                    hasFrost = true;
                if (i < tail.numSegment - 1 && tail.segment[i + 1].touchFrost > 0)
                    hasFrost = true;

                // Handled after flame, so when both touch a segment in one frame, frost wins: heat
                // is cleared and frost rises.
                if (hasFrost)
                {
                    seg.heat = 0;
                    if (i < 4)
                        seg.frost = 5;//lock in head because of skew
                    else
                    {
                        // Frost builds five times faster than heat, up to 5, but decays at the
                        // same rate as heat, so 5 units of moveAmount clear a full freeze.
                        seg.frost += Global.moveAmount * 5;
                        if (seg.frost > 5)
                            seg.frost = 5;
                    }
                }
                else
                {
                    seg.frost -= Global.moveAmount;
                    if (seg.frost < 0)
                        seg.frost = 0;
                }
            }

            // Any single fully hot segment drains 15 health per unit of moveAmount, passing
            // through Damage so the mana shield and victory rules apply.
            if (nearHeat && !dead)
            {
                Global.PlaySlowFlameSound();
                Damage(Global.moveAmount * 15, Vector2.Zero, false);
            }

            // touchFlame and touchFrost act as frame counters that other code sets; they fall by
            // one per frame here.
            for (i = 0; i < tail.numSegment; i++)
            {
                seg = tail.segment[i];
                if (seg.touchFrost > 0)
                    seg.touchFrost--;
                if (seg.touchFlame > 0)
                    seg.touchFlame--;
            }

            int cellX = (int)(tail.segment[0].position.X / World.tileSize);
            int cellY = (int)(tail.segment[0].position.Y / World.tileSize);
            
            Camera.inWater = false;
            Tile tile;            
            // If the head is outside the map, the method returns here, so no items are collected
            // that frame.
            if (!World.GetTile(cellX, cellY, out tile))
                return;
            if (tile.terrain == MapTerrain.Water)
                Camera.inWater = true;
            
            Stats s = Profile.stats;
            
            // Scans the 5×5 tiles around the head for a blue portal; it triggers tutorial step 8
            // only when the tutorial is at -1, and not while the "Progress saved." message is
            // still showing.
            for (int x = -2; x <= 2; x++)
            {
                for (int y = -2; y <= 2; y++)
                {
                    if (World.GetTile(cellX + y, cellY + x, out tile))
                    {
                        if (tile.item == MapItem.PortalBlue && Hud.tutorialStep == -1)
                        {
                            //guard multiple triggers
                            if (Menu.messageText != "Progress saved." || Menu.messageTimer <= 0)
                            {
                                Hud.tutorialStep = 8;
                                Hud.tutorialTimer = 0;
                            }
                        }
                    }
                }
            }

            //== Handle Type ==

            for (i = 0; i < tail.numSegment; i++)
            {
                // Each segment checks the tile under its own center, so the whole tail can collect
                // items.
                seg = tail.segment[i];
                cellX = (int)(seg.position.X / World.tileSize);
                cellY = (int)(seg.position.Y / World.tileSize);
                if (World.GetTile(cellX, cellY, out tile))
                {
                    // An activated tile under this segment has nothing left to pick up; later
                    // segments are still checked.
                    if (tile.activated)
                        continue;

                    // Health and mana pickups are taken only when below the maximum; otherwise
                    // they are left for later. A pickup adds 20, clamped to the maximum.
                    if (tile.item == MapItem.Health)
                    {
                        if (health < healthMax)
                        {
                            World.ActivatePowerUp(cellX, cellY);
                            health += 20;
                            if (health > healthMax)
                                health = healthMax;
                            Global.PlaySound("Meh");
                        }
                    }
                    if (tile.item == MapItem.Mana)
                    {
                        if (mana < manaMax)
                        {
                            World.ActivatePowerUp(cellX, cellY);
                            mana += 20;
                            if (mana > manaMax)
                                mana = manaMax;
                            Global.PlaySound("Meh");
                        }
                    }
                    // Timed power-ups are always taken and reset their timer to 30, even if it is
                    // still running.
                    if (tile.item == MapItem.RapidFire)
                    {
                        World.ActivatePowerUp(cellX, cellY);
                        rapidFire = 30;
                        Global.PlaySound("Meh");
                        Particle.ScrollText(position - new Vector2(0, 32), "Rapid Fire",
                            new Color(255, 255, 255), 1);
                    }
                    if (tile.item == MapItem.TailSpikes)
                    {
                        World.ActivatePowerUp(cellX, cellY);
                        tailSpikes = 30;
                        Global.PlaySound("Meh");
                        Particle.ScrollText(position - new Vector2(0, 32), "Tail Spikes",
                            new Color(255, 255, 255), 1);
                    }
                    if (tile.item == MapItem.ManaSpring)
                    {
                        World.ActivatePowerUp(cellX, cellY);
                        manaSpring = 30;
                        Global.PlaySound("Meh");
                        Particle.ScrollText(position - new Vector2(0, 32), "Mana Spring",
                            new Color(255, 255, 255), 1);
                    }
                    if (tile.item == MapItem.ManaShield)
                    {
                        World.ActivatePowerUp(cellX, cellY);
                        manaShield = 30;
                        Global.PlaySound("Meh");
                        Particle.ScrollText(position - new Vector2(0, 32), "Mana Shield",
                            new Color(255, 255, 255), 1);
                    }

                    // Permanent upgrades mark the tile as activated and register the cell in the
                    // profile stats; the tile check above then skips the tile.
                    if (tile.item == MapItem.HealthMax)
                    {
                        // Raising the maximum also adds 20 to the current value, so health is not
                        // pushed to the new cap.
                        tile.activated = true;
                        healthMax += 20;
                        health += 20;
                        s.maxHealth++;
                        s.RegisterActivated(cellX, cellY);
                        Global.PlaySound("Meh");
                        Particle.ScrollText(position - new Vector2(0, 32), "+1 Health",
                            new Color(255, 0, 0), 1);
                    }
                    if (tile.item == MapItem.ManaMax)
                    {
                        tile.activated = true;
                        manaMax += 20;
                        mana += 20;
                        s.maxMana++;
                        s.RegisterActivated(cellX, cellY);
                        Global.PlaySound("Meh");
                        Particle.ScrollText(position - new Vector2(0, 32), "+1 Mana",
                            new Color(0, 255, 255), 1);
                    }
                    if (tile.item == MapItem.Tail)
                    {
                        tile.activated = true;
                        AddSegment();
                        s.maxTail++;
                        s.RegisterActivated(cellX, cellY);
                        Global.PlaySound("Meh");
                        Particle.ScrollText(position - new Vector2(0, 32), "+1 Tail",
                            new Color(0, 255, 0), 1);
                    }
                    if (tile.item == MapItem.Coin)
                    {
                        tile.activated = true;
                        s.coins++;
                        s.RegisterActivated(cellX, cellY);
                        Global.PlaySound("Tink");
                    }
                    if (tile.item == MapItem.Amulet)
                    {
                        tile.activated = true;
                        s.amulets++;
                        // Only the pickup that brings the count to exactly 10 starts the victory
                        // sequence.
                        if (s.amulets == 10)
                            Global.victoryTimer = 0;
                        s.RegisterActivated(cellX, cellY);
                        Global.PlaySound("Meh");
                        Particle.ScrollText(position - new Vector2(0, 32), "+1 Amulet",
                            new Color(255, 255, 0), 1);
                    }
                    // Keys are collected only from tiles that are not locked. IsKey returns -1 for
                    // non-key items; in trial mode only key 0 may be taken, and the refused key
                    // stays in place.
                    if (tile.breakable != MapBreak.Locked)
                    {
                        int keyValue = World.IsKey(tile.item);
                        if (keyValue != -1)
                        {
                            if (Global.IsGuideTrialMode() && keyValue != 0)
                                Menu.ShowMessage("You can only pick up the red key in the demo.", Color.White, 3);
                            else
                            {
                                tile.activated = true;
                                s.hasKey[keyValue] = true;
                                s.RegisterActivated(cellX, cellY);
                                Global.PlaySound("Meh");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The right trigger lifts the creature. Held above 0.1, it cycles the wing animation from
        /// 0 to 1 and wraps, faster when pressed harder. When released, the wings settle at 0.75 or
        /// 0.25, depending on which half of the cycle they were in.
        /// </summary>
        public void UpdateWings()//hold RT to flap
        {
            int i;
            float triggers = gamePadState.Triggers.Right;
            if (triggers > 0.1f)
            {
                body.animateWings += Global.moveAmount * 6 * triggers;
                if (body.animateWings >= 1)
                    body.animateWings = 0;
            }
            else
            {
                
                float morphTarget = 0;
                if (body.animateWings > 0.5f)
                    morphTarget = 0.75f;
                else
                    morphTarget = Player.showTargetSetpoint;

                body.animateWings = Global.SeekValue(body.animateWings, morphTarget,  Global.moveAmount);
            }           
            
            // Lift falls off along the tail from full at the head toward 0.1 at the end. Example
            // with 32 segments and a full trigger: segment 16 gets 1 - 0.5*0.9 = 0.55, so
            // 1200*0.55 = 660 upward.
            for (i = 0; i < tail.numSegment; i++)
            {
                // Lift uses the raw trigger value, so a trigger below 0.1 still adds a small
                // upward force while the wings settle.
                float forceAmount = 1.0f - ((float)i / tail.numSegment) * 0.9f; 
                tail.segment[i].forceAccum += new Vector2(0, -1) * 1200 * triggers * forceAmount;
            }
        }

        /// <summary>
        /// Next(4) gives 0 to 3, so one of the four colors is returned.
        /// </summary>
        public Color GetRandomVictoryColor()
        {
            int x = Global.random.Next(4);
            if (x == 0)
                return Color.Purple;
            if (x == 1)
                return Color.Magenta;
            if (x == 2)
                return Color.Blue;
            if (x == 3)
                return Color.Cyan;
            return Color.White;
        }

        /// <summary>
        /// victoryTimer counts calls, one per frame, not time. Frame 0 removes the wings. Up to
        /// frame 179 the tail is pushed up with smoke and jet sounds; frame 180 bursts the first
        /// six segments and grants wings back. Up to 359 a weaker push continues, messages appear
        /// at 300, and at 780 the timer goes back to -1, ending the sequence.
        /// </summary>
        public void UpdateVictory()//blast off!
        {
            int takeOffFrame = 180;

            if (Global.victoryTimer == 0)
                Profile.stats.wings = false;

            if (Global.victoryTimer == 300)
            {
                Particle.ScrollText(tail.segment[0].position - new Vector2(0, 64), "\"Oh dear...\"",
                    new Color(255, 255, 255), 1);
                Menu.ShowMessage("T O   B E   C O N T I N U E D . . .", Color.White, 5);
            }

            if (Global.victoryTimer >= 780)
            {
                Menu.ShowMessage("(Hold Right Trigger to Fly)", Color.White, 3);
                Global.victoryTimer = -1;
                return;
            }

            int i;
            for (i = 0; i < tail.numSegment; i++)
            {
                Segment segment = tail.segment[i];
                if (Global.victoryTimer < takeOffFrame)
                {
                    // The push is applied only while a segment is not already rising faster than 1
                    // downward unit, limiting the climb speed.
                    if (segment.velocity.Y > -1)
                        segment.forceAccum += new Vector2(0, -1000);

                    // Each frame a different sixteenth of the segments emits smoke, so emission
                    // rotates along the tail.
                    if (i % 16 == (Global.updateCounter % 16))
                        Particle.SmokeParticles(tail.segment[i].position, GetRandomVictoryColor());
                }
                else if (Global.victoryTimer < 360)
                { 
                    segment.forceAccum += new Vector2(0, -500);
                }
            }

            // Plays the jet sound every tenth frame of the climb.
            if (Global.victoryTimer < takeOffFrame && Global.victoryTimer % 10 == 0)
                Global.PlaySound("Jet2");

            if (Global.victoryTimer == takeOffFrame)
            {
                // Reads segments 0 to 5, so the tail needs at least six segments.
                for (i = 0; i < 6; i++)
                {
                    Particle.ExplodeMob(tail.segment[i].position,
                        Color.Magenta, Color.Cyan, 16, tail.segment[i].velocity * 20);
                }
                Profile.stats.wings = true;
                Global.PlaySound("Inflate");
            }
            Global.victoryTimer++;
        }

        /// <summary>
        /// Called by Update after 6.0 of respawn time. It restores full health and mana,
        /// deactivates every active mob and clears every bullet and particle by resetting their
        /// counts. It also ends all power-ups before World.SpawnPlayer places the creature again.
        /// </summary>
        public void RespawnPlayer()
        {
            dead = false;
            health = healthMax;
            mana = manaMax;
            int i;
            for (i = 0; i < World.numMob; i++)
            {
                Mob mob = World.mob[i];
                if (mob.active)
                    mob.Deactivate();
            }
            World.numBullet = 0;
            World.numParticle = 0;
            rapidFire = 0;
            tailSpikes = 0;
            manaSpring = 0;
            manaShield = 0;
            World.SpawnPlayer();
            // Camera.firstFrame is set so the camera handles the next frame as its first after the
            // move.
            Camera.firstFrame = true;
            Global.secondCounter += 600;
        }

        /// <summary>
        /// The new segment starts at its predecessor's position and direction. CreateSegment
        /// returning -1 means no segment was added, and nothing changes.
        /// </summary>
        public void AddSegment()
        {
            int i = tail.CreateSegment();
            if (i == -1)
                return;

            Segment seg = tail.segment[i];
            // Reads seg.index - 1, so the created segment must not be at index 0.
            seg.direction = tail.segment[seg.index - 1].direction;
            seg.position = tail.segment[seg.index - 1].position;
            tailLength++;
            SetTailSize();
            // oldPosition is reset both before and after seg.Update, so the two positions are
            // equal when the method returns.
            seg.oldPosition = seg.position;
            seg.Update();
            seg.oldPosition = seg.position;
        }

        /// <summary>
        /// Resizes the first tailLength segments. The five front segments always have radius 32,
        /// and mass is radius/32, so a 16-radius segment has mass 0.5.
        /// </summary>
        public void SetTailSize()
        {
            int i;
            int count = tailLength - 5;
            for (i = 0; i < tailLength; i++)
            {
                int segSize;
                if (i < 5)
                    segSize = 32;
                else
                {
                    // Queen mode widens the middle: it grows by 3 from 32 over the first half of
                    // the rear segments, then shrinks toward 16. Example with tailLength 32: count
                    // 27, rear index 10 gives 62, rear index 12 gives 68, clamped to 64, rear
                    // index 13 gives 16+14*3 = 58, and the last gives 19.
                    if (queenMode)
                    {
                        int diameter = i-5;
                        if(diameter<count/2)
                            segSize = 32+(diameter*3);
                        else
                            segSize = 16+((count-diameter)*3);
                        if (segSize > 64)
                            segSize = 64;
                    }
                    else
                    {
                        // The normal tail tapers by 1 per segment toward 16 at the end. Example
                        // with tailLength 32: i=31 gives 16, i=20 gives 27, and i=15 or earlier
                        // hits the 32 cap.
                        segSize = 16 + (tailLength - i - 1);
                        if (segSize > 32)
                            segSize = 32;
                    }
                }
                tail.segment[i].radius = segSize;
                tail.segment[i].radiusInt = segSize;
                tail.segment[i].mass = tail.segment[i].radius / 32.0f;
            }
        }

        /// <summary>
        /// Fires a Shockwave bullet under the same rules as FireFireball and FireFrostbolt, but
        /// does not set the bullet's direction.
        /// </summary>
        public void FireShockwave()
        {
            if (fireDelay > 0)
                return;

            if (mana < 5)
                return;

            int i = World.CreateBullet();
            if (i == -1)
                return;

            Bullet bullet = World.bullet[i];
            bullet.type = BulletType.Shockwave;
            bullet.position = firePosition;
            bullet.velocity = fireDirection;
            bullet.position += bullet.velocity * 12;
            bullet.velocity *= 1000;

            bullet.timer = 5;
            if (RapidFire())
            {
                mana -= 2.5f;
                fireDelay = Player.showTargetSetpoint;
            }
            else
            {
                mana -= 5;
                fireDelay = 0.5f;
            }
            
            manaTimer = 0;
            Global.PlaySound("BeamBreak");
        }

        /// <summary>
        /// A shot needs the cooldown at 0, at least 5 mana and a free bullet slot; a failed check
        /// spends nothing.
        /// </summary>
        public void FireFireball()
        {
            if (fireDelay > 0)
                return;

            if (mana < 5)
                return;

            int i = World.CreateBullet();
            if (i == -1)
                return;

            Bullet bullet = World.bullet[i];
            bullet.type = BulletType.Fireball;
            // Spawns 12 units ahead of firePosition along fireDirection, then scales velocity to
            // 1000, assuming fireDirection is unit length as Update keeps it.
            bullet.position = firePosition;
            bullet.velocity = fireDirection;
            bullet.direction = Global.FastArcTan(fireDirection);
            bullet.position += bullet.velocity * 12;
            bullet.velocity *= 1000;

            bullet.timer = 5;
            // Rapid fire halves both the cost (2.5) and the cooldown (0.25 instead of 0.5).
            if (RapidFire())
            {
                mana -= 2.5f;
                fireDelay = Player.showTargetSetpoint;
            }
            else
            {
                mana -= 5;
                fireDelay = 0.5f;
            }

            // Resetting manaTimer pauses passive regeneration for 1.0 after each shot.
            manaTimer = 0;
            Global.PlaySound("FireballFast");
        }

        /// <summary>
        /// Same flow as FireFireball, with a Frostbolt bullet and the same sound.
        /// </summary>
        public void FireFrostbolt()
        {
            if (fireDelay > 0)
                return;

            if (mana < 5)
                return;

            int i = World.CreateBullet();
            if (i == -1)
                return;

            Bullet bullet = World.bullet[i];
            bullet.type = BulletType.Frostbolt;
            bullet.position = firePosition;
            bullet.velocity = fireDirection;
            bullet.direction = Global.FastArcTan(fireDirection);
            bullet.position += bullet.velocity * 12;
            bullet.velocity *= 1000;

            bullet.timer = 5;
            if (RapidFire())
            {
                mana -= 2.5f;
                fireDelay = Player.showTargetSetpoint;
            }
            else
            {
                mana -= 5;
                fireDelay = 0.5f;
            }

            manaTimer = 0;
            Global.PlaySound("FireballFast");
        }

        /// <summary>
        /// True when the profile has exactly 200 coins or the power-up timer is running.
        /// </summary>
        public bool RapidFire()
        {
            //short hand rapid fire perk, for 200 coins it gives this bonus
            if (Profile.stats.coins == 200)
                return true;

            if (rapidFire > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Ignored during victory and while dead. With the shield up, half the damage is taken from
        /// mana instead, up to the mana available. Example: 10 damage with 3 mana takes 3 mana and
        /// leaves 7 to health.
        /// </summary>
        public void Damage(float amount, Vector2 location, bool bleed)
        {
            if (Global.victoryTimer >= 0)
                return;

            if (dead)
                return;

            if (manaShield > 0)
            {
                float shieldAmount = amount * 0.5f;
                if (shieldAmount > mana)
                    shieldAmount = mana;

                amount -= shieldAmount;
                mana -= shieldAmount;

                if (shieldAmount > 0)
                    manaTimer = 0;
            }

            // Health may go negative here; Update calls Kill on its next pass.
            health -= amount;
            if (bleed)
            {
                Particle.ExplodeMob(location,
                    Color.Red,
                    Color.Black,
                    16);
            }
        }

        /// <summary>
        /// Runs once per death: the dead flag blocks repeats until RespawnPlayer clears it. Every
        /// segment bursts into particles that carry 20 times its velocity.
        /// </summary>
        public void Kill()
        {
            if (Global.victoryTimer >= 0)
                return;

            if (dead)
                return;
            dead = true;
            Global.PlaySound("Gasp");
            int i;
            for (i = 0; i < tail.numSegment; i++)
            {
                Color c1;
                Color c2;
                // The first five segments burst in red and tan, the rest in blues; half the time
                // the second color becomes black.
                if (i < 5)
                {
                    c1 = Color.Red;
                    c2 = Color.Tan;
                }
                else
                {
                    c1 = new Color(0, 192, 255);
                    c2 = new Color(0, 96, 128);
                }

                if (Global.random.Next(2) == 0)
                    c2 = Color.Black;

                Particle.ExplodeMob(tail.segment[i].position,
                    c1,
                    c2,
                    8, tail.segment[i].velocity*20);
            }
        }

        public void AddMana(float amount)
        {
            mana += amount;
            if (mana > manaMax)
                mana = manaMax;
        }

        /// <summary>
        /// Each food point gives 5 mana and adds to the profile's food total; the number floats up
        /// only for amounts above 1.
        /// </summary>
        public void AddFood(int amount)
        {
            if(amount>1)
                Particle.ScrollText(position, string.Format("+{0}",amount), 
                    new Color(0, 255, 0), 1);

            AddMana(5 * amount);
            Profile.stats.food += amount;
            // At most one level-up happens per call, even if the total passes several thresholds.
            if (Profile.stats.food >= Profile.stats.GetFoodNeeded())
            {
                Profile.stats.LevelUp();
                Menu.ShowMessage(string.Format("You have reached level {0}!", Profile.stats.level), Color.White, 3);
            }
        }

        /// <summary>
        /// Always returns 1, whatever the tail's size.
        /// </summary>
        public float GetMass()
        {
            float mass = 1.0f;
            return mass;
        }

        /// <summary>
        /// Tints from white toward cyan as frost rises: frost 0.5 gives red 127, and frost at or
        /// above 1 gives (0, 255, 255). ProcessBody lets frost reach 5, which stays at full cyan.
        /// </summary>
        public Color GetFreezeColor(float frost)
        {
            if (frost <= 0)
                return Color.White;

            int col = (int)((1 - frost) * 255);
            if (col < 0)
                col = 0;
            return new Color((byte)col, 255, 255);
        }

        /// <summary>
        /// Searches the 7×7 tiles around the head for blue portals. A match sets the spawn cell and
        /// requests a save; with several portals, the last one scanned wins, which has the largest
        /// y and then the largest x.
        /// </summary>
        public void CheckActivation()
        {
            int cellX = (int)(position.X / World.tileSize);
            int cellY = (int)(position.Y / World.tileSize);

            //search surrrounding
            for (int y = -3; y <= 3; y++)
            {
                for (int x = -3; x <= 3; x++)
                {
                    int cx = cellX + x;
                    int cy = cellY + y;
                    // This overload can return null for cells outside the map, which are skipped.
                    Tile tile = World.GetTile(cx, cy);
                    if (tile == null)
                        continue;
                    if (tile.item == MapItem.PortalBlue)
                    {
                        Profile.stats.spawnX = cx;
                        Profile.stats.spawnY = cy;
                        Profile.saveRequested = true;
                    }
                }
            }
        }
    }
}
