/*
 * Static facade over a persistent singleton for music and sound effects. Start adds the looping
 * music AudioSource and loads the saved on/off flags, so requests before Start see sound off.
 * Clips load asynchronously through Storage, and each effect becomes a temporary child object
 * under root, which SoundOn(false) destroys. Switching sound on or off also starts or stops every
 * MapTrigger's environmental sound.
 */
using UnityEngine;

public class SoundManager : SyriRelSingleton<SoundManager>
{
    public static float bgmVolume = 1.0f;
    public static float fxVolume = 1.0f;
    
    private static AudioSource bgm = null;

    

    public static bool soundOn = false;
    public static bool musicOn = false;

    /// <summary>
    /// Keeps the loop setting for the asynchronous OnPlayBGM callback.
    /// </summary>
    private static bool loop = false;

    static int eatIndex = 1;
    static int maxEatCount = 6;

    static int growthIndex = 1;
    static int maxGrowthCount = 1;

    /// <summary>
    /// Set at class initialisation, so PlayCrashBound stays silent for the first 3 seconds after
    /// that.
    /// </summary>
    static System.DateTime crashBoundTime = System.DateTime.Now;
    
    protected override void Awake ()
    {
        base.Awake();
        DontDestroy();
	}

    void Start()
    {
        bgm = gameObject.AddComponent<AudioSource>();
        bgm.volume = bgmVolume;
        bgm.loop = true;

        soundOn = LocalInfo.soundOn;
        musicOn = LocalInfo.musicOn;
    }

    public static void MusicOn(bool on)
    {
        // Does nothing when the state is unchanged; otherwise the choice is saved to LocalInfo.
        if (musicOn == on)
            return;

        if(bgm != null)
        {
            if (on) 
            {
                bgm.Play();
            }
            else 
            {
                bgm.Stop();
            }
        }
        
        LocalInfo.musicOn = on;
        musicOn = on;
    }

    public static void SoundOn(bool on)
    {
        if (soundOn == on)
            return;

        LocalInfo.soundOn = on;
        soundOn = on;

        if (!on)
        {
            // bgm sits on the manager's own object, and destroying that GameObject would remove
            // the manager, so it is skipped.
            AudioSource[] clips = root.GetComponentsInChildren<AudioSource>();
            for(int i = clips.Length - 1; i >= 0; i--)
            {
                if (clips[i] == bgm)
                    continue;
                Object.Destroy(clips[i].gameObject);
            }
        }

        // Each trigger still plays only while a pawn with mine set is inside it.
        MapTrigger[] triggers = Object.FindObjectsOfType<MapTrigger>();
        for(int i = 0;i<triggers.Length;i++)
        {
            if(on)
            {
                triggers[i].PlayEnvironmentalSound();
            }
            else
            {
                triggers[i].StopEnvironmentalSound();
            }
        }
    }

    public static void PlayBGM(string filename, bool loop = true)
    {
        if (string.IsNullOrEmpty(filename)) return;

        SoundManager.loop = loop;

        StopBGM();

        Storage.Instance.LoadRscAsync(RscPath.Sound.ToString(), filename , OnPlayBGM, null);
    }

    

    /// <summary>
    /// The clip is assigned even with music off, so a later MusicOn(true) plays it.
    /// </summary>
    private static void OnPlayBGM(Storage.AssetOperation operation)
    {
        AudioClip clip = operation.GetAsset<AudioClip>();
        if (clip == null) return;

        if(bgm.isPlaying)
        {
            bgm.Stop();
        }

        bgm.clip = clip;
        if(SoundManager.musicOn)
        {
            bgm.loop = SoundManager.loop;
            bgm.Play();
        }
        else
        {
            bgm.Stop();
        }

    }

    public static void StopBGM()
    {
        if (bgm == null) return;

        bgm.Stop();
    }

    public static void PlayUISound(AudioClip audioClip)
    {
        if (!soundOn) return;

        NGUITools.PlaySound(audioClip, fxVolume);
    }


    public static void PlaySound(string filename, GameObject target = null)
    {
        if (!soundOn) return;
        if( string.IsNullOrEmpty(filename) ) return;

        Storage.Instance.LoadRscAsync(RscPath.Sound.ToString() , filename , OnCompletedSound , target);
    }

    private static void OnCompletedSound(Storage.AssetOperation operation)
    {
        // Checked again because sound may have been switched off during the load.
        if (!soundOn) return;

        AudioClip clip = operation.GetAsset<AudioClip>();
        if (clip == null) return;

        GameObject root = new GameObject(clip.name);
        if(root == null)
        {
            return;
        }

        SoundComponent comp = root.AddComponent<SoundComponent>();
        if(comp == null)
        {
            return;
        }

        AudioSource audioSource = root.AddComponent<AudioSource>();
        if(audioSource == null)
        {
            return;
        }

        audioSource.volume = SoundManager.fxVolume;
        audioSource.PlayOneShot(clip);
        // The object lives for the clip's length and is parented under root, where SoundOn(false)
        // finds it.
        UnityEngine.Object.Destroy(root, clip.length);

        if(operation.customData != null)
        {
            comp.target = operation.customData as GameObject;
        }

        Util.AttachTo(SoundManager.root, root);
    }

    public static void PlayEatSound(bool isNpc)
    {
        int rnd = 1;

        if (isNpc)
        {
            // Random.Range with ints excludes the upper bound, so NPCs get files 4–6 and other
            // callers 1–3.
            rnd = 4 + UnityEngine.Random.Range(0, 3);
        }
        else
        {
            rnd = 1 + UnityEngine.Random.Range(0, 3);
        }

        string filename = string.Format("character_eat_{0}", rnd);
        SoundManager.PlaySound(filename);
    }

    public static void PlayGrowthSound()
    {
        string filename = string.Format("character_growth_1", growthIndex);
        SoundManager.PlaySound(filename);

        // growthIndex cycles from 1 to maxGrowthCount.
        growthIndex++;
        if (growthIndex > maxGrowthCount)
            growthIndex = 1;
    }

    public static void PlayCrashBound()
    {
        // Limits the boundary sound to once per 3 seconds of local clock time.
        if ((System.DateTime.Now - crashBoundTime).TotalSeconds < 3) 
        {
            return;
        }

        SoundManager.PlaySound("character_boundary_1");

        crashBoundTime = System.DateTime.Now;
    }

}
