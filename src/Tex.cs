using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Threading;
using Microsoft.Xna.Framework.Content;

namespace Coral
{
    /// <summary>
    /// Static texture catalogue. Title and Buttons load on the calling thread, and everything else
    /// loads on loaderThread. Other code must not draw the thread-loaded fields until loaded is
    /// true, because before that they are still null.
    /// </summary>
    static class Tex
    {
        /// <summary>
        /// Capacity of the tile lookup arrays below. RegisterTexture does not check this bound, so
        /// registering more than 256 entries throws IndexOutOfRangeException.
        /// </summary>
        public const int maxTexture = 256;

        //Load when game starts
        public static Texture2D title;
        public static Texture2D buttons;

        //These get loaded on thread
        public static Texture2D cell;
        public static Texture2D border;
        public static Texture2D bullet;
        public static Texture2D fireball;
        public static Texture2D white;
        public static Texture2D stoneBrown;
        public static Texture2D sphereShine;
        public static Texture2D sphereGray;
        public static Texture2D progressBar;
        public static Texture2D progressBarBorder;
        public static Texture2D cross;
        public static Texture2D circle;
        public static Texture2D bodyHead;
        public static Texture2D bodyArm;
        public static Texture2D bodyTop;
        public static Texture2D bodyBot;
        public static Texture2D bodyArmLower;
        public static Texture2D selector;
        public static Texture2D target;
        public static Texture2D beam;
        public static Texture2D log;
        public static Texture2D grass;
        public static Texture2D dirtBrown;
        public static Texture2D lavaGreen;
        public static Texture2D lavaRed;
        public static Texture2D brickSand;
        public static Texture2D brickSandCrumple;
        public static Texture2D postStone;
        public static Texture2D particleDirt;
        public static Texture2D particleBlood;
        public static Texture2D particlePoint;
        public static Texture2D particleStar;
        public static Texture2D particleSmoke;
        public static Texture2D particleTeleport;
        public static Texture2D shockwave;
        public static Texture2D teleportEffect;
        public static Texture2D sparkFloat;
        public static Texture2D flame;
        public static Texture2D grassTex;
        public static Texture2D water;
        public static Texture2D blockAll;
        public static Texture2D blockMove;
        public static Texture2D blockVision;
        public static Texture2D spike;
        public static Texture2D spikeAround;
        public static Texture2D dirtRounded;
        public static Texture2D lavaCap;
        public static Texture2D waterCap;
        public static Texture2D resourceStone;
        public static Texture2D resourceFood;
        public static Texture2D blockRounded;
        public static Texture2D disc;
        public static Texture2D bodyMid;
        public static Texture2D bodyBelly;
        public static Texture2D lightItem;
        public static Texture2D lightBasic;
        public static Texture2D stoneBrownBevel;
        public static Texture2D blockBevel;
        public static Texture2D overlay;
        public static Texture2D portal;
        public static Texture2D portalBlue1;
        public static Texture2D portalBlue2;
        public static Texture2D portalRed1;
        public static Texture2D portalRed2;
        public static Texture2D boulder;
        public static Texture2D sphereShineOnly;
        public static Texture2D glass;
        public static Texture2D coin;
        public static Texture2D flower;
        public static Texture2D bodyHeadDead;
        public static Texture2D health;
        public static Texture2D rootBall;
        public static Texture2D scale;
        public static Texture2D freezeEffect;
        public static Texture2D frostBolt;
        public static Texture2D spit;
        public static Texture2D flameElemental;
        public static Texture2D frostElemental;
        public static Texture2D dartShooter;
        public static Texture2D flameShooter;
        public static Texture2D frostShooter;
        public static Texture2D gate;
        public static Texture2D vine;
        public static Texture2D background;
        public static Texture2D globeMana;
        public static Texture2D lightScale;
        public static Texture2D globeHealth;
        public static Texture2D mana;
        public static Texture2D manaMax;
        public static Texture2D healthMax;
        public static Texture2D lockItem;
        public static Texture2D keyItem;
        public static Texture2D postStoneCrumple;
        public static Texture2D cannon;
        public static Texture2D cannonStand;
        public static Texture2D cannonBall;
        public static Texture2D tail;
        public static Texture2D amulet;
        public static Texture2D switchTex;
        public static Texture2D grassBlue;
        public static Texture2D largeSelector;
        public static Texture2D stalag;
        public static Texture2D flyBlue;
        public static Texture2D fish;
        public static Texture2D flyRed;
        public static Texture2D boulderFire;
        public static Texture2D boulderIce;
        public static Texture2D mover;
        public static Texture2D pulseEffect;
        public static Texture2D dart;
        public static Texture2D progress;
        public static Texture2D bubble;
        public static Texture2D shield;
        public static Texture2D canvas;
        public static Texture2D playerWings;
        public static Texture2D sunMoon;
        public static Texture2D particleGlow;
        public static Texture2D zombie;
        public static Texture2D skeletonSkin;
        public static Texture2D evilEyes;
        public static Texture2D ninja;
        public static Texture2D skeletonBack;
        public static Texture2D skeleton;
        public static Texture2D tutorial;
        public static Texture2D storyBackground;
        public static Texture2D aimTarget;
        public static Texture2D rapidFire;
        public static Texture2D tailSpikes;
        public static Texture2D manaSpring;
        public static Texture2D manaShield;
        public static Texture2D sphereShineSimple;
        public static Texture2D marker;

