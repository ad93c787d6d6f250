/*
 * Checks one particle update against the shipped level's floor: a dirt particle just above it and
 * moving down ends above the floor row, with its vertical speed reversed and smaller than before.
 */
using Microsoft.Xna.Framework;
using Xunit;

namespace Coral.Tests
{
	[Collection("Game")]
	public class ParticleTests
	{
		readonly GameFixture game;

		public ParticleTests(GameFixture game)
		{
			this.game = game;
		}

		[Fact]
		public void FallingParticleBouncesOffTheFloor()
		{
			game.Run(() =>
			{
				Global.moveAmount = 1 / 60f;
				// The floor of the shipped level starts at tile row 283.
				Particle particle = new Particle();
				particle.active = true;
				particle.type = ParticleType.Dirt;
				particle.fade = 1;
				particle.position = new Vector2(214 * 64 + 32, 283 * 64 - 2);
				particle.velocity = new Vector2(0, 300);

				particle.Update();

				Assert.True(particle.position.Y < 283 * 64);
				Assert.True(particle.velocity.Y < 0);
				Assert.True(particle.velocity.Y > -300);
			});
		}
	}
}
