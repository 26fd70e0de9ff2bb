/*
 * Plays music, sound effects and voice-over lines through AudioSources that Start creates as named
 * children of this object. Every call finds its source by child path under soundObject, so Start
 * must run before any static method is used. timePlaying records start times so that one-shot play
 * state can be judged from clip length. Voice-over chains are queued by PlayVoiceOverChain and
 * advanced one line at a time from Update. PlayVoiceOver, StopVoiceOver and Update share the chain
 * list and the isPlayingChain and isVoiceoverPlaying flags.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SoundManager : MonoBehaviour {

  public delegate void VOFinishCallback();
  public delegate void VOLoadFinishCallback();

  /// <summary>
  /// Update invokes this when the last line of a chain finishes.
  /// </summary>
  public static VOFinishCallback OnVOFinishCallback { get; set; }
  /// <summary>
  /// Invoked at the end of every LoadVoiceOver call, including one whose game ID was already
  /// loaded.
  /// </summary>
  public static VOLoadFinishCallback OnVOLoadFinishCallback { get; set; }

  public const string ID_SHARED = "All";
  public const string ID_LOGIC = "Logic";
  public const string ID_MEMORY = "Memory";
  public const string ID_NAVIGATION = "Navigation";
  public const string ID_REFLEXES = "Reflexes";

  public static List<string> music = new List<string>();
  public static List<string> sfx = new List<string>();
  public static List<string> vo = new List<string>();

  /// <summary>
  /// Keys are SFX names and voice paths of the form VoiceOver/gameID/name; values are start times
  /// in seconds, pushed forward by any delay.
  /// </summary>
  public static Dictionary<string, float> timePlaying = new Dictionary<string, float>();
  /// <summary>
  /// Seconds added to a voice line's length before it counts as finished, which spaces chained
  /// lines apart.
  /// </summary>
  static float voiceoverGap = 0.5f;

  public static string currentMusic = string.Empty;

  public static bool isFading = false;

  public static bool musicMuted = false;

  public static bool forceDuck = false;

  /// <summary>
  /// Volume step per frame, so fading from 0.4 to 0 takes about 8 frames before the final snap.
  /// </summary>
  float fadeSpeed = 0.05f;
  static bool isPlayingChain = false;
  static bool isVoiceoverPlaying = false;

  public static SoundManager Instance;

  public static Transform soundObject;

  public static List<AudioSource> ambientSounds;

  static GameObject voiceover;

  static AudioSource currentVoiceOver;

  /// <summary>
  /// Each entry holds name, gameID, delay and dontOverride as strings, which Update parses back.
  /// </summary>
  static List<string[]> voiceoverChain;

	// Use this for initialization
	void Start () {
    // The fade coroutines are instance methods, so callers reach them through Instance.
    Instance = this;
    DontDestroyOnLoad(gameObject);
    gameObject.AddComponent<AudioListener>();
    soundObject = transform;

    // Voice clips live under this node as VoiceOver/gameID/name, which is the path PlaySound is
    // given for them.
    voiceover = new GameObject("VoiceOver");
    voiceover.transform.parent = transform;

    Object[] musicAssets = Resources.LoadAll("Sounds/Music");
    foreach(Object o in musicAssets){
      music.Add (o.name);
    }
    Object[] sfxAssets = Resources.LoadAll("Sounds/SFX");
    foreach(Object o in sfxAssets){
      sfx.Add (o.name);
      // The zero start time makes a clip that was never played read as finished once Time.time
      // passes its length.
      timePlaying.Add(o.name, 0.0f);
    }
    foreach(string n in music){
        GameObject m = new GameObject(n);
        m.transform.parent = transform;
        m.AddComponent<AudioSource>();
        m.GetComponent<AudioSource>().playOnAwake = false;
        m.GetComponent<AudioSource>().loop = true;
        m.GetComponent<AudioSource>().clip = Resources.Load("Sounds/Music/" + n) as AudioClip;
        // Music starts silent so that xFadeMusic can raise it from zero.
        m.GetComponent<AudioSource>().volume = 0.0f;
        m.GetComponent<AudioSource>().priority = 126; //High priority
    }
    foreach(string n in sfx){
        GameObject m = new GameObject(n);
        m.transform.parent = transform;
        m.AddComponent<AudioSource>();
        m.GetComponent<AudioSource>().playOnAwake = false;
        m.GetComponent<AudioSource>().clip = Resources.Load("Sounds/SFX/" + n) as AudioClip;
        m.GetComponent<AudioSource>().priority = 127; //Super high priority
        if(m.name == "grab" || m.name == "release"){
          m.GetComponent<AudioSource>().volume = 0.85f;
        }
        if(m.name == "metal_hit_1" || m.name == "metal_hit_2"){
          m.GetComponent<AudioSource>().volume = 0.75f;
        }
        if(m.name == "rolling_loop"){
          m.GetComponent<AudioSource>().volume = 0.5f;
        }
    }
    // Shared voice lines are loaded up front; per-game sets are loaded and unloaded by ID.
    LoadVoiceOver(ID_SHARED);
	}

  public static bool isLoopingSound(string name) {
    if(name != string.Empty) {
      // Transform lookup accepts slash paths, so names such as VoiceOver/Logic/x reach nested
      // voice sources as well.
      return soundObject.FindChild(name).audio.loop;
    }
    return false;
  }

  public static void UnMuteLoopingSounds() {
    unmuteSound("rolling_loop");
    unmuteSound("stankmask_loop");
  }

  public static void MuteLoopingSounds() {
    muteSound("rolling_loop");
    muteSound("stankmask_loop");
  }

  public static void StopLoopingSounds() {
    StopSound ("rolling_loop");
    StopSound ("stankmask_loop");
  }

  public static bool isPlayingSound(string name){
    if(name != string.Empty){
      // Example: a non-looping 2 s clip started at t=10 reads as playing until t=12. A delayed
      // start is stored in the future, so the delay also counts as playing.
      if(!soundObject.FindChild(name).audio.loop){
        //For some reason AudioSource.isPlaying doesn't work for OneShots. We will add our own.
          if(Time.time - timePlaying[name] >= soundObject.FindChild(name).audio.clip.length){
            return false;
          }else{
            return true;
          }
      }else{
        return soundObject.FindChild(name).audio.isPlaying;
      }
    }
    return false;
  }

  public static float getVolume(string name){
    if(name != string.Empty){
      return soundObject.FindChild(name).audio.volume;
    }
    return 0f;
  }

  public static void changeVolume(string name, float vol = 1.0f){
    soundObject.FindChild(name).audio.volume = vol;
  }

  /// <summary>
  /// Returns null when no child has this name. Otherwise it returns the source, even if nothing new
  /// was started.
  /// </summary>
  public static AudioSource PlaySound(string name, bool oneshot = true, bool loop = true, float delay = 0f){
    if(!soundObject.FindChild(name)) {
      print ("Cannot find sound: " + name);
      return null;
    }
    AudioSource audioSource = soundObject.FindChild(name).audio;
    if(oneshot){
      if(delay > 0f){
        // PlayDelayed restarts the source's own playback, while PlayOneShot below overlaps any
        // copy already sounding.
        audioSource.PlayDelayed(delay);
        timePlaying[name] = Time.time + delay;
      }else{
        audioSource.PlayOneShot(audioSource.clip);
        timePlaying[name] = Time.time;
      }
    }else{
      // In non-oneshot mode an already-playing sound is left alone, and the loop flag is set only
      // when it starts.
      if(!isPlayingSound(name)){
        audioSource.loop = loop;
        audioSource.PlayDelayed(delay);
        timePlaying[name] = Time.time + delay;
      }
    }
    return audioSource;
  }

  public static void StopSound(string name){
    if(name != string.Empty){
      soundObject.FindChild(name).audio.Stop();
    }
  }

  public static void muteSound(string name){
    soundObject.FindChild(name).audio.mute = true;
  }

  public static void unmuteSound(string name){
    soundObject.FindChild(name).audio.mute = false;
  }

  public static void musicMuteToggle() {
    if(musicMuted == false) {
      musicMuted = true;
    }else {
      musicMuted = false;

    }

    // The new mute state is applied to every music source, including the silent ones.
    foreach(string str in music) {
      soundObject.FindChild(str).audio.mute = musicMuted;
    }

  }

  /// <summary>
  /// Run as a coroutine. The same track only clears isFading. Otherwise the current track fades out
  /// by fadeSpeed per frame and stops, then the new one plays and rises to 0.4. With dontFadeIn,
  /// currentMusic changes but the new track is not started.
  /// </summary>
  public IEnumerator xFadeMusic(string name, bool dontFadeIn = false){
    if(currentMusic == name){
      isFading = false;
      yield break;
    }
    if(currentMusic != string.Empty){
      while(getVolume(currentMusic) > 0f){
        changeVolume(currentMusic, getVolume (currentMusic) - fadeSpeed);
        yield return null;
      }
      changeVolume (currentMusic, 0f);
      StopSound(currentMusic);
    }
    currentMusic = name;
    if(!dontFadeIn){
      PlaySound(currentMusic, false, true);
      while(getVolume(currentMusic) < 0.4f){
        changeVolume(currentMusic, getVolume (currentMusic) + fadeSpeed);
        yield return null;
      }
      changeVolume (currentMusic, 0.4f);
    }
    isFading = false;
  }

  /// <summary>
  /// Both volume coroutines act on currentMusic, step by fadeSpeed each frame, then snap to vol
  /// exactly so float steps cannot overshoot.
  /// </summary>
  public IEnumerator lowerVolume(string name, float vol){
    if(currentMusic != string.Empty){
      while(getVolume(currentMusic) > vol){
        changeVolume(currentMusic, getVolume (currentMusic) - fadeSpeed);
        yield return null;
      }
      changeVolume (currentMusic, vol);
    }
  }

  public IEnumerator raiseVolume(string name, float vol){
    if(currentMusic != string.Empty){
      while(getVolume(currentMusic) < vol){
        changeVolume(currentMusic, getVolume (currentMusic) + fadeSpeed);
        yield return null;
      }
      changeVolume (currentMusic, vol);
    }
  }

  public static void PlayAmbient(){
    // The list must be assigned before these run, since Start leaves it untouched; null entries
    // are skipped.
    foreach(AudioSource a in ambientSounds){
      if(a != null){
        a.Play();
      }
    }
  }

  public static void StopAmbient(){
    foreach(AudioSource a in ambientSounds){
      if(a != null){
        a.Stop();
      }
    }
  }

  public static void LoadVoiceOver(string gameID){
    // The existence check keeps timePlaying.Add from meeting duplicate keys when a game ID is
    // loaded twice.
    if(voiceover.transform.Find(gameID) == null){
      GameObject n = new GameObject(gameID);
      n.transform.parent = voiceover.transform;
      Object[] os = Resources.LoadAll("Sounds/VoiceOver/" + gameID);
      foreach(Object o in os){
        vo.Add(o.name);
        string voKey = "VoiceOver/" + gameID + "/" + o.name;
        timePlaying.Add(voKey, 0.0f);
        string voPath = "Sounds/VoiceOver/" + gameID + "/" + o.name;
        GameObject m = new GameObject(o.name);
        m.transform.parent = n.transform;
        m.AddComponent<AudioSource>();
        m.GetComponent<AudioSource>().playOnAwake = false;
        m.GetComponent<AudioSource>().clip = Resources.Load(voPath) as AudioClip;
      }
    }
    if(OnVOLoadFinishCallback != null) {
      OnVOLoadFinishCallback();
    }
  }

  /// <summary>
  /// Takes one clip from the gameIDLoad folder and files it under gameID, so it plays and is keyed
  /// as gameID. Does nothing unless gameID is already loaded, or when the clip already is.
  /// </summary>
  public static void LoadVoiceOverSpecific(string gameID, string gameIDLoad, string specificName) {
    if(voiceover.transform.Find(gameID) && !voiceover.transform.Find(gameID + "/" + specificName)){
      GameObject parent = voiceover.transform.Find(gameID).gameObject;

      // The clip comes from gameIDLoad, but its key and node use gameID, so later lookups treat it
      // as a gameID line.
      Object o = Resources.Load("Sounds/VoiceOver/" + gameIDLoad + "/" + specificName);
      vo.Add(o.name);
      string voKey = "VoiceOver/" + gameID + "/" + o.name;
      timePlaying.Add(voKey, 0.0f);
      string voPath = "Sounds/VoiceOver/" + gameIDLoad + "/" + o.name;
      print ("Loading: " + voPath);
      GameObject m = new GameObject(o.name);
      m.transform.parent = parent.transform;
      m.AddComponent<AudioSource>();
      m.GetComponent<AudioSource>().playOnAwake = false;
      m.GetComponent<AudioSource>().clip = Resources.Load(voPath) as AudioClip;
    }
  }

  public static void UnloadVoiceOver(string gameID){
    Transform vos = voiceover.transform.FindChild(gameID);
    if(vos != null) {
      foreach(Transform vo_item in vos){
        // Names are removed from vo one occurrence at a time, and the timing keys for this game ID
        // are dropped.
        vo.Remove(vo_item.name);
        string voKey = "VoiceOver/" + gameID + "/" + vo_item.name;
        timePlaying.Remove(voKey);
      }
      Object.Destroy(vos.gameObject);
    }
    // Called even when nothing was found, so clips whose sources were destroyed can be freed.
    Resources.UnloadUnusedAssets();
  }

  /// <summary>
  /// A standalone call clears isVoiceoverPlaying, and a chain's own lines pass it. With dontOverride
  /// it then skips only when the same line is still playing.
  /// </summary>
  public static AudioSource PlayVoiceOver(string name, string gameID, float delay = 0.0f, bool dontOverride = false, bool isChain = false){
    if(!isChain){
      isVoiceoverPlaying = false;
    }
    if(dontOverride){
      // When the current source exists, a new line starts only if the named line is past its
      // length plus voiceoverGap. When skipped, the earlier source is returned.
      if(!isVoiceoverPlaying || isChain) {
        if(currentVoiceOver == null){
          // Passing true stops the sound but keeps any queued chain alive.
          StopVoiceOver(true);
          currentVoiceOver = PlaySound("VoiceOver/" + gameID + "/" + name, true, false, delay);
        }else if(!isPlayingVoiceover(name, gameID)){
          StopVoiceOver(true);
          currentVoiceOver = PlaySound("VoiceOver/" + gameID + "/" + name, true, false, delay);
        }
      }
    }else{
      StopVoiceOver(true);
      currentVoiceOver = PlaySound("VoiceOver/" + gameID + "/" + name, true, false, delay);
    }
    return currentVoiceOver;
  }

  /// <summary>
  /// true keeps the queued chain, playing or not yet started. false, the default, discards the chain.
  /// </summary>
  public static void StopVoiceOver(bool stopChain = false){
    if(currentVoiceOver != null){
      currentVoiceOver.Stop();
    }
    currentVoiceOver = null;
    // A false argument always clears the flag, and true keeps its current value.
    isPlayingChain = stopChain && isPlayingChain;
    if(!isPlayingChain){
      voiceoverChain = null;
    }
  }

  public static bool isPlayingVoiceover(string name, string gameID){
    if(name != string.Empty){
      if(!voiceover.transform.FindChild(gameID + "/" + name).audio.loop){
        //For some reason AudioSource.isPlaying doesn't work for OneShots. We will add our own.
        if(Time.time - timePlaying["VoiceOver/" + gameID + "/" + name] >= voiceover.transform.FindChild(gameID + "/" + name).audio.clip.length + voiceoverGap){
          return false;
        }else{
          return true;
        }
      }else{
        return voiceover.transform.FindChild(gameID + "/" + name).audio.isPlaying;
      }
    }
    return false;
  }

  public static void PlayVoiceOverRandom(string[] name, string gameID, float delay = 0.0f, bool dontOverride = false){
    // The integer Random.Range excludes its upper bound, so any element can be picked.
    PlayVoiceOver(name[Random.Range(0, name.Length)], gameID, delay, dontOverride);
  }

  public static void PlayVoiceOverChain(string[] name, string gameID, float delay = 0.0f, bool dontOverride = false){
    // This only queues the lines. Update starts the first one, and each entry's delay applies
    // again before its own line.
    isVoiceoverPlaying = true;
    isPlayingChain = false;
    voiceoverChain = new List<string[]>();
    for(int i = 0; i < name.Length; i++){
      voiceoverChain.Add(new string[] {name[i], gameID, delay.ToString(), dontOverride.ToString()});
    }
  }

  // Update is called once per frame
  void Update () {
    // Each frame, if no line is active it starts the head entry as a chain line. Once that line is
    // past its length plus gap, it is removed and the next frame starts the next one. Emptying the
    // queue clears isVoiceoverPlaying and fires OnVOFinishCallback.
    if(voiceoverChain != null){
      if(voiceoverChain.Count > 0){
        if(!isPlayingChain){
          isPlayingChain = true;
          PlayVoiceOver(voiceoverChain[0][0], voiceoverChain[0][1], float.Parse(voiceoverChain[0][2]), bool.Parse(voiceoverChain[0][3]), true);
        }else{
          if(!isPlayingVoiceover(voiceoverChain[0][0], voiceoverChain[0][1])){
            voiceoverChain.RemoveAt(0);
            isPlayingChain = false;

            if(voiceoverChain.Count <= 0) {
              isVoiceoverPlaying = false;
              if(OnVOFinishCallback != null) {
                OnVOFinishCallback();
              }
            }
          }

        }
      }
    }
  }
}
