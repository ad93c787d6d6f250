/*
 * Tests the level editor against the level file and the live tile grid. The first test paints one
 * tile and adds a log line, then saves and reloads. It checks that only that tile changed and that
 * the line came back, and restores the level file's bytes afterwards. The second test checks that
 * a menu row toggle turns off one paint channel, so painting then leaves that channel's property
 * alone.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Coral.Tests
{
	[Collection("Game")]
	public class EditorTests
	{
		readonly GameFixture game;

		public EditorTests(GameFixture game)
		{
			this.game = game;
		}

		[Fact]
		public void SavedLevelLoadsBackWithTheEdits()
		{
			game.StartPlay();
			game.Quiet();
			game.Run(() =>
			{
				string file = World.GetLevelFileName();
				// The file's bytes are kept so the finally block can write them back and reload,
				// whatever the asserts did.
				byte[] shipped = File.ReadAllBytes(file);
				try
				{
					Assert.True(World.LoadLevel());
					// Each tile is reduced to one hash of its properties, so comparing after the
					// reload needs one int per tile.
					int[,] before = new int[World.width, World.height];
					for (int y = 0; y < World.height; y++)
						for (int x = 0; x < World.width; x++)
							before[x, y] = Describe(World.tile[x, y]);

					for (int i = 0; i < Editor.paintActive.Length; i++)
						Editor.paintActive[i] = false;
					Editor.paintActive[0] = Editor.paintActive[2] = true;
					Editor.paintTexture = Tex.water;
					Editor.paintBlock = MapBlock.Yes;
					Editor.PaintTile(230, 270);

					Line line;
					World.CreateLine(out line);
					line.type = LineType.Log;
					line.point1 = new Vector2(14000, 17000);
					line.point2 = new Vector2(14500, 17100);
					line.Calc();
					// The count is taken after the new line is made, so it includes it, and the
					// reload must bring back the same number.
					int lines = World.GetActiveLineCount();

					Assert.True(World.SaveLevel());
					Assert.True(World.LoadLevel());

					Assert.Equal(Tex.water, World.tile[230, 270].texture);
					Assert.Equal(MapBlock.Yes, World.tile[230, 270].block);
					Assert.Equal(lines, World.numLine);
					Assert.Contains(World.line, l => l != null && l.active && l.type == LineType.Log && l.point1 == new Vector2(14000, 17000) && l.point2 == new Vector2(14500, 17100));
					for (int y = 0; y < World.height; y++)
						for (int x = 0; x < World.width; x++)
							if (x != 230 || y != 270)
								Assert.Equal(before[x, y], Describe(World.tile[x, y]));
				}
				finally
				{
					File.WriteAllBytes(file, shipped);
					World.LoadLevel();
				}
			});
		}

		[Fact]
		public void MenuRowToggleSwitchesThatRowsChannel()
		{
			game.StartPlay();
			game.Quiet();
			game.Run(() =>
			{
				Tile tile = World.tile[230, 270];
				MapBlock block = tile.block;
				TileBorder border = tile.border;
				try
				{
					for (int i = 0; i < Editor.paintActive.Length; i++)
						Editor.paintActive[i] = false;
					Editor.paintActive[1] = Editor.paintActive[2] = true;
					Editor.first = false;
					Editor.menuActive = true;
					Editor.selection = 1;
					GameFixture.Hold();
					World.player.lastGamePadState = new GamePadState();
					World.player.gamePadState = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.Y);
					// With selection 1 and Y newly pressed (the last pad state is empty), the menu
					// row turns channel 1 off.
					Editor.Update(World.player);
					Assert.False(Editor.paintActive[1]);

					Editor.paintBorder = TileBorder.ShadeBlack;
					Editor.paintBlock = MapBlock.Yes;
					Editor.PaintTile(230, 270);
					// With channel 1 off, the border paint is not applied, while the block paint
					// on channel 2 still is.
					Assert.Equal(border, tile.border);
					Assert.Equal(MapBlock.Yes, tile.block);
				}
				finally
				{
					Editor.menuActive = false;
					World.player.gamePadState = new GamePadState();
					tile.block = block;
					tile.border = border;
				}
			});
		}

		static int Describe(Tile tile)
		{
			return HashCode.Combine(tile.block, Tex.GetTextureIndex(tile.texture), tile.breakable, tile.border, tile.item, tile.terrain);
		}
	}
}
