/*
 * Tests the player's body: it follows the tail when the whole tail is moved, and holding
 * LeftControl sets the two arm parts' target rotations, which the parts then turn toward over the
 * following frames.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Coral.Tests
{
	[Collection("Game")]
	public class BodyTests
	{
		readonly GameFixture game;

		public BodyTests(GameFixture game)
		{
			this.game = game;
		}

		[Fact]
		public void BodyFollowsTheHeadAndArmsRaiseWhenFiring()
		{
			game.StartPlay();
			game.Quiet();

			Vector2 shift = new Vector2(320, -192);
			Vector2 before = game.Run(() =>
			{
				Tail tail = World.player.tail;
				for (int i = 0; i < tail.numSegment; i++)
				{
					lock (tail.segment[i].locker)
					{
						// Both positions move by the same amount, so the difference between them
						// stays what it was.
						tail.segment[i].position += shift;
						tail.segment[i].oldPosition += shift;
					}
				}
				return World.player.body.anchor;
			});
			game.Frames(2);
			game.Run(() => Assert.InRange(Vector2.Distance(World.player.body.anchor - before, shift), 0, 1));

			game.Run(() =>
			{
				// The pause menu left open by Quiet is closed before Player.Update is called
				// directly.
				Menu.CloseMenu();
				GameFixture.Hold(Keys.LeftControl);
				World.player.Update();
				Assert.Equal(115, World.player.body.part[0].seekRotation);
				Assert.Equal(250, World.player.body.part[1].seekRotation);
			});
			game.Frames(30);
			game.Run(() =>
			{
				Assert.InRange(World.player.body.part[0].rotation, 100, 130);
				Assert.InRange(World.player.body.part[1].rotation, 180, 260);
			});
		}
	}
}
