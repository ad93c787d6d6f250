/*
 * Tests Profile's save and load through its request flags. The constructor gives each test a new
 * storage folder, so no test sees another's save.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Xunit;

namespace Coral.Tests
{
	[Collection("Game")]
	public class ProfileTests
	{
		readonly GameFixture game;

		public ProfileTests(GameFixture game)
		{
			this.game = game;
			GameFixture.FreshStorage();
		}

		/// <summary>
		/// Both outcome flags and the stats are cleared first, so each assertion reflects this load
		/// only.
		/// </summary>
		static void Load()
		{
			Profile.loadSuccess = Profile.loadFailed = false;
			Profile.stats = new Stats();
			Profile.loadRequested = true;
			Profile.Update();
		}

		[Fact]
		public void CollectedItemsAndSpawnComeBackAfterSaveAndLoad()
		{
			game.StartPlay();
			game.Quiet();
			game.Run(() =>
			{
				// The shipped level has a coin at (218, 282) and the red key at (240, 282).
				World.player.tail.segment[0].position = new Vector2(218 * 64 + 32, 282 * 64 + 32);
				World.player.ProcessBody();
				World.player.tail.segment[0].position = new Vector2(240 * 64 + 32, 282 * 64 + 32);
				World.player.ProcessBody();
				Assert.Equal(1, Profile.stats.coins);
				Profile.stats.spawnX = 230;

				Profile.saveRequested = true;
				Profile.Update();
				Assert.Equal("Progress saved.", Menu.messageText);

				Load();
				Assert.True(Profile.loadSuccess);
				Assert.Equal(1, Profile.stats.coins);
				Assert.True(Profile.stats.hasKey[0]);
				// The loaded stats must record both picked-up tiles as activated, not only the
				// coin count and the key.
				Assert.True(Profile.stats.IsActivated(218, 282));
				Assert.True(Profile.stats.IsActivated(240, 282));
				Assert.Equal(230, Profile.stats.spawnX);
			});
		}

		[Fact]
		public void NoSaveIsANewPlayer()
		{
			game.Run(() =>
			{
				Load();
				Assert.True(Profile.loadFailed);
				Assert.False(Profile.loadSuccess);
				// 214 is the spawnX a new Stats holds, because a missing save leaves the stats as
				// constructed.
				Assert.Equal(214, Profile.stats.spawnX);
			});
		}

		[Fact]
		public void VersionOneSaveKeepsPrimaryControl()
		{
			game.Run(() =>
			{
				Stats stats = new Stats();
				stats.coins = 3;
				stats.primaryControl = false;
				MemoryStream data = new MemoryStream();
				BinaryWriter writer = new BinaryWriter(data);
				writer.Write(1);
				stats.Write(writer);
				writer.Flush();
				// A version 1 save ends before primaryControl.
				string folder = Path.Combine(Environment.GetEnvironmentVariable("STORAGE_ROOT"), Profile.containerName);
				Directory.CreateDirectory(folder);
				// Dropping the last byte written, the one primaryControl took, gives the shorter
				// layout; the loaded value must then be true even though false was written.
				File.WriteAllBytes(Path.Combine(folder, Profile.fileName), data.ToArray()[..(int)(data.Length - 1)]);

				Load();
				Assert.True(Profile.loadSuccess);
				Assert.Equal(3, Profile.stats.coins);
				Assert.True(Profile.stats.primaryControl);
			});
		}
	}
}
