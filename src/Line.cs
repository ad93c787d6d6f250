/*
 * Represents one terrain segment between two points and draws it either as editor beams or as
 * repeating decorative sprites chosen by its type. Calc must run after the endpoints change,
 * because the draw methods read the length, direction, normal and rotation it stores. The
 * decorative draws take sprite choices, offsets and tilts from Global.randomPattern by step and
 * line index, so a line keeps the same look from frame to frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Coral
{
	class Line
	{
		public bool active = false;
		public bool draw = false;

		public int index = -1;

		public LineType type = LineType.None;

		public Vector2 point1 = Vector2.Zero;
		public Vector2 point2 = Vector2.Zero;
		public Vector2 diff = Vector2.Zero;
		public Vector2 diffNormal = Vector2.Zero;
		public Vector2 normal = Vector2.Zero;
        public float length = 0;
		public float rotation = 0;

		public void Draw()
		{
			// Outside the editor, or when line display is on, only the typed decoration is drawn,
			// and types without a case draw nothing.
			if (!Global.editorMode || Editor.showLines)
			{
				switch (type)
				{
					case LineType.Log:
						DrawLog();
						break;
					case LineType.Grass:
						DrawGrass(Tex.grass);
						break;
					case LineType.GrassBlue:
						DrawGrass(Tex.grassBlue);
						break;
					case LineType.DirtWall:
						DrawStalag();
						break;
						
			
					default:
						break;
				}

				return;
			}

			int c;

			Vector2 drawPos = point1;

			float i;
			Color color = Color.White;

			bool drawNormal = false;

			// The editor view places a beam every 16 pixels, cyan at both ends, with two lime
			// markers along the normal at the midpoint showing which way the normal faces.
			for (i = 0; i <= length; i += 16)
			{
				if (i == 0 || i + 16 > length)
					color = Color.Cyan;
				else
					color = Color.White;

				if ((Global.editorMode == true) && (i >= length / 2) && (!drawNormal))
				{
					drawNormal = true;
					Vector2 rotateDrawPos = drawPos;
					for (c = 0; c < 2; c++)
					{
						rotateDrawPos += normal * 16;
						Global.spriteBatch.Draw(Tex.beam, new Rectangle((int)rotateDrawPos.X, (int)rotateDrawPos.Y, 32, 32), null, Color.Lime, 0, new Vector2(16f, 16f), SpriteEffects.None, 0.0f);
					}
				}

				Global.spriteBatch.Draw(Tex.beam, new Rectangle((int)drawPos.X, (int)drawPos.Y, 32, 32), null, color, 0, new Vector2(16f, 16f), SpriteEffects.None, 0.0f);
				drawPos += diffNormal * 16;

			}
		}

		public void DrawLog()
		{
			// r is the number of log joints about 40 pixels apart: length 100 gives 4 joints 33.3
			// pixels apart, each but the last with a filler piece at the midpoint toward the next.
			int r = (int)(((length + 20) / 40) + 1);

			int i;

			Vector2 drawPos = point1;

			Vector2 rotateDrawPos;

			Color color = World.worldColor;

			int seg = 0;
			float distance = length / (r - 1);

			for (i = 0; i < r; i++)
			{
				if (i != r - 1)
				{
					rotateDrawPos = drawPos + diffNormal * distance / 2 - (normal * 8);
					Global.spriteBatch.Draw(Tex.log, new Rectangle((int)rotateDrawPos.X, (int)rotateDrawPos.Y, 24, 24), new Rectangle(128, 0, 32, 32), color, 0, new Vector2(16f, 16f), SpriteEffects.None, 0.0f);
				}

				// One of four log sprites is taken from the pattern, so the choice stays fixed per
				// joint and line.
				seg = Global.randomPattern[i % 31, index % 32] % 4;

				seg = (seg+1)%4;

				rotateDrawPos = drawPos - (normal * 8);
				Global.spriteBatch.Draw(Tex.log, new Rectangle((int)rotateDrawPos.X, (int)rotateDrawPos.Y, 32, 32), new Rectangle(32 * (seg), 0, 32, 32), color, 0, new Vector2(16f, 16f), SpriteEffects.None, 0.0f);

				
				drawPos += diffNormal * distance;

			}
		}

		public void DrawGrass(Texture2D atexture)
		{
			// Length 96 gives 3 tufts 48 pixels apart.
			int r = (int)(((length + 24) / 48) + 1);

			int i, image;

			Vector2 drawPos = point1;

			Vector2 rotateDrawPos;

			Color color = World.worldColor;

			int seg = 0;
			float distance = length / (r - 1);

			for (i = 0; i < r; i++)
			{
				image = Global.randomPattern[i % 32, index % 32];

				// Tilt of -15..14 degrees; it depends only on i, so every line shares the same
				// tilt sequence.
				float rot = (Global.randomPattern[i % 32, 0] % 30) - 15;

				// Remainder 4 maps to column 0, so column 0 is chosen more often than the others.
				seg = image % 5;
				if (seg > 3)
					seg = 0;

				rotateDrawPos = drawPos - (normal * (16 + image % 16));
				// Tufts sit 16..31 pixels opposite the normal, and the angle 90 - rotation leaves
				// them unrotated on a line whose normal angle is 90.
				Global.spriteBatch.Draw(atexture, new Rectangle((int)rotateDrawPos.X, (int)rotateDrawPos.Y, 128, 128), new Rectangle(128 * (seg), 0, 128, 128), color, (90-rotation + rot) * (float)Math.PI / 180f, new Vector2(55, 80), (image % 2 == 0) ? SpriteEffects.None : SpriteEffects.FlipHorizontally , 0.0f);

				drawPos += diffNormal * distance;

			}
		}

		public void DrawStalag()
		{
			int r = (int)(((length + 32) / 64) + 1);

			int i, x, y, image;

			Vector2 drawPos = point1;

			Vector2 rotateDrawPos;

			Color color = World.worldColor;

			float distance = length / (r-1);

			for (i = 0; i < r; i++)
			{
				image = (Global.randomPattern[i % 32, index % 32] % 16);

				float rot = (Global.randomPattern[i % 32, 0] % 30) - 15;

				// The value 0..15 selects a cell in a 4 by 4 grid of 128-pixel cells, drawn at 160
				// pixels and set back that many pixels opposite the normal.
				x = image % 4;
				y = image / 4;

				rotateDrawPos = drawPos - (normal * (image % 16));
				Global.spriteBatch.Draw(Tex.stalag, new Rectangle((int)rotateDrawPos.X, (int)rotateDrawPos.Y, 160, 160), new Rectangle(128 * x, 128 * y, 128, 128), color, (-rotation + rot) * (float)Math.PI / 180f, new Vector2(64, 64), SpriteEffects.None, 0.0f);

				drawPos += diffNormal * distance;

			}
		}

		public void Update()
		{
			
		}

		public void Calc()
		{
			// A line from (0, 0) to (10, 0) gets length 10, diffNormal (1, 0), normal (0, -1), the
			// same turn as RotatePoint90, and rotation 90.
			diff = point2 - point1;

            length = diff.Length();

			diffNormal = diff;
			diffNormal.Normalize();

			normal.X = diff.Y;
			normal.Y = -diff.X;
			normal.Normalize();

            rotation = Global.FastArcTan(normal);

		}

		/// <summary>
		/// Returns a bit mask by exact vector equality: 1 when another active line shares point1, 2
		/// for point2, 3 for both; the self-skip compares the loop slot with index, so index must
		/// match this line's slot in World.line.
		/// </summary>
		public int AttachedPoints()
		{
			int i;

			int value = 0;
			
			for (i = 0; i < World.numLine; i++)
			{
				Line line = World.line[i];

				if (line.active)
				{
					if (i != index)
					{
						if (line.point1 == point1 || line.point2 == point1)
						{
							value |= 1;
						}
						
						if (line.point1 == point2 || line.point2 == point2)
						{
							value |= 2;
						}
					}
				}
			}

			return value;
		}
		
	}
}
