/*
 * Defines the named values the game uses for bullets, object indices, map layers, items, terrain,
 * menus, mobs, skills, tile borders and particles. Most map-related enums carry Begin and End
 * members at their two ends, so the real values sit strictly between them.
 */
namespace Coral
{
    /// <summary>
    /// No values are assigned explicitly, so each member's number follows its position, and
    /// inserting one renumbers every member after it.
    /// </summary>
    enum BulletType
    {
        None,
        Fireball,
        Frostbolt,
        Digger,
        Acid,
        Dart,
        Flame,
        Frost,
        Shockwave
    }

    enum IndexType
    {
        None,
        Player,
        Mob,
        Item,
        Bullet,
        Particle,
        Segment
    }

    enum LineType
    {
        Begin,
        None,
        Grass,
        Log,
        GrassBlue,
        DirtWall,
        End
    }
    
    /// <summary>
    /// Begin is 0 and End is 8, so the blocking kinds No through Bevel take 1 to 7.
    /// </summary>
    enum MapBlock
    {
        Begin,
        No,
        Yes,
        VisionOnly,
        MovementOnly,
        Post,
        Corner,
        Bevel,
        End
    }
    
    enum MapBreak
    {
        Begin,
        No,
        Fragile,
        Locked,
        DestructableUnused,
        Dirt,
        End
    }
    
    /// <summary>
    /// Begin is 0 and None is 1, so Health is 2 and each later item counts upward from there to
    /// End.
    /// </summary>
    enum MapItem
    {
        Begin,
        None,
        Health,
        Mana,
        FlameElemental,
        FrostElemental,
        Flower,
        FlameShooter,
        FrostShooter,
        Boulder,
        HealthMax,
        ManaMax,
        Tail,
        Amulet,
        Cannon,
        Barrel,
        Bomb,
        Spike,
        Fish,
        DartShooter,
        Zombie,
        Ninja,
        PlayerSpawn,
        Torch,
        Skeleton,
        Switch,
        Gate,
        Coin,
        PortalBlue,
        PlatformUpDown,
        DrawBridge,
        BridgeSwitch,
        CastleHeart,
        TailSpikes,
        Switch2,
        HealthPack,
        Skull,
        GravityBomb,
        ManaSpring,
        BoulderFire,
        BoulderIce,
        Bubble,
        RapidFire,
        FlameShield,
        FrostShield,
        RubberShield,
        ManaShield,
        FlyBlue,
        FlyRed,
        MoverHorz,
        PortalRed,
        PortalGray,
        Key1,
        Key2,
        Key3,
        Key4,
        Key5,
        Key6,
        Key7,
        Key8,
        MoverVert,
        End
    }
    
    enum MapTerrain
    {
        Begin,
        None,
        Air,
        Water,
        Pass2,
        WallTrack,
        Lava,
        Frost,
        Sand,
        End
    }

    enum MenuType
    {
        None,
        Title,
        Main,
        Campaign,
        Battle,
        Results,
        Pause,
        Story
    }

    enum MobSubType
    {
        None,
        Red,
        Green,
        Blue,
        Purple
    }

    enum MobType
    {
        None,
        Food,
        Spike,
        Boulder,
        Frost,
        Flame,
        Flower,
        DartShooter,
        FrostShooter,
        FlameShooter,
        Gate,
        Cannon,
        CannonBall,
        Fish,
        FlyBlue,
        FlyRed,
        BoulderFire,
        BoulderIce,
        MoverHorz,
        MoverVert,
        Bubble,
        Skeleton,
        Ninja,
        Zombie
    }
    
    /// <summary>
    /// MaxHealth is set to 0, which restarts the count: None and MaxHealth are both 0, Begin and
    /// MaxMana are both 1, and End is 2.
    /// </summary>
    enum Skills
    {
        None,
        Begin,
        MaxHealth = 0,
        MaxMana,
        End
    }

    /// <summary>
    /// Begin 0 and End 7 bracket the border kinds None through ShadeVine.
    /// </summary>
    enum TileBorder
    {
        Begin,
        None,
        ShadeBlack,
        ShadeGray,
        ShadeWhite,
        ShadeBrown,
        ShadeVine,
        End
    }

    /// <summary>
    /// Unlike the map enums, this one and MobType start at None with no Begin or End members.
    /// </summary>
    enum ParticleType
    {
        None,
        Dirt,
        Blood,
        Point,
        Star,
        Smoke,
        Teleport,
        Spark,
        Shockwave,
        SparkFloat,
        Flame,
        Spiral,
        Damage,
        Gravity,
        Frost,
        Text,
        Rain,
        Glow
    }

    /// <summary>
    /// Only one named variant besides None.
    /// </summary>
    enum ParticleSubType
    {
        None,
        ThickShockwave
    }
}
