/*
 * Checks what the fixture recorded at start-up, the title menu over a non-black pixel, and the
 * loaded level's spawn tiles. It then walks a new player from the title through the story into
 * play by driving Menu.Update with held keys.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Coral.Tests
{
	[Collection("Game")]
	public class StartTests
	{
		readonly GameFixture game;

		public StartTests(GameFixture game)
		{
			this.game = game;
		}

		[Fact]
		public void GameStartsOnTheTitleAndLoadsTheLevel()
		{
			Assert.Equal(MenuType.Title, game.startMenu);
			// The title image fills the window.
			Assert.NotEqual(Color.Black, game.startPixel);
			game.Run(() =>
			{
				Assert.True(Tex.loaded);
				Assert.Equal(MapItem.PortalBlue, World.tile[214, 282].item);
				Assert.True(World.tile[214, 283].blocked);
				Assert.False(World.tile[214, 280].blocked);
			});
		}

		[Fact]
		public void NewPlayerSeesTheStoryThenPlaysAtTheSpawn()
		{
			game.Run(() =>
			{
				Global.moveAmount = 1 / 60f;
				Menu.ShowMenu(MenuType.Title);
				Menu.controlSelected = false;
				Menu.lastMenu = MenuType.Title;
				Profile.loadSuccess = Profile.loadFailed = Profile.storageSelectFail = false;

				GameFixture.Hold(Keys.A);
				Menu.Update();
				Menu.Update();
				Assert.True(Profile.loadRequested);
				// Profile.Update serves the load request; with no save in the new folder, it sets
				// loadFailed, and the next menu update shows the story.
				Profile.Update();
				Assert.True(Profile.loadFailed);
				Menu.Update();
				Assert.Equal(MenuType.Story, Menu.type);

				// Sixty updates with no key held come first, so the A that follows is a fresh
				// press.
				for (int i = 0; i < 60; i++)
				{
					GameFixture.Hold();
					Menu.Update();
				}
				GameFixture.Hold(Keys.A);
				Menu.Update();
				Assert.False(Menu.active);
				Assert.Equal(new Vector2(214 * 64 + 32, 282 * 64 + 32 - 7 * 32), World.player.position);
			});
		}
	}
}