        /// <summary>
        /// Count of registered entries and the next free slot. It is only valid to read slots 0 to
        /// numTexture - 1 of the three parallel arrays.
        /// </summary>
        public static int numTexture = 0;
        /// <summary>
        /// textureArray, textureName and textureColor are parallel arrays. Slot i in each one
        /// describes the same tile texture, so they must always be written together through
        /// RegisterTexture.
        /// </summary>
        public static Texture2D[] textureArray = new Texture2D[maxTexture];
        public static string[] textureName = new string[maxTexture];
        public static Color[] textureColor = new Color[maxTexture];

        /// <summary>
        /// The thread is created once, in the static initializer, and a Thread can only be started
        /// once. Calling LoadContent a second time would make Start throw ThreadStateException.
        /// </summary>
        public static Thread loaderThread = new Thread(LoadThread);
        /// <summary>
        /// Set only as the last step of LoadThread, after the textures, the lookup arrays and the
        /// level are all in place. A reader that sees true can use all of them.
        /// </summary>
        public static volatile bool loaded = false;

        /// <summary>
        /// Loads the two title-screen images synchronously so the title can show at once. The rest
        /// of the content then loads in the background.
        /// </summary>
        public static void LoadContent(ContentManager aLoader)
        {
            title = aLoader.Load<Texture2D>("Title");
            buttons = aLoader.Load<Texture2D>("Buttons");
            // Start the loader only after title and buttons are assigned, so the title screen
            // never reads them as null.
            loaderThread.Start();
        }

