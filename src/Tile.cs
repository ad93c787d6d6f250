/*
 * Holds the state of one map cell: what it blocks, whether it is breakable or broken, which
 * quadrants are rounded and which map lines pass through it. The round flags let collision code
 * choose a rounded Corner quadrant or a Bevel's diagonal. Up to four line indices are kept in
 * fixed slots filled in order, ending at the first -1. IsBlocked and BlockSight turn the block
 * kind into movement and sight answers, and both return false for a broken tile.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Coral {
    class Tile {
        /// <summary>
        /// Number of line slots below; GetLineLookup returns -1 for any index from this value up.
        /// </summary>
        public const int maxLineLookup = 4;
        public Texture2D texture;
        public MapBlock block = MapBlock.No;
        public bool activated;
        public bool inactive;
        public MapBreak breakable = MapBreak.No;
        public TileBorder border = TileBorder.None;
        public bool broken;
        public bool flood;
        public MapItem item = MapItem.None;
        public MapTerrain terrain = MapTerrain.None;
        public int switched;
        public bool blocked;
        public bool blockSight;
        public int respawnTimer;
        public float health = 100.0f;
        public float destructRespawn;
        public bool disableRespawn;
        public bool fill;
        public bool roundUL;
        public bool roundUR;
        public bool roundBL;
        public bool roundBR;
        /// <summary>
        /// World line indices of lines crossing this tile, with -1 for an empty slot.
        /// </summary>
        public int lineLookup1 = -1, lineLookup2 = -1, lineLookup3 = -1, lineLookup4 = -1;
        public bool dirtUpperLeft;


        /// <summary>
        /// Stores idx in the first slot that is empty or already holds it, so repeated adds do not
        /// duplicate; a fifth distinct line is dropped.
        /// </summary>
        public void AddLineLookup(int idx) {
            if (this.lineLookup1 == -1 || this.lineLookup1 == idx) {
                this.lineLookup1 = idx;
            } else if (this.lineLookup2 == -1 || this.lineLookup2 == idx) {
                this.lineLookup2 = idx;
            } else if (this.lineLookup3 == -1 || this.lineLookup3 == idx) {
                this.lineLookup3 = idx;
            } else if (this.lineLookup4 == -1 || this.lineLookup4 == idx) {
                this.lineLookup4 = idx;
            }
        }

        public int GetLineLookup(int idx) {
            if (idx == 0) {
                return this.lineLookup1;
            }
            if (idx == 1) {
                return this.lineLookup2;
            }
            if (idx == 2) {
                return this.lineLookup3;
            }
            if (idx == 3) {
                return this.lineLookup4;
            }
            // Out-of-range indices read as empty, so loops over the slots end cleanly.
            return (-1);
        }

        public void ResetLineLookup() {
            this.lineLookup1 = -1;
            this.lineLookup2 = -1;
            this.lineLookup3 = -1;
            this.lineLookup4 = -1;
        }

        /// <summary>
        /// Broken tiles never block. VisionOnly tiles do not stop movement, while MovementOnly and
        /// the shaped kinds do.
        /// </summary>
        public bool IsBlocked() {
            if (this.broken) {
                return false;
            }
            if (this.block == MapBlock.Yes) {
                return true;
            }
            if (this.block == MapBlock.MovementOnly) {
                return true;
            }
            if (this.block == MapBlock.Corner) {
                return true;
            }
            if (this.block == MapBlock.Post) {
                return true;
            }
            if (this.block == MapBlock.Bevel) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike IsBlocked, MovementOnly and Bevel tiles do not block sight, while VisionOnly
        /// tiles do.
        /// </summary>
        public bool BlockSight() {
            if (this.broken) {
                return false;
            }
            if (this.block == MapBlock.Yes) {
                return true;
            }
            if (this.block == MapBlock.VisionOnly) {
                return true;
            }
            if (this.block == MapBlock.Corner) {
                return true;
            }
            if (this.block == MapBlock.Post) {
                return true;
            }
            return false;
        }

        public void SetBlocked() {
            this.block = MapBlock.Yes;
            this.texture = Tex.stoneBrown;
        }

        public bool IsDirt() {
            if (this.breakable == MapBreak.Dirt && this.broken == false) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compares only texture, block, item, terrain, breakable and border; round flags, broken,
        /// health and line slots are ignored.
        /// </summary>
        public bool Compare(Tile atile) {
            if (this.texture != atile.texture) {
                return false;
            }
            if (this.block != atile.block) {
                return false;
            }
            if (this.item != atile.item) {
                return false;
            }
            if (this.terrain != atile.terrain) {
                return false;
            }
            if (this.breakable != atile.breakable) {
                return false;
            }
            if (this.border != atile.border) {
                return false;
            }
            if (this.item != atile.item) {
                return false;
            }
            return true;
        }
    }
}
