/*
 * Simulates and draws one projectile whose behaviour is chosen by BulletType, and Reset lets the
 * same object be reused. Update applies gravity to the kinds IsGravityAffected allows and moves by
 * velocity times Global.moveAmount. It resolves wall contact through Collision, then hands
 * fireball, frostbolt and shockwave bullets to MobCollision and acid, dart, flame and frost
 * bullets to PlayerCollision. The bullet is deactivated when it runs out of bounces or its timer
 * runs out. Draw picks a sprite or particles per type, and Explode pushes nearby mobs through
 * their forceAccum.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Coral
{
	class Bullet
	{
		public bool active;
		/// <summary>
		/// Set by CheckCollision so that a digger bullet breaks at most one dirt tile.
		/// </summary>
		public bool destructed;
		public int index;
		/// <summary>
		/// Counts wall hits and bounces off player tail segments; Update deactivates the bullet
		/// once this reaches maxBounces.
		/// </summary>
		public int bounces;
		public int maxBounces;
		/// <summary>
		/// While set, wall collision is skipped until the bullet's position is no longer inside a
		/// blocked point, so a bullet spawned inside a wall can leave it.
		/// </summary>
		public bool ignoreCollision;
		/// <summary>
		/// Only counts down while positive, so 0 means the bullet has no lifetime limit.
		/// </summary>
		public float timer;
		/// <summary>
		/// Degrees in 0..360, used only to spin the fireball and frostbolt sprites.
		/// </summary>
		public float rotation;
		/// <summary>
		/// Treated as degrees: Draw adds 90 for particles and uses 180 minus it for the acid
		/// sprite.
		/// </summary>
		public float direction;
		public Vector2 position;
		public Vector2 velocity;
		public BulletType type;

		public Bullet()
		{
			Reset();
		}
		
		public void Reset()
		{
			active = false;
			destructed = false;
			index = -1;
			bounces = 0;
			maxBounces = 3;
			ignoreCollision = false;
			timer = 0;
			rotation = 0;
			direction = 0;
			position = new Vector2(0);
			velocity = new Vector2(0);
			type = BulletType.None;
		}

		public void Draw()
		{
			// A 32-pixel margin lets bullets that are partly visible still be drawn.
			if (Camera.IsOnScreen(position, 32) == false) return;
			if (type == BulletType.Fireball)
			{
				// The rotation is converted from degrees to radians, and the (32,32) origin spins
				// the 64x64 sprite about its centre.
				Global.spriteBatch.Draw(Tex.fireball, new Rectangle((int)position.X, (int)position.Y, 64, 64), null, Color.White, rotation * MathHelper.Pi / 180, new Vector2(32, 32), SpriteEffects.None, 0);
				// Each component is in -50..49; scaled by 1.5 it gives about -75..74 added to half
				// the bullet's velocity, which scatters the trail.
				Vector2 randomVel = new Vector2(Global.random.Next(100) - 50, Global.random.Next(100) - 50);
				Particle.FlameParticle(position, velocity * 0.5f + randomVel * 1.5f, false, direction + 90);
			}
			else if (type == BulletType.Frostbolt)
			{
				Global.spriteBatch.Draw(Tex.frostBolt, new Rectangle((int)position.X, (int)position.Y, 64, 64), null, Color.Cyan, rotation * MathHelper.Pi / 180, new Vector2(32, 32), SpriteEffects.None, 0);
				Vector2 randomVel = new Vector2(Global.random.Next(100) - 50, Global.random.Next(100) - 50);
				Particle.FlameParticle(position, velocity * 0.5f + randomVel * 1.5f, true, direction + 90);
			}
			else if (type == BulletType.Dart)
			{
				// Vertical movement takes precedence over horizontal when choosing one of four
				// fixed orientations. A bullet moving left, or one that is not moving at all, gets
				// the flipped sprite with a shifted origin.
				if (velocity.Y < 0)
					Global.spriteBatch.Draw(Tex.dart, new Rectangle((int)position.X, (int)position.Y, 64, 64), null, Color.White, 270 * MathHelper.Pi / 180, new Vector2(52, 30), SpriteEffects.None, 0);
				else if (velocity.Y > 0)
					Global.spriteBatch.Draw(Tex.dart, new Rectangle((int)position.X, (int)position.Y, 64, 64), null, Color.White, 90 * MathHelper.Pi / 180, new Vector2(52, 30), SpriteEffects.None, 0);
				else if (velocity.X > 0)
					Global.spriteBatch.Draw(Tex.dart, new Rectangle((int)position.X, (int)position.Y, 64, 64), null, Color.White, 0, new Vector2(52, 30), SpriteEffects.None, 0);
				else
					Global.spriteBatch.Draw(Tex.dart, new Rectangle((int)position.X, (int)position.Y, 64, 64), null, Color.White, 0, new Vector2(12, 30), SpriteEffects.FlipHorizontally, 0);
			}
			else if (type == BulletType.Shockwave)
			{
				// A random alpha and angle every frame make the pulse flicker.
				Color color = new Color((byte)255, (byte)255, (byte)255, (byte)(Global.random.Next(256)));
				int angleDegrees = Global.random.Next(360);
				Global.spriteBatch.Draw(Tex.pulseEffect, new Rectangle((int)position.X, (int)position.Y, 48, 48), null, color, -angleDegrees * MathHelper.Pi / 180, new Vector2(32), SpriteEffects.None, 0);
			}
			else if (type == BulletType.Acid)
			{
				Global.spriteBatch.Draw(Tex.spit, new Rectangle((int)position.X, (int)position.Y, 32, 32), null, Color.Lime, (180 - direction) * MathHelper.Pi / 180, new Vector2(11, 16), SpriteEffects.None, 0);
			}
			else if (type == BulletType.Flame)
			{
				// Flame and frost have no sprite, only particles. X speed is scaled by 0..1 and
				// 0..200 is added to Y, so the particles fan out and drift downward.
				Vector2 randomVel = velocity;
				randomVel.X *= Global.random.Next(101) / 100.0f;
				randomVel.Y += Global.random.Next(201);
				Particle.FlameParticle(position, randomVel, false, direction + 90);
			}
			else if (type == BulletType.Frost)
			{
				Vector2 randomVel = velocity;
				randomVel.X *= Global.random.Next(101) / 100.0f;
				randomVel.Y += Global.random.Next(201);
				Particle.FlameParticle(position, randomVel, true, direction + 90);
			}
		}

		public void Update()
		{
			bool hitWall = false;
			bool gravityAffected = IsGravityAffected();
			Vector2 lastPos = position;
			if (gravityAffected)
			{
				velocity += Global.gravity * Global.moveAmount;
				// Caps falling speed at 800 so gravity-driven bullets reach a terminal velocity.
				if (velocity.Y > 800) velocity.Y = 800;
			}

			position += velocity * Global.moveAmount;

			if (ignoreCollision)
			{
				if (!Collision.IsPointBlocked(position))
					ignoreCollision = false;
			}
			else if (Collision.PointCollisionAdvanced(ref position, lastPos, ref velocity, 2))
			{
				hitWall = true;
			}

			if (hitWall)
			{
				// Collision.xCollision and yCollision hold the tile from the
				// PointCollisionAdvanced call just made, so this must run before any other
				// collision query.
				CheckCollision(Collision.xCollision, Collision.yCollision);
				bounces++;

				// Damps an upward rebound off a floor by 0.75 but keeps it at least 200. For
				// example, -160 becomes -120 and is then raised to -200, while -400 becomes -300.
				if (gravityAffected && Collision.surfNormal.Y == -1 && velocity.Y < 0)
				{
					velocity.Y *= 0.75f;
					if (velocity.Y > -200) velocity.Y = -200;
				}

				if (type == BulletType.Shockwave)
					Explode();
				else if (type == BulletType.Fireball || type == BulletType.Frostbolt)
					direction = Global.FastArcTan(velocity);
			}
			if (type == BulletType.Fireball || type == BulletType.Frostbolt || type == BulletType.Shockwave)
				MobCollision();

			if (type == BulletType.Acid || type == BulletType.Dart || type == BulletType.Flame || type == BulletType.Frost)
			{
				PlayerCollision();

				if (type == BulletType.Acid)
					direction = Global.FastArcTan(velocity);
			}

			// Returning here skips the timer and spin for a bullet that has already expired.
			if (bounces >= maxBounces)
			{
				active = false;
				return;
			}
			else if (timer > 0)
			{
				timer -= Global.moveAmount;
				if (timer <= 0) active = false;
			}

			rotation += Global.moveAmount * 360;
			// A single subtraction keeps rotation within 0..360 as long as one step adds less than
			// 360.
			if (rotation >= 360) rotation -= 360;
		}

		public void MobCollision()
		{
			Mob m;
			// Only the first mob within reach is handled, because the loop breaks after a hit.
			for (int i = 0; i < World.numMob; ++i)
			{
				m = World.mob[i];
				if (m.active == false) continue;
				if (type == BulletType.Fireball && m.FireDamages() == false) continue;
				if (type == BulletType.Frostbolt && m.FrostDamages() == false) continue;
				Vector2 delta = m.position - position;
				float dist = delta.Length();
				// The hit radius is the mob's radius plus 16.
				if (dist < m.radius + 16)
				{
					if (type == BulletType.Shockwave) Explode();
					else if (type == BulletType.Fireball)
					{
						active = false;
						if (m.type == MobType.Bubble) m.Split(position);
						else m.Damage(1, position, true);
					}
					else if (m.Freeze(position)) active = false;
					break;
				}
			}
		}

		public void PlayerCollision()
		{
			// For acid and darts only the first 5 segments can be hit; later segments act as solid
			// circles that deflect the bullet and use up a bounce.
			int n = 5;
			if (type == BulletType.Flame || type == BulletType.Frost)
				n = World.player.tail.numSegment;
			for (int i = 0; i < World.player.tail.numSegment; ++i)
			{
				Segment s = World.player.tail.segment[i];
				if (s.active == false) continue;
				if (i < n)
				{
					Vector2 delta = s.position - position;
					float dist = delta.Length();
					if (dist < s.radius + 4)
					{
						this.active = false;

						if (type == BulletType.Flame)
						{
							// A flame hit sets touchFlame to 15 and clears touchFrost, and a frost
							// hit does the reverse, so a segment carries at most one of the two.
							s.touchFlame = 15;
							s.touchFrost = 0;
						}
						else if (type == BulletType.Frost)
						{
							s.touchFrost = 15;
							s.touchFlame = 0;
						}
						else
						{
							// Acid and darts deal 10 damage to the player.
							World.player.Damage(10, position, true);
							Global.PlaySound("Squish");
						}
						break;
					}
				}
				else if (Collision.PointCollisionCircle(ref position, ref velocity, s.position, s.radius, 2))
					bounces++;
			}
		}

		public void CheckCollision(int x, int y)
		{
			// Only digger bullets break terrain, and only dirt tiles that are not already broken.
			if (type != BulletType.Digger) return;
			Tile t = World.GetTile(x, y);
			if (t == null) return;
			if (t.breakable == MapBreak.Dirt && !t.broken && !destructed)
			{
				destructed = true;
				active = false;
				World.BreakDirt(x, y);
			}
		}

		public bool IsGravityAffected()
		{
			if (type == BulletType.Fireball) return false;
			if (type == BulletType.Frostbolt) return false;
			if (type == BulletType.Dart) return false;
			if (type == BulletType.Flame) return false;
			if (type == BulletType.Frost) return false;
			if (type == BulletType.Shockwave) return false;
			// Acid, Digger, None and any other type not listed above fall under gravity.
			return true;
		}

		public void Explode()
		{
			this.active = false;
			// The visuals and sound are only played near the screen, but mobs are pushed wherever
			// the explosion happens.
			if (Camera.IsOnScreen(position, 256))
			{
				Particle.ShockwaveParticle(position, Color.Cyan, 5, 512, ParticleSubType.None);
				Global.PlaySound("BeamMake");
			}
			for (int i = 0; i < World.numMob; ++i)
			{
				Mob m = World.mob[i];
				if (m.active == false || m.dead || m.IsFixed()) continue;
				ExplodeEffect(position, m.position, ref m.forceAccum);
			}
		}

		/// <summary>
		/// The position parameter hides the field of the same name. The push falls off with
		/// distance: strength is 768 minus the distance, capped at 512, so mobs within 256 get full
		/// strength and mobs beyond 768 get nothing. For example, at a distance of 500 the strength
		/// is 268, so the unit direction times 32160 is added to the force.
		/// </summary>
		public void ExplodeEffect(Vector2 position, Vector2 target, ref Vector2 targetForce)
		{
			Vector2 diff = target - position;
			float space = diff.Length();
			// Returns early when the two points coincide, which avoids dividing by zero.
			if (space == 0) return;
			diff /= space;
			float speed = 768 - space;
			if (speed > 512) speed = 512;
			if (speed < 0) return;
			targetForce += diff * speed * 120;
		}
	}
}