        /// <summary>
        /// Background loader. It uses the game's ContentManager from another thread while the title
        /// screen runs. It loads every texture, then builds the tile lookup, then loads the level,
        /// and it raises loaded last.
        /// </summary>
        public static void LoadThread()
        {
            // SetProcessorAffinity takes a hardware thread index. This pins the loader to hardware
            // thread 5.
#if XBOX
            Thread.CurrentThread.SetProcessorAffinity(new int[] { 5 });
#endif

            ContentManager aLoader = Program.game.Content;

            cell = aLoader.Load<Texture2D>("Cell");
            border = aLoader.Load<Texture2D>("Border");
            bullet = aLoader.Load<Texture2D>("Bullet");
            fireball = aLoader.Load<Texture2D>("Fireball");
            white = aLoader.Load<Texture2D>("White");
            stoneBrown = aLoader.Load<Texture2D>("StoneBrown");
            sphereShine = aLoader.Load<Texture2D>("SphereShine");
            sphereGray = aLoader.Load<Texture2D>("SphereGray");
            progressBar = aLoader.Load<Texture2D>("ProgressBar");
            progressBarBorder = aLoader.Load<Texture2D>("ProgressBarBorder");
            cross = aLoader.Load<Texture2D>("Cross");
            circle = aLoader.Load<Texture2D>("Circle");
            bodyHead = aLoader.Load<Texture2D>("BodyHead");
            bodyArm = aLoader.Load<Texture2D>("BodyArm");
            bodyArmLower = aLoader.Load<Texture2D>("BodyArmLower");
            bodyTop = aLoader.Load<Texture2D>("BodyTop");
            bodyBot = aLoader.Load<Texture2D>("BodyBot");
            selector = aLoader.Load<Texture2D>("Selector");
            target = aLoader.Load<Texture2D>("Target");
            beam = aLoader.Load<Texture2D>("Beam");
            log = aLoader.Load<Texture2D>("Log");
            grass = aLoader.Load<Texture2D>("Grass");
            dirtBrown = aLoader.Load<Texture2D>("DirtBrown");
            lavaGreen = aLoader.Load<Texture2D>("LavaGreen");
            lavaRed = aLoader.Load<Texture2D>("LavaRed");
            brickSand = aLoader.Load<Texture2D>("BrickSand");
            brickSandCrumple = aLoader.Load<Texture2D>("BrickSandCrumple");
            postStone = aLoader.Load<Texture2D>("PostStone");
            particleDirt = aLoader.Load<Texture2D>("ParticleDirt");
            particleBlood = aLoader.Load<Texture2D>("ParticleBlood");
            particlePoint = aLoader.Load<Texture2D>("ParticlePoint");
            particleStar = aLoader.Load<Texture2D>("ParticleStar");
            particleSmoke = aLoader.Load<Texture2D>("ParticleSmoke");
            particleTeleport = aLoader.Load<Texture2D>("ParticleTeleport");
            shockwave = aLoader.Load<Texture2D>("Shockwave");
            teleportEffect = aLoader.Load<Texture2D>("TeleportEffect");
            sparkFloat = aLoader.Load<Texture2D>("SparkFloat");
            flame = aLoader.Load<Texture2D>("Flame");
            grassTex = aLoader.Load<Texture2D>("GrassTex");
            water = aLoader.Load<Texture2D>("Water");
            blockAll = aLoader.Load<Texture2D>("BlockAll");
            blockMove = aLoader.Load<Texture2D>("BlockMove");
            blockVision = aLoader.Load<Texture2D>("BlockVision");
            spike = aLoader.Load<Texture2D>("Spike");
            spikeAround = aLoader.Load<Texture2D>("SpikeAround");
            dirtRounded = aLoader.Load<Texture2D>("DirtRounded");
            lavaCap = aLoader.Load<Texture2D>("LavaCap");
            waterCap = aLoader.Load<Texture2D>("WaterCap");
            resourceStone = aLoader.Load<Texture2D>("ResourceStone");
            resourceFood = aLoader.Load<Texture2D>("ResourceFood");
            blockRounded = aLoader.Load<Texture2D>("BlockRounded");
            disc = aLoader.Load<Texture2D>("Disc");
            bodyMid = aLoader.Load<Texture2D>("BodyMid");
            bodyBelly = aLoader.Load<Texture2D>("BodyBelly");
            lightItem = aLoader.Load<Texture2D>("LightItem");
            lightBasic = aLoader.Load<Texture2D>("LightBasic");
            stoneBrownBevel = aLoader.Load<Texture2D>("StoneBrownBevel");
            blockBevel = aLoader.Load<Texture2D>("BlockBevel");
            overlay = aLoader.Load<Texture2D>("Overlay");
            portal = aLoader.Load<Texture2D>("Portal");
            portalBlue1 = aLoader.Load<Texture2D>("PortalBlue1");
            portalBlue2 = aLoader.Load<Texture2D>("PortalBlue2");
            portalRed1 = aLoader.Load<Texture2D>("PortalRed1");
            portalRed2 = aLoader.Load<Texture2D>("PortalRed2");
            boulder = aLoader.Load<Texture2D>("Boulder");
            sphereShineOnly = aLoader.Load<Texture2D>("SphereShineOnly");
            glass = aLoader.Load<Texture2D>("Glass");
            coin = aLoader.Load<Texture2D>("Coin");
            flower = aLoader.Load<Texture2D>("Flower");
            bodyHeadDead = aLoader.Load<Texture2D>("BodyHeadDead");
            health = aLoader.Load<Texture2D>("Health");
            rootBall = aLoader.Load<Texture2D>("RootBall");
            scale = aLoader.Load<Texture2D>("Scale");
            freezeEffect = aLoader.Load<Texture2D>("FreezeEffect");
            frostBolt = aLoader.Load<Texture2D>("Frostbolt");
            spit = aLoader.Load<Texture2D>("Spit");
            flameElemental = aLoader.Load<Texture2D>("ElementalFlame");
            frostElemental = aLoader.Load<Texture2D>("ElementalFrost");
            dartShooter = aLoader.Load<Texture2D>("DartShooter");
            flameShooter = aLoader.Load<Texture2D>("FlameShooter");
            frostShooter = aLoader.Load<Texture2D>("FrostShooter");
            gate = aLoader.Load<Texture2D>("Gate");
            vine = aLoader.Load<Texture2D>("Vine");
            background = aLoader.Load<Texture2D>("Background");
            globeMana = aLoader.Load<Texture2D>("GlobeMana");
            lightScale = aLoader.Load<Texture2D>("LightScale");
            globeHealth = aLoader.Load<Texture2D>("GlobeHealth");
            mana = aLoader.Load<Texture2D>("Mana");
            manaMax = aLoader.Load<Texture2D>("ManaMax");
            healthMax = aLoader.Load<Texture2D>("HealthMax");
            lockItem = aLoader.Load<Texture2D>("Lock");
            keyItem = aLoader.Load<Texture2D>("Key");
            postStoneCrumple = aLoader.Load<Texture2D>("PostStoneCrumple");
            cannon = aLoader.Load<Texture2D>("Cannon");
            cannonStand = aLoader.Load<Texture2D>("CannonStand");
            cannonBall = aLoader.Load<Texture2D>("CannonBall");
            tail = aLoader.Load<Texture2D>("Tail");
            amulet = aLoader.Load<Texture2D>("Amulet");
            switchTex = aLoader.Load<Texture2D>("Switch");
            grassBlue = aLoader.Load<Texture2D>("GrassBlue");
            largeSelector = aLoader.Load<Texture2D>("LargeSelector");
            stalag = aLoader.Load<Texture2D>("Stalag");
            flyBlue = aLoader.Load<Texture2D>("FlyBlue");
            fish = aLoader.Load<Texture2D>("Fish");
            flyRed = aLoader.Load<Texture2D>("FlyRed");
            boulderFire = aLoader.Load<Texture2D>("BoulderFire");
            boulderIce = aLoader.Load<Texture2D>("BoulderIce");
            mover = aLoader.Load<Texture2D>("Mover");
            pulseEffect = aLoader.Load<Texture2D>("PulseEffect");
            dart = aLoader.Load<Texture2D>("Dart");
            progress = aLoader.Load<Texture2D>("Progress");
            bubble = aLoader.Load<Texture2D>("Bubble");
            shield = aLoader.Load<Texture2D>("Shield");
            canvas = aLoader.Load<Texture2D>("Canvas");
            playerWings = aLoader.Load<Texture2D>("PlayerWings");
            sunMoon = aLoader.Load<Texture2D>("SunMoon");
            particleGlow = aLoader.Load<Texture2D>("ParticleGlow");
            zombie = aLoader.Load<Texture2D>("Zombie");
            skeletonSkin = aLoader.Load<Texture2D>("SkeletonSkin");
            evilEyes = aLoader.Load<Texture2D>("EvilEyes");
            ninja = aLoader.Load<Texture2D>("Ninja");
            skeletonBack = aLoader.Load<Texture2D>("SkeletonBack");
            skeleton = aLoader.Load<Texture2D>("Skeleton");

            tutorial = aLoader.Load<Texture2D>("Tutorial");
            storyBackground = aLoader.Load<Texture2D>("StoryBackground");
            aimTarget = aLoader.Load<Texture2D>("Aim");
            rapidFire = aLoader.Load<Texture2D>("RapidFire");
            tailSpikes = aLoader.Load<Texture2D>("TailSpikes");
            manaSpring = aLoader.Load<Texture2D>("ManaSpring");
            manaShield = aLoader.Load<Texture2D>("ManaShield");
            sphereShineSimple = aLoader.Load<Texture2D>("SphereShineSimple");
            marker = aLoader.Load<Texture2D>("Marker");
            
            // BuildArray must run after the loads above, because it stores the texture references
            // that the loads have just assigned. Running it earlier would register nulls.
            BuildArray();
            // The level loads only once the lookup arrays are filled, since level data may be
            // resolved through them.
            World.LoadLevel();
            loaded = true;
        }

