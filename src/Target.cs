/*
 * Turns a reference to a player, mob, bullet, particle or tail segment into a position and a mass
 * read from World. GetPosition keeps the last position it read, so an inactive target still
 * reports where it was.
 */
using Microsoft.Xna.Framework;

namespace Coral
{
    class Target
    {
        public bool active;
        public bool everActive = false;
        public IndexType type;
        public int index = -1;
        /// <summary>
        /// When active is false, this is returned unchanged, so it stays Vector2.Zero until a read
        /// happens while active.
        /// </summary>
        public Vector2 position = Vector2.Zero;

        public Vector2 GetPosition()
        {
            if (active)
            {
                // This becomes true on the first GetPosition call while active, and nothing here
                // resets it.
                everActive = true;
                switch (type)
                {
                    case IndexType.Player: position = World.player.position; break;
                    case IndexType.Mob: position = World.mob[index].position; break;
                    case IndexType.Bullet: position = World.bullet[index].position; break;
                    case IndexType.Particle: position = World.particle[index].position; break;
                    case IndexType.Segment: position = World.player.tail.segment[index].position; break;
                }
            }
            return position;
        }

        public float GetMass()
        {
            if (active)
            {
                switch (type)
                {
                    case IndexType.Player: return World.player.GetMass();
                    case IndexType.Mob: return World.mob[index].GetMass();
                    // Bullets and particles always count as having no mass.
                    case IndexType.Bullet: return 0;
                    case IndexType.Particle: return 0;
                    case IndexType.Segment: return World.player.tail.segment[index].mass;
                }
            }
            return 0;
        }
    }
}
