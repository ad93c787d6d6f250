/*
 * Resolves collisions on a tile grid for points and circles, and also handles circle pairs and
 * distance constraints between points. Callers pass positions and velocities by ref. Each routine
 * pushes the object out of whatever it overlaps and adjusts velocity, or a previous position, to
 * apply bounce. Tile tests read World's tile array and line list: a tile may be square, a round
 * Post, a Corner with rounded quadrants or a diagonal Bevel, and lines are found through each
 * tile's lookup slots. Results beyond the return value land in the shared static fields, so read
 * them right after the call that set them.
 */
using System;
using Microsoft.Xna.Framework;

namespace Coral {
    static class Collision {
        /// <summary>
        /// Position of the last blocked step in PointCollision, recorded before the step is undone,
        /// so it lies inside the blocking tile.
        /// </summary>
        public static Vector2 impactPosition;
        /// <summary>
        /// Unit direction of the latest contact. Bevel handling assigns it the diagonal's normal
        /// before testing, so it can change even when no contact is found.
        /// </summary>
        public static Vector2 surfNormal;
        /// <summary>
        /// Overlap depth of the last CircleCollision contact; that method resets it to zero on
        /// entry.
        /// </summary>
        public static float penetration;
        /// <summary>
        /// Grid column and row of the last tile hit by CircleCollision or PointCollisionAdvanced;
        /// CircleCollision resets both to -1 on entry, so -1 after that call means no tile was hit.
        /// </summary>
        public static int xCollision;
        public static int yCollision;
        /// <summary>
        /// Scratch tile reused by PointCollisionAdvanced for positions outside the map; its block
        /// value is rewritten on each such call, so it holds no lasting state.
        /// </summary>
        public static Tile tempTile;

        // on init...
        static Collision() {
            // Default normal points up, (0, -1), matching the "above" side used below, where
            // smaller Y is higher.
            surfNormal = new Vector2(0.0f, -1.0f);
            penetration = 0.0f;
            xCollision = -1;
            yCollision = -1;
            tempTile = new Tile();
            impactPosition = new Vector2(0);
        }

        // calculations...
        public static bool CircleToCircleCollision(ref Vector2 position1, float radius1, ref Vector2 position2, float radius2, float ratio) {
            // if the two points are on top of each other, move them apart
            if (position1 == position2) {
                // Coincident centres give a zero difference with no direction, so nudging them 0.5
                // apart on X makes the normal (1, 0).
                position1.X -= 0.5f;
                position2.X += 0.5f;
            }

            Vector2 difference = position2 - position1;
            // Compared squared against the squared radius sum so the miss path needs no square
            // root; circles exactly touching count as no collision.
            float distanceSquared = difference.X * difference.X + difference.Y * difference.Y;
            float combinedRadii = radius1 + radius2;
            combinedRadii *= combinedRadii;

            // if no collision
            if (distanceSquared >= combinedRadii) {
                return false;
            }

            // if colliding, set the penertration and surface normal
            float distance = difference.Length();
            // The normal runs from the first circle toward the second.
            surfNormal = difference;
            if (distance != 0.0f) { // do the /= operator manually
                surfNormal.X = surfNormal.X / distance;
                surfNormal.Y = surfNormal.Y / distance;
            }
            // Overlap depth; for example radii 10 and 10 with centres 15 apart give 5.
            float penetration = ((radius1 + radius2) - distance);

            // move both by the collision amount
            position1 -= surfNormal * penetration * (1.0f - ratio);
            // The ratio splits the push: the first circle moves back by (1 - ratio) of the overlap
            // and the second forward by ratio. In the radii 10 example with ratio 0.5 each moves
            // 2.5 and the gap becomes 20; ratio 0 leaves the second circle fixed.
            position2 += surfNormal * penetration * ratio;
            return true;
        }