        /// <summary>
        /// Builds the tile lookup that pairs each level texture with a name and a map colour.
        /// Registration order fixes each texture's index, so reordering or inserting lines changes
        /// the indices of every texture after it. For example, Water is currently index 8. This
        /// method appends entries and does not reset numTexture, so calling it twice duplicates
        /// every entry.
        /// </summary>
        public static void BuildArray()
        {
            // Slot 0 stands for "no texture". Because it stores null, GetTextureIndex(null)
            // returns 0 and GetTextureName(null) returns "{null}".
            RegisterTexture(null, "{null}", Color.Black);
            RegisterTexture(stoneBrown, "StoneBrown", Color.Tan);
            RegisterTexture(dirtBrown, "DirtBrown", Color.Brown);
            RegisterTexture(brickSand, "BrickSand", Color.Tan);
            RegisterTexture(lavaGreen, "LavaGreen", Color.Lime);
            RegisterTexture(lavaRed, "LavaRed", Color.Red);
            RegisterTexture(brickSandCrumple, "BrickSandCrumple", Color.Salmon);
            // The grassTex texture is registered under the name "Grass", not "GrassTex". Name
            // lookups see "Grass".
            RegisterTexture(grassTex, "Grass", Color.Green);
            RegisterTexture(water, "Water", Color.Blue);
            RegisterTexture(postStone, "PostStone", Color.Tan);
            RegisterTexture(stoneBrownBevel, "StoneBrownBevel", Color.Tan);
            RegisterTexture(glass, "Glass", Color.Cyan);
            // Vine's colour is built from RGB values (128, 255, 0) instead of using a named
            // colour.
            RegisterTexture(vine, "Vine", new Color(128, 255, 0));
        }

        /// <summary>
        /// Appends one entry at index numTexture and then advances the count. It does not check for
        /// duplicates, so a texture registered twice keeps both slots.
        /// </summary>
        public static void RegisterTexture(Texture2D texture, string name, Color color)
        {
            textureArray[numTexture] = texture;
            textureName[numTexture] = name;
            textureColor[numTexture] = color;
            numTexture++;
        }

        /// <summary>
        /// Linear search by reference that returns the first matching slot. A texture that is not
        /// registered returns -1, and null returns 0 because of the placeholder in slot 0.
        /// </summary>
        public static int GetTextureIndex(Texture2D texture)
        {
            for (int i = 0; i < numTexture; i++)
            {
                if (textureArray[i] == texture)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Same search as GetTextureIndex, but it returns the registered name. A texture that is
        /// not registered returns "???".
        /// </summary>
        public static string GetTextureName(Texture2D texture)
        {
            for (int i = 0; i < numTexture; i++)
            {
                if (textureArray[i] == texture)
                {
                    return textureName[i];
                }
            }
            return "???";
        }
    }
}
