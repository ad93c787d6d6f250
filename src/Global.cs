/*
 * Holds shared game state and helper math: degree-to-direction tables and a fixed random pattern
 * built once in the static constructor, per-second timing counters advanced by Update, sound and
 * keyboard helpers, and functions that compare, clamp and ease angles, vectors and colours. Angles
 * are degrees in 0..360 with screen Y pointing down, so the tables store (cos, -sin) and
 * FastArcTan returns angles in that same convention. The timers and SeekRotationNatural scale
 * their rates by moveAmount, so it must hold the current update's elapsed seconds before they run.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Threading;

using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;

namespace Coral
{
	static class Global
	{
		/// <summary>
		/// Indexed by whole degrees 0..359; entry 90 is (0, -1), straight up on screen.
		/// </summary>
		public static Vector2[] angleLookup = new Vector2[360];
        /// <summary>
        /// Same table in tenth-of-degree steps, indexed 0..3599, so index 455 is 45.5 degrees.
        /// </summary>
        public static Vector2[] angleLookupTenths = new Vector2[3600];

		public static GraphicsDeviceManager graphics;
		public static SpriteBatch spriteBatch;

		public static Thread particleThread = new Thread(Particle.MainThread);
		public static Thread tailThread = new Thread(Tail.MainThread);

		/// <summary>
		/// Elapsed seconds for the current update; Update, SeekRotationNatural and the flame sound
		/// timer scale per-second rates by it.
		/// </summary>
		public static float moveAmount = 0;

		public static SpriteFont font1;

		public static Random random = new Random();
		/// <summary>
		/// Filled once in the static constructor with values 0..255, so code that indexes it by
		/// fixed numbers, as Line's drawing does, gets the same variation every frame.
		/// </summary>
		public static int[,] randomPattern = new int[32,32];

		public static bool editorMode = false;
		public static bool mouseMode = false;

		public static bool debug = false;
		public static bool body = true;
		public static bool showTerrain = false;
		public static bool freeze = false;

		public static int debugValue = 0;
		public static Vector2 debugVector = Vector2.Zero;

		public static int tailCounter = 0;

		public static bool threaded = true;

		public static Vector2 lightingDirection = new Vector2(1, 1);
		public static Vector2 gravity = new Vector2(0, 500);
		public static float powerScalar = 1;

		static Global()
		{
			lightingDirection.Normalize();
			
			int i,j;
			for(j=0;j<32;j++)
			{
				for (i = 0; i < 32; i++)
				{
					randomPattern[i,j] = random.Next(256);
				}
			}

			

			for (i = 0; i < 360; i++)
			{
				// Sine is negated so that increasing degrees turn counterclockwise on a Y-down
				// screen.
				angleLookup[i] = new Vector2((float)Math.Cos(i * (float)Math.PI / 180f), -(float)Math.Sin(i * (float)Math.PI / 180f));
			}

			for (i = 0; i < 3600; i++)
			{
				angleLookupTenths[i] = new Vector2((float)Math.Cos(i * (float)Math.PI / 1800f), -(float)Math.Sin(i * (float)Math.PI / 1800f));
			}
		}

		public static int frames = 0;
		public static int frameCounter = 0;
		public static float frameTimer = 0;

		public static int updateCounter = 0;
		public static int secondCounter = 0;

		public static void Update()
		{
			slowRotation += moveAmount * 10;
			if (slowRotation >= 360)
				slowRotation -= 360;

			frameTimer += moveAmount;

			// Called once per update with moveAmount in seconds per frame, so this rolls over
			// about once a second and keeps the leftover time.
			if (frameTimer >= 1)
			{
				frameTimer -= 1;
				// Snapshot the counts and restart them, so frames and tailCounter read as rates
				// over the last full second.
				frames = frameCounter;
				frameCounter = 0;

				tailCounter = Tail.cycleCounter;
                Tail.cycleCounter = 0;
			}

			// slow fire sound timer
			if (slowFlameSoundTimer > 0)
				slowFlameSoundTimer -= moveAmount;

			updateCounter++;

			// Counts updates rather than time, so secondCounter tracks real seconds only while
			// updates run at 60 per second.
			if (updateCounter % 60 == 0)
			{
				secondCounter++;
			}

			Music.Update();
		}

        public static int controlPlayer = 0;

		public static AudioEngine audioEngine;
		public static SoundBank soundBank;
		public static WaveBank waveBank;
		public static SoundBank musicSoundBank;
		public static WaveBank musicWaveBank;


		public static bool IsGuideVisible()
		{
			return Guide.IsVisible;
		}

		public static bool IsGuideTrialMode()
		{
			return Guide.IsTrialMode;
		}

		public static void PlaySound(string name)
		{
			soundBank.PlayCue(name);
		}

		public static void PlaySlowFlameSound()
		{
			// Plays the cue at most once per 0.75 seconds; Update counts the timer down, and
			// adding rather than assigning keeps any overshoot below zero.
			if (slowFlameSoundTimer <= 0)
			{
				PlaySound("FireballSlow");
				slowFlameSoundTimer += 0.75f;
			}
		}

		public static KeyboardState lastKeyboardState = new KeyboardState();
		public static KeyboardState keyboardState = new KeyboardState();

		public static float slowRotation = 0;
		
		public static float slowFlameSoundTimer = 0;
		
		
		public static int victoryTimer = -1;

		// Find the angle difference between two angles

		public static float AngleDifference(float angle1, float angle2)
		{
			// For inputs in 0..360 this folds the absolute gap onto the shorter arc, so 350 and 10
			// give 20.
			float angle = angle1 - angle2;

			if (angle < 0)
				angle = -angle;

			if (angle > 180)
				angle = 360 - angle;

			return angle;
		}

		// limit's the angle without wrapping
		public static float AngleLimit(float baseAngle, float angle, float limit)
		{
			// The gap is wrapped into -180..180 before clamping: base 10, angle 350, limit 15
			// gives a gap of -20 and returns -5.
			float diff = (angle - baseAngle);
			if (diff > 180)
				diff -= 360;

			if (diff < -180)
				diff = 360 + diff;

			if (diff < -limit)
			{
				angle = baseAngle + (-limit);
			}

			else if (diff > limit)
			{
				angle = baseAngle + (limit);
			}

			return angle;
		}

		//fast calculation of arctangent

		public static float FastArcTan(Vector2 v)
		{
			// Approximates the angle linearly in the ratio r, exact at multiples of 45 degrees,
			// returning degrees in the Y-down convention: (0, -1) gives 90 and (0, 1) gives 270.
			float QUARTER_PI = (float)Math.PI / 4;
			float THREE_QUARTER_PI = 3 * QUARTER_PI;


			float th;

			float absY = Math.Abs(v.Y);

			// A zero vector would divide zero by zero below, so it returns 0 directly.
			if (v == Vector2.Zero)
				return 0;

			if (v.X >= 0)
			{
				float r = (v.X - absY) / (v.X + absY);
				th = QUARTER_PI - QUARTER_PI * r;
			}
			else
			{
				float r = (v.X + absY) / (absY - v.X);
				th = THREE_QUARTER_PI - QUARTER_PI * r;
			}

			if (v.Y > 0)
				return 360 - th * 180 / (float)Math.PI;
			else
				return th * 180 / (float)Math.PI;

		}

		public static float AverageAngles(float a, float b)
		{
			// Close angles average directly; otherwise the pair straddles 0 and the midpoint is
			// taken across the wrap, so 350 and 10 give 0 and 300 and 20 give 340.
			if (Math.Abs(a - b) <= 180)
				return (a + b)/2;

			float result;

			if (a < b)
			{
				result = (a + (360 - b));

				result = b + (result / 2);
				if (result >= 360)
					result -= 360;
			}
			else
			{
				result = (b + (360 - a));

				result = a + (result / 2);

				if (result >= 360)
					result -= 360;
			}

			return result;
		}

		public static Vector2 RotatePoint90(Vector2 vect)
		{
			// Matches a 90-degree turn in the table convention: (1, 0) becomes (0, -1), the
			// direction of angleLookup[90].
			return new Vector2(vect.Y, -vect.X);
		}

		public static Vector2 RotatePoint(Vector2 point, int angle)
		{
			// angle indexes the table directly, so it must be a whole degree 0..359; (1, 0) turned
			// by 90 gives (0, -1).
			return new Vector2(angleLookup[angle].X * point.X - angleLookup[angle].Y * point.Y, angleLookup[angle].Y * point.X + angleLookup[angle].X * point.Y);
		}

        public static Vector2 RotatePointTenths(Vector2 point, int angle)
        {
            return new Vector2(angleLookupTenths[angle].X * point.X - angleLookupTenths[angle].Y * point.Y, angleLookupTenths[angle].Y * point.X + angleLookupTenths[angle].X * point.Y);
        }

        /// <summary>
        /// Pulls source to within max degrees of target along the shorter arc, adding 360 to the
        /// lower value when they straddle 0: source 350, target 10, max 15 gives 355, and source
        /// 10, target 350, max 15 gives 5.
        /// </summary>
        public static float BoundRotationDiff(float source, float target, float max)
        {
            if (target > source)
            {
                if (target - source < 180)
                {
                    // our value is in the appropriate rotational range
                    // are we over our bound?

                    if (target - source > max)
                    {
                        // we have to fix it
                        source = target - max;
                    }
                }
                else
                {
                    source += 360;

                    if (source - target > max)
                    {
                        source = target + max;
                    }

                    source -= 360;
                }
            }
            else
            {
                // target is less than source

                if (source - target < 180)
                {
                    if (source - target > max)
                    {
                        source = target + max;
                    }
                }
                else
                {
                    target += 360;
                    if (target - source > max)
                    {
                        source = target - max;
                    }

                    if(source >= 360)
                        source -= 360;
                }
            }

            return source;
        }

		public static float SeekRotation(float source, float target, float speed)
		{
			// Steps source by speed degrees along the shorter arc, snapping once within one step,
			// then wraps into 0..360: source 350, target 5, speed 10 steps to 0, and the next call
			// lands on 5.
			float dif = target - source;
			float f = Math.Abs(dif);

			if (f > 180)
			{
				// The short arc crosses 0 and is 360 - f long, so this is the within-one-step snap
				// for that case.
				if (f >= 360 - speed)
				{
					source = target;
				}

				else
				{
					if (source < target)
						source -= speed;
					else
						source += speed;
				}
			}

            else if(f <= speed)
				source = target;
            else if (source < target)
                source += speed;
            else
                source -= speed;

			if (source < 0)
				source += 360;
			if (source >= 360)
				source -= 360;

            return source;
		}

		public static Vector2 SeekVector(Vector2 source, Vector2 target, float amount)
		{
			Vector2 temp = target - source;
			float f = temp.Length();

			if (f == 0)
				return source;

			temp /= f;

			if(f <= amount)
				source = target;
			else
				source += temp * amount;

			return source;
		}

		public static float SeekValue(float source, float target, float amount)
		{
			
			float diff = Math.Abs(target - source);

			if (diff == 0)
				return source;

			if(diff <= amount)
				source = target;
			else if(source < target)
				source += amount;
			else
				source -= amount;

			return source;
		}

		/// <summary>
		/// ratio weights first against second: 1 keeps first's colour, 0 keeps second's, and 0.25
		/// with red channels 200 and 100 gives 125; alpha comes from the argument.
		/// </summary>
		public static Color AverageColors(Color first, Color second, float ratio, Byte alpha)
		{
			Byte r, g, b;
			r = (Byte)((first.R * ratio) + (second.R * (1 - ratio)));
			g = (Byte)((first.G * ratio) + (second.G * (1 - ratio)));
			b = (Byte)((first.B * ratio) + (second.B * (1 - ratio)));

			return new Color(r, g, b, alpha);
		}

		/// <summary>
		/// Moves the RGB point a straight-line distance of amount toward dest, snapping when closer
		/// than that; alpha stays as it was and the byte casts drop fractions.
		/// </summary>
		public static void MorphColor(ref Color source, Color dest, float amount)
		{
			Vector3 sourceVector = new Vector3(source.R, source.G, source.B);
			Vector3 destVector = new Vector3(dest.R, dest.G, dest.B);

			Vector3 diff = destVector - sourceVector;

			float diffDist = diff.Length();

			if (diffDist <= amount)
				sourceVector = destVector;
			else
			{
				diff.Normalize();
				sourceVector += diff * amount;
			}

			source.R = (byte)sourceVector.X;
			source.G = (byte)sourceVector.Y;
			source.B = (byte)sourceVector.Z;
		}

		public static bool KeyPressed(Keys key)
		{
			// True only on the update where the key goes from up to down, which relies on
			// lastKeyboardState holding the previous update's state.
			if (keyboardState.IsKeyDown(key) && lastKeyboardState.IsKeyUp(key))
			{
				return true;
			}

			return false;
		}

		// this code is for the rotation of the head
	
        	public static float SeekRotationNatural(float source, ref float velocity, float target, float speed)
		{
			float dif = target - source;
			float f = Math.Abs(dif);
			float bump = 0;

			// When the gap exceeds 180, 360 is added to the smaller value so a plain comparison
			// picks the shorter arc, f becomes that short gap, and bump removes the shift after
			// stepping.
			if (f > 180)
			{
				f = 360 - f;

				if (source < target)
				{
					source += 360;
					bump = 360;
				}

				else if (target < source)
				{
					target += 360;
				}
			}

			if (source < target)
			{
				// Acceleration is speed * 60 degrees per second squared, five times stronger while
				// velocity still points away from target, so reversals happen quickly.
				if (velocity < 0)
					speed *= 5;	

				velocity += Global.moveAmount * speed * 60;

				// Once velocity exceeds the remaining gap f it is reset to f * speed, which slows
				// the approach near target.
				if (velocity > f)
					velocity = f * speed;

			}

			else
			{
				if (velocity > 0)
					speed *= 5;	

				velocity -= Global.moveAmount * speed * 60;

				if (velocity < -f)
					velocity = -f * speed;
			}

			// Caps the turn rate at 60 * speed degrees per second either way; with speed 1 at 60
			// updates per second that is 1 degree per update.
			if (velocity > 60 * speed)
				velocity = 60 * speed;

			if (velocity <-60 * speed)
				velocity = -60 * speed;

			source += velocity * moveAmount;

			source -= bump;

			if (source < 0)
				source += 360;
			if (source >= 360)
				source -= 360;

			return source;
		}

		// danger is a value between 0 and 1
		// tilt head away from the flame

		public static float GetHeadTiltRotation(float rotation, float factor)
		{
			// Pulls angles below 180 toward 90 and the rest toward 270, scaling the distance by 1
			// - factor: factor 0 leaves rotation unchanged, factor 1 gives exactly 90 or 270, and
			// 30 with factor 0.5 gives 60.
			if (rotation <= 90)
			{
				rotation = 90 - (90 - rotation) * (1f - factor); 
			}
			else if (rotation >= 270)
			{
				rotation = 270 + (rotation - 270) * (1f - factor);
			}
			else if (rotation >= 180)
			{
				rotation = 270 - (270 - rotation) * (1f - factor);
			}
			else // <= 180
			{
				rotation = 90 + (rotation - 90) * (1f - factor);
			}

			return rotation;
		}
	}
}
