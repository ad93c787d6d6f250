/*
 * Models one jointed piece of a body: it hangs from body.anchor or from another part's end
 * position, turns toward seekRotation with eased velocity, and draws its texture pivoted at the
 * joint. Init must run once after texture, anchorBasePos and massBasePos are set, since it derives
 * the arm length from them. Update mirrors the angle when the body is flipped and sets position to
 * the far end, which child parts read as their anchor, so a parent updated first gives its
 * children the current frame's position.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace Coral
{
	class Part
	{
		public int index = -1;

		public Vector2 position = Vector2.Zero;

		public bool first = true;

		public float scale = 1f;

		public Body body;

		public int renderPass;

		public Texture2D texture;

		public int width;

		public int height;

		/// <summary>
		/// -1 anchors to body.anchor; any other value is a slot in body.part.
		/// </summary>
		public int anchorTo = -1;

		public Vector2 anchorPosition = Vector2.Zero;

		public Vector2 anchorBasePos = Vector2.Zero;

		public Vector2 massBasePos = Vector2.Zero;

		public Vector2 lengthVector = Vector2.Zero;

		public float defaultLength = 0f;

		public float rotation = 0f;

		public float rotationSpeed = 1f;

        public float rotationVelocity = 0f;

		/// <summary>
		/// -1 means no target, and Update then stops easing rotation.
		/// </summary>
		public float seekRotation = -1f;

		public float rotationBound = 90f;

		public float angleOffset = 0f;

		public float realRotation = 0f;

		public float showRotation = 0f;

		public void Init()
		{
			lengthVector = anchorBasePos - massBasePos;
			defaultLength = lengthVector.Length();
			lengthVector /= defaultLength;
			width = texture.Width;
			height = texture.Height;

			//calculate angle on point
			angleOffset = Global.FastArcTan(-lengthVector);
		}


		public void Draw()
		{
			Vector2 drawPosition = anchorPosition;

			if (Global.body)
			{

                Color color = World.player.GetFreezeColor(World.player.tail.segment[1].frost);
					// The texture pivots at anchorBasePos in texture pixels, and the angle is
					// negated because sprite rotation runs clockwise on a Y-down screen while part
					// angles run counterclockwise.
					Global.spriteBatch.Draw(texture, new Rectangle((int)drawPosition.X, (int)drawPosition.Y, (int)(width * scale), (int)(height * scale)), null, color, -(showRotation) * (float)Math.PI / 180f, anchorBasePos, body.flip ? SpriteEffects.FlipVertically : SpriteEffects.None, 0.00f);
				}
			else
			{
                Global.spriteBatch.Draw(Tex.sphereGray, new Rectangle((int)position.X, (int)position.Y, 64, 64), new Rectangle(0, 0, 64, 64), new Color(128, 0, 0, 128), 0, new Vector2(32, 32), SpriteEffects.None, 0.0f);
			}
		}

		public void DrawDebug()
		{
			Global.spriteBatch.Draw(Tex.beam, new Rectangle((int)anchorPosition.X, (int)anchorPosition.Y, 16, 16), null, Color.Red, 0, new Vector2(16, 16), SpriteEffects.None, 0.0f);
			Global.spriteBatch.Draw(Tex.beam, new Rectangle((int)position.X, (int)position.Y, 16, 16), null, Color.White, 0, new Vector2(16, 16), SpriteEffects.None, 0.0f);
				
		}

		public void Update()
		{

				// The first update snaps straight to the target instead of easing from 0.
				if (first)
					rotation = seekRotation;

				SetAnchorPosition();

				float useRotation = rotation;
 
				if (body.flip)
				{

					// Relative to the axis baseRotation + 90 both branches map r to 360 - r, so
					// with baseRotation 0 a rotation of 120 becomes 420.
					useRotation -= body.baseRotation + 90f;
					if (useRotation < 0) useRotation += 360;
					if (useRotation >= 360) useRotation -= 360;

					//mirror our circle
					if (useRotation < 180)
						useRotation = 180 + (180 - useRotation);
					else
						useRotation = 180 - (useRotation - 180);

					useRotation += body.baseRotation + 90f;
				}

				float baseRot = body.baseRotation;

				if (body.flip)
					baseRot = -baseRot;

				showRotation = (useRotation + baseRot);

				realRotation = useRotation + baseRot;

				// Part 0 extends the opposite way from its angle.
				if (index == 0)
					realRotation += 180;

				// Adding 360 before the modulo keeps the index non-negative for angles down to
				// -360; 420 reads entry 60.
				position = anchorPosition + Global.angleLookup[(int)(realRotation + 360) % 360] * defaultLength * scale;

				if (seekRotation != -1)
                    rotation = Global.SeekRotationNatural(rotation, ref rotationVelocity, seekRotation, rotationSpeed);

				first = false;
			

		}

		public void SetAnchorPosition()
		{
			if (anchorTo == -1)
				anchorPosition = body.anchor;
			else
				anchorPosition = body.part[anchorTo].position;
		}
	}
}