        /// <summary>
        /// Resolves overlap like CircleToCircleCollision, then treats position minus oldPosition as
        /// each circle's velocity and exchanges their velocity components along the contact axis,
        /// scaled by bounce.
        /// </summary>
        public static bool CircleToCircleCollisionBounce(ref Vector2 position1, ref Vector2 oldPosition1, float radius1, ref Vector2 position2, ref Vector2 oldPosition2, float radius2, float ratio, float bounce) {
            Vector2 tempPosition1 = position1;
            Vector2 tempPosition2 = position2;
            bool collided = CircleToCircleCollision(ref position1, radius1, ref position2, radius2, ratio);
            if (!collided) {
                return false;
            }
            Vector2 moveVector1 = position1 - tempPosition1;
            Vector2 moveVector2 = position2 - tempPosition2;
            // Shifting the old positions by the same push keeps the push itself from counting as
            // new velocity.
            oldPosition1 += moveVector1;
            oldPosition2 += moveVector2;
            Vector2 v1 = position1 - oldPosition1;
            Vector2 v2 = position2 - oldPosition2;
            // The two pushes point opposite ways, so their difference gives the axis even when
            // one circle is not pushed (ratio 0 or 1).
            moveVector1 -= moveVector2;
            moveVector1.Normalize();
            // d1 and d2 are each circle's speed along the contact axis.
            float d1 = Vector2.Dot(moveVector1, v1);
            float d2 = Vector2.Dot(moveVector1, v2);
            // The first circle's axial velocity changes by -(d1 - d2) * bounce and the second's by
            // +(d1 - d2) * bounce. With bounce 1, d1 = 3 and d2 = -1, the first ends at -1 and the
            // second at 3, a full swap; bounce 0 leaves both unchanged.
            oldPosition1 += moveVector1 * d1 * bounce;
            oldPosition1 -= moveVector1 * d2 * bounce;
            oldPosition2 += moveVector1 * d2 * bounce;
            oldPosition2 -= moveVector1 * d1 * bounce;
            return collided;
        }

        // return true if a collision occurred
        public static bool PointCollision(ref Vector2 position, ref Vector2 velocity, float bounce = 0.5f) {
            // Moves along X and then Y separately, so a blocked axis can be undone without losing
            // the motion along the other, letting a point slide along a wall.
            bool collision = false;

            // position + velocity is the way it want to move
            position.X += velocity.X * Global.moveAmount;
            // On a block the X step is undone and velocity.X is reversed and scaled, e.g. 10 with
            // bounce 0.5 becomes -5; impactPosition keeps the blocked spot from before the undo.
            if (IsPointBlocked(position)) {
                impactPosition = position;
                position.X -= velocity.X * Global.moveAmount;
                velocity.X = velocity.X * -bounce;
                collision = true;
            }

            // The Y step starts from the X result, so a point stopped on X can still move on Y.
            position.Y += velocity.Y * Global.moveAmount;
            if (IsPointBlocked(position)) {
                impactPosition = position;
                position.Y -= velocity.Y * Global.moveAmount;
                velocity.Y = velocity.Y * -bounce;
                collision = true;
            }

            return collision;
        }

        /// <summary>
        /// Keeps a point outside a solid circle centred at point: a point strictly inside is moved
        /// onto the rim along the line from the centre and loses bounce times its velocity
        /// component along that line.
        /// </summary>
        public static bool PointCollisionCircle(ref Vector2 position, ref Vector2 velocity, Vector2 point, float radius, float bounce) {
            // get vector to point
            Vector2 toPoint = position - point;
            float distanceSquared = toPoint.LengthSquared();
            if (distanceSquared > radius * radius) {
                return false;
            }

            // re-position!

            // normalize!
            float distance = toPoint.Length();
            // The squared test lets a point exactly on the rim through; this strict check sends it
            // back as no collision.
            if (distance >= radius) {
                return false;
            }
            toPoint /= distance;

            position = point + toPoint * radius;

            // validate velocity!
            float velocityDot = Vector2.Dot(velocity, toPoint);
            // velocityDot is velocity along the outward normal. Adding -velocityDot * bounce along
            // it cancels that component when bounce is 1 and mirrors it when bounce is 2, e.g. dot
            // -4 with bounce 1 becomes 0.
            velocity += toPoint * -velocityDot * bounce;

            return true;
        }

