/*
 * Each test builds a new class instance, so the constructor points saves at a new folder and
 * restarts play with fresh stats before every test; steps run on the game loop through
 * GameFixture.Run.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Coral.Tests
{
	/// <summary>
	/// Play as the game loop runs it, through Player.Update and World.Update: the portal, the
	/// trial key, death and respawn, night, the HUD, pause, the debug keys and the music.
	/// </summary>
	[Collection("Game")]
	public class PlayTests
	{
		readonly GameFixture game;

		public PlayTests(GameFixture game)
		{
			this.game = game;
			GameFixture.FreshStorage();
			game.StartPlay();
		}

		/// <summary>
		/// Three updates: the first holds no key, so on the second the previous state lacks the key
		/// and it counts as newly pressed; the third holds it again.
		/// </summary>
		static void Press(Keys key)
		{
			Global.moveAmount = 1 / 60f;
			GameFixture.Hold();
			World.player.Update();
			GameFixture.Hold(key);
			World.player.Update();
			GameFixture.Hold(key);
			World.player.Update();
		}

		[Fact]
		public void ActivatingTheBluePortalSetsTheSpawnAndSaves()
		{
			// The head starts on the edge of the portal's reach: it is put next to the portal.
			game.Quiet();
			game.Run(() =>
			{
				Segment head = World.player.tail.segment[0];
				head.position = head.oldPosition = new Vector2(214 * 64 + 32, 281 * 64 + 32);
				Profile.stats.spawnX = 0;
				// spawnX is cleared first so the assertion shows that pressing Y at the portal
				// wrote the new spawn.
				Press(Keys.Y);
				Assert.Equal(214, Profile.stats.spawnX);
				Assert.Equal(282, Profile.stats.spawnY);
				// Profile.Update saves only when saveRequested is set, so the message shows that
				// the portal requested a save.
				Profile.Update();
				Assert.Equal("Progress saved.", Menu.messageText);
			});
		}

		[Fact]
		public void TrialPicksUpOnlyTheRedKey()
		{
			game.Quiet();
			game.Run(() =>
			{
				// Key2 lies at (242, 282) in the shipped level.
				Assert.True(Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode);
				World.player.tail.segment[0].position = new Vector2(242 * 64 + 32, 282 * 64 + 32);
				World.player.ProcessBody();
				Assert.False(Profile.stats.hasKey[1]);
				Assert.Equal("You can only pick up the red key in the demo.", Menu.messageText);
			});
		}


		[Fact]
		public void DeadPlayerRespawnsAtTheSpawnAfterSixSeconds()
		{
			game.Run(() =>
			{
				World.player.health = 0;
				World.player.Kill();
				Assert.True(World.player.dead);
				Global.moveAmount = 1 / 60f;
				// 355 updates leave the player dead and ten more revive it; at one sixtieth of a
				// second each, that puts the respawn between about 5.92 and 6.08 seconds.
				for (int i = 0; i < 355; i++)
					World.player.Update();
				Assert.True(World.player.dead);
				for (int i = 0; i < 10; i++)
					World.player.Update();
				Assert.False(World.player.dead);
				Assert.Equal(World.player.healthMax, World.player.health);
				// The expected spot is the spawn tile's centre raised by 7 * 32 = 224 units, give
				// or take one tile.
				Assert.InRange(Vector2.Distance(new Vector2(214 * 64 + 32, 282 * 64 + 32 - 7 * 32), World.player.tail.segment[0].position), 0, 64);
			});
		}

		[Fact]
		public void NightDarkensTheSceneWithTheShadowMap()
		{
			game.Run(() =>
			{
				World.nighttime = false;
				Press(Keys.N);
				Assert.True(World.nighttime);
			});
			game.Frames(3);
			game.Run(() =>
			{
				Assert.True(Lighting.lightScalar < 1);
				Assert.True(Lighting.lightingActive);
				Assert.Same(Lighting.renderTarget, Lighting.shadowMap);
				// Night and the light scalar are put back because the same game runs the later
				// tests.
				World.nighttime = false;
				Lighting.lightScalar = 1;
			});
		}

		[Fact]
		public void HudNumbersKeepTheirInnerZeros()
		{
			Assert.Equal("1005", Hud.FormatNumber(1005));
			Assert.Equal("105", Hud.FormatNumber(105));
		}

		[Fact]
		public void PauseOpensOnP()
		{
			game.Run(() =>
			{
				Press(Keys.P);
				Assert.True(Menu.active);
				Assert.Equal(MenuType.Pause, Menu.type);
				Menu.CloseMenu();
			});
		}

		[Fact]
		public void DebugKeyKGivesAllKeys()
		{
			game.Run(() =>
			{
				Press(Keys.K);
				Assert.All(Profile.stats.hasKey, Assert.True);
			});
		}

		[Fact]
		public void MusicAdvancesToTheNextTrackByItself()
		{
			int first = game.Run(() => Music.playingTrack);
			// Waits one frame at a time, for at most 600 frames, for the playing track to change.
			for (int i = 0; i < 600 && game.Run(() => Music.playingTrack) == first; i++)
				game.Frames(1);
			Assert.NotEqual(first, game.Run(() => Music.playingTrack));
		}
	}
}
