/*
 * Drives background music from a per-frame Update that fades the volume of the "Music" category
 * toward a target and swaps cues only once the fade-out reaches zero. LoadContent must run before
 * Update so the category exists. While a track plays it advances through tracks 1 to 3 when the
 * cue ends.
 */
using Microsoft.Xna.Framework.Audio;

namespace Coral {
#region Music

internal static class Music {

    public static bool enabled = true;

    public static float volume = 0;
    public static float targetVolume = 0;
    /// <summary>
    /// Set to 1 when a cue starts and counted down by moveAmount; it keeps the end-of-track check
    /// from firing until it reaches zero.
    /// </summary>
    public static float startDelay = 0;

    public static Cue activeTrack = null;
    public static int playingTrack = 0;
    public static int targetTrack = 1;

    public static AudioCategory musicCategory;

    static Music()
    {
        enabled = true;
    }

    public static void LoadContent()
    {
        if (!enabled) return;

        musicCategory = Global.audioEngine.GetCategory("Music");
    }

    public static void Update()
    {
        if (!enabled) return;

        if (startDelay > 0) startDelay -= Global.moveAmount;
        
        if (targetTrack != playingTrack)
        {
            targetVolume = 0;
            // The new cue starts only after the fade-out has brought volume to zero or below.
            if (volume <= 0)
            {
                if (activeTrack != null) activeTrack.Stop(AudioStopOptions.Immediate);
                
                switch (targetTrack)
                {
                    case 1: activeTrack = Global.musicSoundBank.GetCue("HymnToHope"); break;
                    case 2: activeTrack = Global.musicSoundBank.GetCue("AirPrelude"); break;
                    case 3: activeTrack = Global.musicSoundBank.GetCue("LightlessDawn"); break;
                    case 4: activeTrack = Global.musicSoundBank.GetCue("FrostWaltz"); break;
                    case 5: activeTrack = Global.musicSoundBank.GetCue("Phantasm"); break;
                }
                activeTrack.Play();
                startDelay = 1;
                playingTrack = targetTrack;
            }
        }
        else
        {
            targetVolume = 1;
            // Halved everywhere except the active title or story menu.
            if (!Menu.active || (Menu.type != MenuType.Title && Menu.type != MenuType.Story)) targetVolume *= 0.5F;
            if (startDelay <= 0 && activeTrack.IsPlaying == false)
            {
                targetTrack += 1;
                // Example: when track 3 ends, targetTrack becomes 4 and wraps to 1, so tracks 4
                // and 5 play only through SetTrack.
                if (targetTrack > 3)
                    targetTrack = 1;
            }
        }

        volume = Global.SeekValue(volume, targetVolume, Global.moveAmount * 1);
        musicCategory.SetVolume(volume);
    }


    public static void SetTrack(int track)
    {
        targetTrack = track;
    }


    public static void SetMusic(bool state)
    {
        if (state == false)
        {
            if (activeTrack != null && activeTrack.IsPlaying) activeTrack.Stop(AudioStopOptions.Immediate);
            // Stops immediately with no fade, and Update then returns early, leaving the category
            // volume unchanged.
            enabled = false;
        }
        else enabled = true;
    }
}

#endregion

}