        /// <summary>
        /// Single-tile point test. It finds the tile under position and runs line checks. For a
        /// solid tile it then pushes the point out by the tile's shape: a Bevel diagonal, a round
        /// Post or Corner quadrant, or a square edge chosen from oldPosition.
        /// </summary>
        public static bool PointCollisionAdvanced(ref Vector2 position, Vector2 oldPosition, ref Vector2 velocity, float bounce) {
            bool collision = false;

            // get current tiles...
            Tile tile;
            int checkX = (int)position.X;
            int checkY = (int)position.Y;
            int tileX = checkX / World.tileSize;
            int tileY = checkY / World.tileSize;
            // Integer division truncates toward zero, so a coordinate such as -0.5 lands in tile
            // 0; decrementing moves it to tile -1.
            if (position.X < 0) {
                tileX--;
            }
            if (position.Y < 0) {
                tileY--;
            }
            tile = World.GetTile(tileX, tileY);
            if (tile == null) {
                // Off-map positions below the map or past the left or right edge become solid.
                // Positions above the map are open sky.
                tile = tempTile;
                if (tileY >= World.height) {
                    tile.block = MapBlock.Yes;
                } else if (tileX < 0) {
                    tile.block = MapBlock.Yes;
                } else if (tileX >= World.width) {
                    tile.block = MapBlock.Yes;
                } else {
                    tile.block = MapBlock.No;
                }
            }

            // check lines for collision...
            if (PointCollisionLines(ref position, ref velocity, bounce)) {
                collision = true;
            }

            // no tile collision?
            if (tile.block == MapBlock.No) {
                // Open, vision-only and broken tiles do not stop a point, but any line hit found
                // above is still reported.
                return collision;
            }

            // no tile collision at all?
            if (tile.block == MapBlock.VisionOnly) {
                return collision;
            }
            if (tile.broken) {
                return collision;
            }

            // setup x and y tile edges...
            float x1 = tileX * World.tileSize;
            float y1 = tileY * World.tileSize;

            // check corner or bevel?
            bool corner = (tile.block == MapBlock.Post);
            if (tile.block == MapBlock.Corner) {
                if (tile.roundUL && checkX < x1 + 32.0f && checkY < y1 + 32.0f) {
                    corner = true;
                }
                if (tile.roundUR && checkX > x1 + 32.0f && checkY < y1 + 32.0f) {
                    corner = true;
                }
                if (tile.roundBL && checkX < x1 + 32.0f && checkY > y1 + 32.0f) {
                    corner = true;
                }
                if (tile.roundBR && checkX > x1 + 32.0f && checkY > y1 + 32.0f) {
                    corner = true;
                }
            }

            // A Bevel is solid on one side of a diagonal. The round flags pick which diagonal and
            // its outward normal, checked in the order UL, UR, BR, BL, so a later set flag
            // overrides an earlier one. The -1 sentinel means no flag was set, and the bevel then
            // reports only the line result.
            if (tile.block == MapBlock.Bevel) {
                Vector2 triPoint = new Vector2(-1.0f, -1.0f);
                Vector2 tri2Point = new Vector2(-1.0f, -1.0f);
                surfNormal = new Vector2(-1.0f, -1.0f);
                if (tile.roundUL) {
                    triPoint = new Vector2(x1, y1 + World.tileSize);
                    tri2Point = new Vector2(x1 + World.tileSize, y1);
                    surfNormal = new Vector2(-0.7071068f, -0.7071068f);
                }
                if (tile.roundUR) {
                    triPoint = new Vector2(x1, y1);
                    tri2Point = new Vector2(x1 + World.tileSize, y1 + World.tileSize);
                    surfNormal = new Vector2(0.7071068f, -0.7071068f);
                }
                if (tile.roundBR) {
                    triPoint = new Vector2(x1 + World.tileSize, y1);
                    tri2Point = new Vector2(x1, y1 + World.tileSize);
                    surfNormal = new Vector2(0.7071068f, 0.7071068f);
                }
                if (tile.roundBL) {
                    triPoint = new Vector2(x1 + World.tileSize, y1 + World.tileSize);
                    tri2Point = new Vector2(x1, y1);
                    surfNormal = new Vector2(-0.7071068f, 0.7071068f);
                }
                if (triPoint.X != -1.0f) {
                    // The diagonal is tested against the point's intended move like any map line,
                    // so it depends on velocity rather than on current overlap.
                    if (PointCollisionLine(ref position, ref velocity, bounce, triPoint, tri2Point, surfNormal)) {
                        collision = true;
                        xCollision = tileX;
                        yCollision = tileY;
                    }
                }
                // Bevel tiles never reach the square edge handling, even when the move does not
                // cross the diagonal.
                return collision;
            }

            // correct against the corner?
            if (corner) {
                Vector2 cornerCenter = new Vector2(x1 + 32.0f, y1 + 32.0f);
                Vector2 toCorner = position - cornerCenter;
                float distance = toCorner.Length();
                // Inside the disc, the point is placed on the rim along its outward direction, and
                // velocity loses bounce times its component along that direction.
                if (distance < 32.0f) {
                    surfNormal = toCorner / distance;
                    position = cornerCenter + surfNormal * 32.0f;
                    float velocityDot = Vector2.Dot(velocity, surfNormal);
                    velocity += surfNormal * -velocityDot * bounce;
                    xCollision = tileX;
                    yCollision = tileY;
                    collision = true;
                }
                return collision;
            }

            // correct edge based on oldPosition
            if (oldPosition.Y < y1) {           // above
                position.Y = oldPosition.Y;
                velocity.Y -= velocity.Y * bounce;
                surfNormal = new Vector2(0.0f, -1.0f);
                xCollision = tileX;
                yCollision = tileY;
                collision = true;
            } else if (oldPosition.Y >= y1 + World.tileSize) {               // below
                position.Y = oldPosition.Y;
                velocity.Y -= velocity.Y * bounce;
                surfNormal = new Vector2(0.0f, 1.0f);
                xCollision = tileX;
                yCollision = tileY;
                collision = true;
            } else if (oldPosition.X < x1) {        // left
                position.X = oldPosition.X;
                velocity.X -= velocity.X * bounce;
                surfNormal = new Vector2(-1.0f, 0.0f);
                xCollision = tileX;
                yCollision = tileY;
                collision = true;
            } else if (oldPosition.X >= x1 + World.tileSize) {               // right
                position.X = oldPosition.X;
                velocity.X -= velocity.X * bounce;
                surfNormal = new Vector2(1.0f, 0.0f);
                xCollision = tileX;
                yCollision = tileY;
                collision = true;
            }

            return collision;
        }

