/*
 * Each test changes shared world state inside GameFixture.Run and puts tiles, pool slots and
 * lighting back in a finally block, so later tests in the shared game see the level as loaded.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Xunit;

namespace Coral.Tests
{
	/// <summary>
	/// The rules of the world that play rests on: collision with tiles and lines, the mob and
	/// bullet pools, bubbles splitting, and lava lighting at night.
	/// </summary>
	[Collection("Game")]
	public class WorldTests
	{
		readonly GameFixture game;

		public WorldTests(GameFixture game)
		{
			this.game = game;
		}

		[Fact]
		public void PostTileBlocksOnlyItsDisc()
		{
			game.Run(() =>
			{
				Tile tile = World.tile[230, 270];
				MapBlock block = tile.block;
				try
				{
					tile.block = MapBlock.Post;
					// blocked is stored apart from block, so it is recomputed from the new block
					// type here and again on restore.
					tile.blocked = tile.IsBlocked();
					// A point 8 units below the tile centre lies inside the post's disc, while one
					// 2 units in from the tile's corner lies outside it.
					Assert.True(Collision.IsPointBlocked(new Vector2(230 * 64 + 32, 270 * 64 + 40)));
					Assert.False(Collision.IsPointBlocked(new Vector2(230 * 64 + 2, 270 * 64 + 2)));
				}
				finally
				{
					tile.block = block;
					tile.blocked = tile.IsBlocked();
				}
			});
		}

		[Fact]
		public void SkyAboveTheMapIsOpenToShots()
		{
			game.Run(() =>
			{
				Global.moveAmount = 1 / 60f;
				Vector2 velocity = new Vector2(0, 600);
				Vector2 below = new Vector2(100 * 64, World.height * 64 + 10);
				// A shot moving down from 10 units inside the bottom edge to 10 units below the
				// map collides, so the bottom edge is closed.
				Assert.True(Collision.PointCollisionAdvanced(ref below, new Vector2(100 * 64, World.height * 64 - 10), ref velocity, 2));

				velocity = new Vector2(0, -600);
				Vector2 above = new Vector2(100 * 64, -70);
				Assert.False(Collision.PointCollisionAdvanced(ref above, new Vector2(100 * 64, -60), ref velocity, 2));
				// Going up past the top edge, the point does not collide and its position stays as
				// given.
				Assert.Equal(new Vector2(100 * 64, -70), above);
			});
		}

		[Fact]
		public void CircleCentredOnALineKeepsItsPosition()
		{
			game.Run(() =>
			{
				Vector2 position = new Vector2(500, 300);
				// The circle's centre lies exactly on the segment, and the result must contain no
				// NaN.
				Collision.CircleCollisionLine(ref position, 16, new Vector2(300, 300), new Vector2(700, 300), new Vector2(0, -1));
				Assert.False(float.IsNaN(position.X) || float.IsNaN(position.Y));
			});
		}

		[Fact]
		public void FreedMobAndBulletSlotsAreReusedOnceThePoolsWereFull()
		{
			game.StartPlay();
			game.Quiet();
			game.Run(() =>
			{
				List<int> mobs = new List<int>();
				// Each pool is drained until Create returns -1, so every slot is taken when the
				// freed one is asked for again.
				for (int index = World.CreateMob(); index != -1; index = World.CreateMob())
					mobs.Add(index);
				List<int> bullets = new List<int>();
				for (int index = World.CreateBullet(); index != -1; index = World.CreateBullet())
					bullets.Add(index);
				try
				{
					World.mob[mobs[3]].active = false;
					// With the pool full, the only free slot is the one just freed, so CreateMob
					// must hand back that index.
					Assert.Equal(mobs[3], World.CreateMob());
					World.bullet[bullets[3]].active = false;
					Assert.Equal(bullets[3], World.CreateBullet());
				}
				finally
				{
					foreach (int index in mobs)
						World.mob[index].active = false;
					foreach (int index in bullets)
						World.bullet[index].active = false;
				}
			});
		}

		[Fact]
		public void BubbleSplitsIntoTwoHalvesAroundItsCentre()
		{
			game.StartPlay();
			game.Quiet();
			game.Run(() =>
			{
				Mob bubble;
				World.CreateMob(out bubble);
				// The next free index is taken and released at once, so the test knows which slot
				// Split should fill with the second half.
				int next = World.CreateMob();
				World.mob[next].active = false;
				try
				{
					bubble.type = MobType.Bubble;
					bubble.radius = 32;
					Vector2 centre = new Vector2(220 * 64, 275 * 64);
					Vector2 step = new Vector2(3, -1);
					bubble.position = centre;
					bubble.oldPosition = centre - step;

					bubble.Split(centre + new Vector2(20, 5));

					Mob half = World.mob[next];
					Assert.True(half.active);
					Assert.Equal(MobType.Bubble, half.type);
					// The halves must sit evenly about the old centre, one diameter apart, and
					// each must keep the step of (3, -1) between position and oldPosition.
					Assert.InRange(Vector2.Distance((bubble.position + half.position) / 2, centre), 0, 0.01f);
					Assert.InRange(Vector2.Distance(bubble.position, half.position), 2 * bubble.radius - 0.01f, 2 * bubble.radius + 0.01f);
					Assert.InRange(Vector2.Distance(bubble.position - bubble.oldPosition, step), 0, 0.01f);
					Assert.InRange(Vector2.Distance(half.position - half.oldPosition, step), 0, 0.01f);
				}
				finally
				{
					bubble.active = false;
					World.mob[next].active = false;
				}
			});
		}

		[Fact]
		public void LavaInTheTopRowGlowsAtNight()
		{
			game.StartPlay();
			game.Run(() =>
			{
				Tile tile = World.tile[20, 0];
				MapTerrain terrain = tile.terrain;
				try
				{
					tile.terrain = MapTerrain.Lava;
					// The visible range covers column 20 of row 0, so CreateShadowMap looks at the
					// lava tile in the top row.
					World.visibleX1 = 16;
					World.visibleX2 = 24;
					World.visibleY1 = 0;
					World.visibleY2 = 4;
					Lighting.lightScalar = 0.5f;
					Lighting.CreateShadowMap();
					Assert.True(Lighting.lightingActive);
				}
				finally
				{
					tile.terrain = terrain;
					Lighting.lightScalar = 1;
				}
			});
		}
	}
}