        // various helpers...
        public static bool IsTileCollision(int x, int y) {
            // edges fail
            if (x < 0 || y < 0 || x >= World.width || y >= World.height) {
                // Anything outside the map counts as solid, so callers can probe neighbours
                // without their own bounds checks.
                return true;
            }
            // Reads the tile's stored blocked field rather than calling IsBlocked.
            if (World.tile[x, y].blocked) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same as IsTileCollision, except that in-map Bevel tiles count as open whatever their
        /// blocked field says.
        /// </summary>
        public static bool IsTileCollisionNoBevel(int x, int y) {
            // edges fail
            if (x < 0 || y < 0 || x >= World.width || y >= World.height) {
                return true;
            }
            if (World.tile[x, y].block == MapBlock.Bevel) {
                return false;
            }
            if (World.tile[x, y].blocked) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tests one pixel against the grid: coordinates below zero or past the map are solid, and
        /// a Post is solid only within its central disc. Other tiles use their blocked field, with
        /// no shape handling for Corner or Bevel.
        /// </summary>
        public static bool IsPointBlocked(Vector2 point) {
            // make sure it's on... 
            if (point.X < 0.0f || point.Y < 0.0f) {
                return true;
            }
            int checkX = (int)point.X;
            int checkY = (int)point.Y;
            int checkTileX = checkX / World.tileSize;
            int checkTileY = checkY / World.tileSize;
            if (checkTileX < 0 || checkTileY < 0) {
                return true;
            }
            if (checkTileX >= World.width || checkTileY >= World.height) {
                return true;
            }

            // post collision?
            if (World.tile[checkTileX, checkTileY].block == MapBlock.Post) {
                int checkMidTileX = (checkTileX * World.tileSize) + 32;
                int checkMidTileY = (checkTileY * World.tileSize) + 32;
                int distanceX = checkX - checkMidTileX;
                int distanceY = checkY - checkMidTileY;
                // 1024 is 32 squared: a post is a solid 32-pixel-radius disc centred in its tile.
                // Points outside the disc are open.
                if (((distanceX * distanceX) + (distanceY * distanceY)) < 1024) {
                    return true;
                }
                return false;
            }

            // normal tile collision?
            return World.tile[checkTileX, checkTileY].blocked;
        }

        //
        // functions to move circles along the grid
        //
        public static bool CircleCollision(ref Vector2 position, float radius, int radiusInt, Segment processSegment) {
            // Pushes a circle out of every solid tile its bounding box touches, then out of nearby
            // lines. Each tile gets one kind of response: a disc for Posts and rounded Corner
            // quadrants, the diagonal for Bevels, a face when the centre is beside the tile, or
            // else its outer corners. processSegment, when not null, is told the grid coordinates
            // of every tile hit.
            int checkX, checkY, tileX, tileY;
            bool collision = false;
            bool corner;
            Vector2 triPoint, tri2Point;
            Tile tile;
            // The shared results are reset, so -1 and zero afterwards mean no tile contact in this
            // call.
            xCollision = -1;
            yCollision = -1;
            penetration = 0.0f;
            // The tile tests use this integer centre, taken once at the start; pushes from earlier
            // tiles move position but not these values.
            int checkCircleX = (int)position.X;
            int checkCircleY = (int)position.Y;

            // handle negative numbers
            int minX = (int)(position.X - radius) / World.tileSize;
            int minY = (int)(position.Y - radius) / World.tileSize;
            int maxX = (int)(position.X + radius) / World.tileSize;
            int maxY = (int)(position.Y + radius) / World.tileSize;
            if (position.X - radius < 0.0f) {
                minX--;
            }
            if (position.Y - radius < 0.0f) {
                minY--;
            }
            if (position.X + radius < 0.0f) {
                maxX--;
            }
            if (position.Y + radius < 0.0f) {
                maxY--;
            }

            // look at each tile involved
            for (checkY = minY; checkY <= maxY; checkY++) {
                for (checkX = minX; checkX <= maxX; checkX++) {
                    // IsTileCollision also reports off-map tiles as solid, so they enter the loop
                    // with tile set to null and are handled as plain squares.
                    if (!IsTileCollision(checkX, checkY)) {
                        continue;
                    }

                    // get tile
                    if (checkX >= 0 && checkY >= 0 && checkX < World.width && checkY < World.height) {
                        tile = World.tile[checkX, checkY];
                    } else {
                        tile = null;
                    }

                    tileX = checkX * World.tileSize;
                    tileY = checkY * World.tileSize;

                    corner = false;
                    if (tile != null) {
                        if (tile.block == MapBlock.Corner) {
                            if (tile.roundUL && checkCircleX < tileX + 32 && checkCircleY < tileY + 32) {
                                corner = true;
                            }
                            if (tile.roundUR && checkCircleX > tileX + 32 && checkCircleY < tileY + 32) {
                                corner = true;
                            }
                            if (tile.roundBL && checkCircleX < tileX + 32 && checkCircleY > tileY + 32) {
                                corner = true;
                            }
                            if (tile.roundBR && checkCircleX > tileX + 32 && checkCircleY > tileY + 32) {
                                corner = true;
                            }
                        }

                        // post collision
                        if (tile.block == MapBlock.Post || corner) {
                            // tileX and tileY now hold the tile's centre, 32 pixels in from its
                            // corner.
                            tileX = (checkX * World.tileSize) + 32;
                            tileY = (checkY * World.tileSize) + 32;
                            Vector2 collisionPoint = new Vector2(checkCircleX - tileX, checkCircleY - tileY);

                            // normalize collisionPoint
                            float mag = collisionPoint.Length();
                            if (mag != 0) {
                                collisionPoint.X /= mag;
                                collisionPoint.Y /= mag;
                            }

                            // check if a collision occurred
                            if (mag < (radius + 32)) {
                                surfNormal = collisionPoint;
                                penetration = (radius + 32 - mag);
                                position += collisionPoint * penetration;
                                collision = true;	// collision!
                                xCollision = checkX;
                                yCollision = checkY;
                                if (processSegment != null) {
                                    processSegment.ProcessTileCollision(checkX, checkY);
                                }
                            }
                            continue;
                        }

                        // handle triangle collision
                        if (tile.block == MapBlock.Bevel) {
                            triPoint = new Vector2((-1.0f), (-1.0f));
                            tri2Point = new Vector2((-1.0f), (-1.0f));
                            surfNormal = new Vector2((-1.0f), (-1.0f));
                            if (tile.roundUL) {
                                triPoint = new Vector2((tileX), (tileY + World.tileSize));
                                tri2Point = new Vector2((tileX + World.tileSize), (tileY));
                                surfNormal = new Vector2((-0.7071068f), (-0.7071068f));
                            }
                            if (tile.roundUR) {
                                triPoint = new Vector2((tileX), (tileY));
                                tri2Point = new Vector2((tileX + World.tileSize), (tileY + World.tileSize));
                                surfNormal = new Vector2((0.7071068f), (-0.7071068f));
                            }
                            if (tile.roundBR) {
                                triPoint = new Vector2((tileX + World.tileSize), (tileY));
                                tri2Point = new Vector2((tileX), (tileY + World.tileSize));
                                surfNormal = new Vector2((0.7071068f), (0.7071068f));
                            }
                            if (tile.roundBL) {
                                triPoint = new Vector2((tileX + World.tileSize), (tileY + World.tileSize));
                                tri2Point = new Vector2((tileX), (tileY));
                                surfNormal = new Vector2((-0.7071068f), (0.7071068f));
                            }
                            // A Bevel with no round flag has no diagonal and, because of the
                            // continue below, produces no collision at all.
                            if (triPoint.X != -1.0f) {
                                if (CircleCollisionLine(ref position, radius, triPoint, tri2Point, surfNormal)) {
                                    collision = true;
                                    xCollision = checkX;
                                    yCollision = checkY;
                                    if (processSegment != null) {
                                        processSegment.ProcessTileCollision(checkX, checkY);
                                    }
                                }
                            }
                            continue;
                        }
                    }

                    // left collision
                    if (checkCircleX < tileX && checkCircleX >= tileX - radiusInt && checkCircleY >= tileY && checkCircleY < tileY + World.tileSize) {
                        penetration = position.X - tileX;
                        position.X = tileX - radiusInt;
                        collision = true;
                        surfNormal = new Vector2((-1.0f), 0.0f);
                        xCollision = checkX;
                        yCollision = checkY;
                        if (processSegment != null) {
                            processSegment.ProcessTileCollision(checkX, checkY);
                        }
                        continue;
                    }

                    // right collision
                    if (checkCircleX > tileX + World.tileSize && checkCircleX <= tileX + World.tileSize + radiusInt && checkCircleY >= tileY && checkCircleY < tileY + World.tileSize) {
                        penetration = tileX + World.tileSize - position.X;
                        position.X = tileX + World.tileSize + radiusInt;
                        collision = true;
                        surfNormal = new Vector2(1.0f, 0.0f);
                        xCollision = checkX;
                        yCollision = checkY;
                        if (processSegment != null) {
                            processSegment.ProcessTileCollision(checkX, checkY);
                        }
                        continue;
                    }

                    // top collision
                    if (checkCircleY < tileY && checkCircleY >= tileY - radiusInt && checkCircleX >= tileX && checkCircleX < tileX + World.tileSize) {
                        penetration = position.Y - tileY;
                        position.Y = tileY - radiusInt;
                        collision = true;
                        surfNormal = new Vector2(0.0f, (-1.0f));
                        xCollision = checkX;
                        yCollision = checkY;
                        if (processSegment != null) {
                            processSegment.ProcessTileCollision(checkX, checkY);
                        }
                        continue;
                    }

                    // bottom collision
                    if (checkCircleY > tileY + World.tileSize && checkCircleY <= tileY + World.tileSize + radiusInt && checkCircleX >= tileX && checkCircleX < tileX + World.tileSize) {
                        penetration = tileY + World.tileSize - position.Y;
                        position.Y = tileY + World.tileSize + radiusInt;
                        collision = true;
                        surfNormal = new Vector2(0.0f, 1.0f);
                        xCollision = checkX;
                        yCollision = checkY;
                        if (processSegment != null) {
                            processSegment.ProcessTileCollision(checkX, checkY);
                        }
                        continue;
                    }

                    // hit a corner!

                    // try all four
                    for (int i = 0; i < 4; i++) {
                        if (i == 0) {
                            if (IsTileCollision(checkX - 1, checkY) || IsTileCollision(checkX, checkY - 1)) {
                                continue;
                            }
                            tileX = checkX * World.tileSize;
                            tileY = checkY * World.tileSize;
                        } else if (i == 1) {
                            if (IsTileCollision(checkX + 1, checkY) || IsTileCollision(checkX, checkY - 1)) {
                                continue;
                            }
                            tileX = (checkX * World.tileSize) + World.tileSize;
                            tileY = checkY * World.tileSize;
                        } else if (i == 2) {
                            if (IsTileCollision(checkX - 1, checkY) || IsTileCollision(checkX, checkY + 1)) {
                                continue;
                            }
                            tileX = checkX * World.tileSize;
                            tileY = (checkY * World.tileSize) + World.tileSize;
                        } else if (i == 3) {
                            if (IsTileCollision(checkX + 1, checkY) || IsTileCollision(checkX, checkY + 1)) {
                                continue;
                            }
                            tileX = (checkX * World.tileSize) + World.tileSize;
                            tileY = (checkY * World.tileSize) + World.tileSize;
                        }

                        // tileX and tileY here are the chosen corner's pixel coordinates,
                        // replacing the values used by the face tests.
                        Vector2 collisionPoint = new Vector2(checkCircleX - tileX, checkCircleY - tileY);

                        // normalize collisionPoint
                        float mag = collisionPoint.Length();
                        if (mag != 0) {
                            collisionPoint.X /= mag;
                            collisionPoint.Y /= mag;
                        }

                        // check if a collision occurred
                        if (mag < radius) {
                            surfNormal = collisionPoint;
                            penetration = radius - mag;
                            position += collisionPoint * penetration;
                            collision = true;	// collision!
                            xCollision = checkX;
                            yCollision = checkY;
                            if (processSegment != null) {
                                processSegment.ProcessTileCollision(checkX, checkY);
                            }
                        }
                    }
                }
            }

            // look for collisions with lines
            if (CircleCollisionLines(ref position, radius)) {
                // Lines are checked after all tiles, and a line push is not followed by another
                // tile pass.
                collision = true;
            }

            return collision;
        }

        /// <summary>
        /// Tile collision with bounce for motion stored as position history, where position minus
        /// oldPosition is the velocity. oldPosition is shifted by the push so the push adds no
        /// speed; then the velocity along the push direction becomes -bounce times its value, so d
        /// = -4 into the wall with bounce 0.5 ends at +2.
        /// </summary>
        public static bool CircleCollisionBounce(ref Vector2 position, ref Vector2 oldPosition, float radius, int radiusInt, float bounce) {
            Vector2 oldpos = position;
            bool collision = CircleCollision(ref position, radius, radiusInt, null);
            if (!collision) {
                return false;
            }
            Vector2 moveVector = position - oldpos;
            // A hit with no net movement has no direction to bounce along, so it is reported
            // without changing oldPosition.
            if (moveVector == Vector2.Zero) {
                return true;
            }
            oldPosition += moveVector;
            Vector2 v = position - oldPosition;
            moveVector.Normalize();
            float d = Vector2.Dot(moveVector, v);
            oldPosition += moveVector * d * (1.0f + bounce);
            return true;
        }

        /// <summary>
        /// Tests the circle against the active lines listed in the lookup slots of the tile under
        /// its centre; lines registered only on neighbouring tiles are not seen.
        /// </summary>
        public static bool CircleCollisionLines(ref Vector2 position, float radius) {
            Line line;
            int i;
            bool collision = false;

            // look at any lines they're currently close to...
            int x = ((int)position.X) / World.tileSize;
            int y = ((int)position.Y) / World.tileSize;
            Tile tile = World.GetTile(x, y);
            if (tile == null) {
                return false;
            }
            for (i = 0; i < Tile.maxLineLookup; i++) {
                int lineIdx = tile.GetLineLookup(i);
                // Slots are filled in order, so the first -1 ends the list.
                if (lineIdx == -1) {
                    break;
                }
                line = World.line[lineIdx];
                if (line.active && CircleCollisionLine(ref position, radius, line.point1, line.point2, line.normal)) {
                    collision = true; // Collision!
                }
            }

            return collision;
        }

        /// <summary>
        /// Tests a circle against one segment. A diameter along the line's normal is intersected
        /// with the segment; if they cross, the centre moves directly away from the crossing point
        /// to exactly radius from it. Otherwise both endpoints are tested as points, so the circle
        /// rounds the segment ends.
        /// </summary>
        public static bool CircleCollisionLine(ref Vector2 position, float radius, Vector2 point1, Vector2 point2, Vector2 normal) {
            Vector2 checkPoint, v, result;
            float d, p1;
            bool collision = false;

            // on each edge of circle, check if an intersection occurred
            checkPoint = position + normal * radius;
            Vector2 checkPoint2 = position - normal * radius;
            bool intersection = LineLineIntersect(ref point1, ref point2, ref checkPoint, ref checkPoint2, out result);
            if (intersection) {
                v = position - result;
                p1 = v.Length();
                // A centre exactly on the line has no direction to push along.
                if (p1 > 0.0f) {
                    v /= p1;
                    // d is radius minus the centre's distance to the crossing, e.g. radius 10 at
                    // distance 6 moves 4. The push follows the side the centre is on, not the sign
                    // of normal.
                    d = radius - p1;
                    position += v * d;
                    surfNormal = v;
                    collision = true;
                }
            }

            // collide the ends of lines for smoothness
            if (!collision) {
                for (int i = 0; i < 2; i++) {
                    if (i == 0) {
                        checkPoint = point1;
                    } else {
                        checkPoint = point2;
                    }
                    v = position - checkPoint;
                    // Both endpoints are tested in turn, so a circle touching both is pushed by
                    // each, and the second push starts from the first's result.
                    d = radius - v.Length();
                    if (d > 0.0f) {
                        collision = true;
                        // A centre exactly on an endpoint keeps a zero direction, so both the push
                        // and surfNormal are zero.
                        if (v != Vector2.Zero) {
                            v.Normalize();
                        }
                        surfNormal = v;
                        position += v * d;
                    }
                }
            }

            return collision;
        }

        /// <summary>
        /// Intersects two segments using their direction vectors. d is the 2D cross product of
        /// those directions; it is zero for parallel or collinear segments, which report no hit.
        /// </summary>
        public static bool LineLineIntersect(ref Vector2 start1, ref Vector2 end1, ref Vector2 start2, ref Vector2 end2, out Vector2 result) {
            // store the values for fast access and easy
            // equations-to-code conversion
            float x1 = start1.X, x2 = end1.X, x3 = start2.X, x4 = end2.X;
            float y1 = start1.Y, y2 = end1.Y, y3 = start2.Y, y4 = end2.Y;
            float dx1 = x2 - x1, dy1 = y2 - y1;
            float dx2 = x4 - x3, dy2 = y4 - y3;
            float d = dx2 * dy1 - dy2 * dx1;

            // result must be assigned because it is an out parameter; every miss leaves it at
            // zero.
            result = Vector2.Zero;

            // If d is zero, there is no intersection
            if (d == 0.0f) {
                result = Vector2.Zero;
                return false;
            }

            // Get the positions along both lines
            float t = (dx1 * (y3 - y1) + dy1 * (x1 - x3)) / d;
            float s = (dx2 * (y1 - y3) + dy2 * (x3 - x1)) / -d;

            // Check if the x and y coordinates are within both lines
            if (t >= 0.0f && t <= 1.0f && s >= 0.0f && s <= 1.0f) {
                result.X = x1 + s * (x2 - x1);
                result.Y = y1 + s * (y2 - y1);
                return true;
            }

            result = Vector2.Zero;
            return false;
        }

        //
        // functions to move points along the grid
        //
        public static bool PointCollisionLines(ref Vector2 position, ref Vector2 velocity, float bounce) {
            // Same tile lookup as CircleCollisionLines, but each line is tested against the
            // point's intended move rather than its current position.
            Line line;
            bool collision = false;

            // look at any lines they're currently close to...
            int x = ((int)position.X) / World.tileSize;
            int y = ((int)position.Y) / World.tileSize;
            Tile tile = World.GetTile(x, y);
            if (tile == null) {
                return false;
            }
            // An empty first slot means the tile lists no lines, so the loop is skipped.
            if (tile.lineLookup1 == -1) {
                return false;
            }
            for (int i = 0; i < Tile.maxLineLookup; i++) {
                int lineIdx = tile.GetLineLookup(i);
                if (lineIdx == -1) {
                    break;
                }
                line = World.line[lineIdx];
                if (line.active && PointCollisionLine(ref position, ref velocity, bounce, line.point1, line.point2, line.normal)) {
                    collision = true; // Collision!
                }
            }

            return collision;
        }

        public static bool PointCollisionLine(ref Vector2 position, ref Vector2 velocity, float bounce, Vector2 point1, Vector2 point2, Vector2 normal) {
            // Checks whether the move from position to position + velocity * Global.moveAmount
            // crosses the segment; position is not advanced here, only pulled back on a hit.
            bool collision = false;
            Vector2 lineIntersectPoint;

            // find a point that is where it WANTS to go
            Vector2 start = position;
            Vector2 end = position + (velocity * Global.moveAmount);

            // set end point, move it back to remain "outside" the line
            bool intersect = LineLineIntersect(ref point1, ref point2, ref start, ref end, out lineIntersectPoint);

            if (intersect) {
                collision = true;

                // bounce off the line
                surfNormal = normal;

                Vector2 toIntersect = lineIntersectPoint - start;
                // The point stops 95% of the way to the crossing so it stays on its starting side
                // instead of landing exactly on the line.
                position = start + (toIntersect * 0.95f);
                float velocityDot = -Vector2.Dot(velocity, normal);
                // Removes bounce times the velocity component along normal: bounce 1 cancels that
                // component and bounce 2 mirrors it. The sign follows the given normal, not the
                // side the point came from.
                velocity += normal * velocityDot * bounce;
            }

            return collision;
        }

        //
        // constrain two points together
        //
        public static void ConstrainSinglePoint(ref Vector2 point1, Vector2 point2, float distance) {
            // Moves only point1 along the line to point2 until the two are distance apart, e.g. 10
            // apart with distance 6 moves point1 4 toward point2.
            Vector2 move = point2 - point1;
            float moveLen = move.Length();
            move /= moveLen;
            point1 += move * (moveLen - distance);
        }

        public static void ConstrainPoints(ref Vector2 point1, ref Vector2 point2, float distance, float mass1, float mass2) {
            // Moves both points along their joining line until they are distance apart, sharing
            // the correction by weight. mass1 is point1's share and mass2 point2's, so a larger
            // value means that point moves more. Example: 10 apart, distance 6, masses 1 and 1
            // gives d = 0.2, and each point moves 2 inward.
            Vector2 move = point2 - point1;
            float moveLen = move.Length();

            // balance based on mass
            float d = (moveLen - distance) / (moveLen * (mass1 + mass2));
            point1 += move * mass1 * d;
            point2 -= move * mass2 * d;
        }

        public static void ConstrainPointsSpecial(ref Vector2 point1, ref Vector2 point2, float distance, float mass1, float mass2) {
            // As ConstrainPoints, except that when the points are at or beyond distance, mass2 is
            // dropped and point1 alone takes the whole correction, e.g. 10 apart with distance 6
            // moves point1 4 toward point2. When they are too close, both move apart by weight.
            Vector2 move = point2 - point1;
            float moveLen = move.Length();

            if (moveLen >= distance) {
                mass2 = 0.0f;
            }

            // balance based on mass
            float d = (moveLen - distance) / (moveLen * (mass1 + mass2));
            point1 += move * mass1 * d;
            point2 -= move * mass2 * d;
        }

        public static void ConstrainMinimum(ref Vector2 point1, ref Vector2 point2, float distance, float mass1, float mass2) {
            // Only pushes apart: points farther than distance are left alone, and closer ones are
            // separated by weight as in ConstrainPoints. d is negative there, so point1 moves away
            // from point2.
            Vector2 move = point2 - point1;
            float moveLen = move.Length();
            if (moveLen > distance) {
                return;
            }

            // balance based on mass
            float d = (moveLen - distance) / (moveLen * (mass1 + mass2));
            point1 += move * mass1 * d;
            point2 -= move * mass2 * d;
        }
    }
}
