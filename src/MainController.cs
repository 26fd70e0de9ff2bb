/*
 * Persists across scenes and owns full-screen fades and scene switching. FadeIn tweens every fade
 * sprite to transparent and FadeOut tweens it back to opaque. Each finished tween calls
 * FadeInComplete or FadeOutComplete, which invoke the OnFadeInCallback or OnFadeOutCallback chain,
 * so handlers that must run once remove themselves. A scene change goes through FadeOutToScene,
 * FadeOut and LoadNextScene. From there it reaches LoadNextSceneComplete either directly or by way
 * of the Loading scene; that method adds the target scene and fades back in. Update also counts
 * idle seconds once inactiveIncrement is zero or more.
 */
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;
using Holoville.HOTween.Plugins;

public class MainController : MonoBehaviour {
					 
	[HideInInspector]
	public bool playMovies;
	[HideInInspector]
	public bool firstTimeMovies;
	[HideInInspector]
	public int previousGame;
	[HideInInspector]
	public int endType;
	
    public GameObject FPS;
	
	public tk2dCamera cam;
	public Splash splash;

    public tk2dSprite[] fades;
    public tk2dSlicedSprite[] slicefades;
	TweenParms fadeInTweenParms;
	TweenParms fadeOutTweenParms;
	
    public delegate void FadeInCallback();
    FadeInCallback _OnFadeInCallback;
    public FadeInCallback OnFadeInCallback
    {
        get
        {
            return _OnFadeInCallback;
        }
        set
        {
            _OnFadeInCallback = value;
        }
    }

    public delegate void FadeOutCallback();
    FadeOutCallback _OnFadeOutCallback;
    public FadeOutCallback OnFadeOutCallback
    {
        get
        {
            return _OnFadeOutCallback;
        }
        set
        {
            _OnFadeOutCallback = value;
        }
    }
	
	[HideInInspector]public bool firstLoad;
	string nextSceneName;
	/// <summary>
	/// The length in seconds of each fade tween, in both directions.
	/// </summary>
	float faderTime = 0.75f;
	
	[HideInInspector]
	public float garbageCollectTime = 0.5f;
	
    public static string loadedScene = string.Empty;
    
	[HideInInspector]public string levelName = string.Empty;
	[HideInInspector] public int worldIndex = 1;
	[HideInInspector]
	public int currentSlot = -1;
    [HideInInspector]
    public string movieName = string.Empty;
   
	[HideInInspector]public string movieGame = string.Empty;
	[HideInInspector]public float inactiveTimer;
	/// <summary>
	/// A negative value disables idle counting; idleMachine only advances it from zero upward.
	/// </summary>
	[HideInInspector]public float inactiveIncrement = -1;

	[HideInInspector] public bool WaitUntilFullyLoaded = false;

	[HideInInspector]public SaveManager saveManager;
    [HideInInspector]public SoundManager soundManager;
	
	public static string levelURL = "http://stage.studio.example/game/ptp/"; 
	
	public static string flurryID = "YOUR_FLURRY_API_KEY";
	public static string appID = "YOUR_APP_STORE_ID";
    public static string facebookURL = "http://www.facebook.com/";
    public static string twitterURL = "http://twitter.com/";
    public static string messageShare = "We just enjoyed playing Phil The Pill and wanted to share our experience!";
    public static string appURL = "https://itunes.apple.com/" + appID;
	
    /// <summary>
    /// Accumulates frame time and adds one to inactiveTimer for each full second. Any time past 1
    /// is dropped, so 0.98 plus 0.03 resets to 0 and adds 1.
    /// </summary>
    private void idleMachine()
    {
        if (inactiveIncrement >= 0)
        {
	        inactiveIncrement += Time.deltaTime;
            if (inactiveIncrement >= 1)
			{
		        inactiveIncrement = 0;
		        inactiveTimer += 1;
	        }
        }
    }
	
	void Update()
	{
		idleMachine();
	}
	
	public void Start()
	{
		// Keeps this controller and its fade and callback state alive through LoadLevel calls,
		// including the switch to the Loading scene.
		DontDestroyOnLoad(this);

        soundManager = (SoundManager)FindObjectOfType(typeof(SoundManager));
		
		saveManager = (SaveManager)FindObjectOfType(typeof(SaveManager));

        // The first completed fade-in starts the splash and the first completed fade-out destroys
        // it.
        OnFadeInCallback += DoSplash;
		OnFadeOutCallback += KillSplash;
        FadeIn();
		
	}
	
	void OnApplicationQuit ()
	{
	}

    void OnApplicationPause(bool pauseStatus)
    {
        
    }
	
	void DoSplash()
	{
		// FadeInComplete fires once per fade sprite, so removing this handler first makes
		// splash.Go run only once.
		OnFadeInCallback -= DoSplash;
		splash.Go();
	}

	void KillSplash()
	{
		OnFadeOutCallback -= KillSplash;
		if(splash != null)
		{
			Destroy(splash.gameObject);
		}
	}
	
	public void FadeIn()
	{
        foreach (var item in fades)
        {
		    // The sprite's name serves as its tween id, so killing by name stops any running fade
		    // on it and a fade-in and fade-out never fight over the colour.
		    HOTween.Kill(item.name);
            
            fadeInTweenParms = new TweenParms();
		    fadeInTweenParms.Ease(EaseType.EaseInOutQuad);
            // Only alpha changes; each fade keeps its own RGB.
            fadeInTweenParms.Prop("color", new Color(item.color.r, item.color.g, item.color.b,0));
		    fadeInTweenParms.OnComplete(FadeInComplete);
            fadeInTweenParms.Id(item.name);
            HOTween.To(item, faderTime, fadeInTweenParms);
        }

        foreach (var item in slicefades)
        {
		    HOTween.Kill(item.name);
            
            fadeInTweenParms = new TweenParms();
		    fadeInTweenParms.Ease(EaseType.EaseInOutQuad);
            fadeInTweenParms.Prop("color", new Color(item.color.r, item.color.g, item.color.b, 0));
		    fadeInTweenParms.OnComplete(FadeInComplete);
            fadeInTweenParms.Id(item.name);
            HOTween.To(item, faderTime, fadeInTweenParms);
        }



	}
	
	void FadeInComplete()
	{
        // The hidden fade objects are reactivated by FadeOut. With empty fades and slicefades
        // arrays no tween starts, so this method and the callbacks never run.
        foreach (var item in fades)
        {
            item.gameObject.SetActive(false);
        }
        foreach (var item in slicefades)
        {
            item.gameObject.SetActive(false);
        }
		
		if(OnFadeInCallback != null)
		{
            OnFadeInCallback();
		}
	}
	
	public void FadeOut(float delay = 0)
	{
        foreach (var item in fades)
        {
            HOTween.Kill(item.name);
			// Reactivated because FadeInComplete left it inactive.
			item.gameObject.SetActive(true);
		    fadeOutTweenParms = new TweenParms();
		    fadeOutTweenParms.Delay(delay);
		    fadeOutTweenParms.Ease(EaseType.EaseInOutQuad);
            fadeOutTweenParms.Prop("color", new Color(item.color.r, item.color.g, item.color.b, 1));
		    fadeOutTweenParms.OnComplete(FadeOutComplete);
            fadeOutTweenParms.Id(item.name);
            HOTween.To(item, faderTime, fadeOutTweenParms);
        }

        foreach (var item in slicefades)
        {
            HOTween.Kill(item.name);
            item.gameObject.SetActive(true);
            fadeOutTweenParms = new TweenParms();
            fadeOutTweenParms.Delay(delay);
            fadeOutTweenParms.Ease(EaseType.EaseInOutQuad);
            fadeOutTweenParms.Prop("color", new Color(item.color.r, item.color.g, item.color.b, 1));
            fadeOutTweenParms.OnComplete(FadeOutComplete);
            fadeOutTweenParms.Id(item.name);
            HOTween.To(item, faderTime, fadeOutTweenParms);
        }
	}

    /// <summary>
    /// Keeps movieName only when it is set, firstTimeMovies is false and playMovies is true; every
    /// other case clears it.
    /// </summary>
    void PlayMovie()
    {
        if (movieName != string.Empty)
        {

            if (!firstTimeMovies)
            {
                if (!playMovies)
                {
                    movieName = string.Empty;
                }
            }
            else
            {
                movieName = string.Empty;
            } 
        }
		else
        {
            movieName = string.Empty;
        }
    }
	
	void FadeOutComplete()
	{
        SoundManager.StopVoiceOver(false);
        PlayMovie();	
		if(OnFadeOutCallback != null)
		{
			OnFadeOutCallback();
		}
	}

	public void FadeOutToScene(string sceneName, float delay = 0, bool WaitUntilLoaded = false)
	{
		WaitUntilFullyLoaded = WaitUntilLoaded;
		// The Loading scene waits with WaitForSeconds, which uses scaled time and would stall at a
		// time scale of 0.
		Time.timeScale = 1;
		nextSceneName = sceneName;
		// LoadNextScene runs when the fade-out finishes and removes itself, so later fade-outs do
		// not load a scene again.
		OnFadeOutCallback += LoadNextScene;
		FadeOut(delay);
	}
	
	void LoadNextScene()
	{
		OnFadeOutCallback -= LoadNextScene;
        // With firstLoad set, the target scene is added at once. Otherwise the Loading scene
        // replaces the current one, and its LoadingController calls LoadNextSceneComplete after
        // its wait.
        if (firstLoad)
        {
            LoadNextSceneComplete();
        }
        else
        {
            Application.LoadLevel("Loading");
        }
	}

    public void LoadNextSceneComplete()
    {
		if(nextSceneName != null)
		{
            // The load is additive, so objects already in the scene stay; LoadingController
            // destroys its own object afterward.
            Application.LoadLevelAdditive(nextSceneName);
			loadedScene = nextSceneName;
		
            switch (loadedScene)
            {
                case "Title":

                    break;
                case "Game":
                    break;
            }
		}
        // When WaitUntilFullyLoaded is set, the screen stays covered until FadeIn is called
        // elsewhere.
        if (!WaitUntilFullyLoaded)
        {
            FadeIn();
        }
    }

    public void ToggleMute()
    {
        Debug.Log("ToggleMute");
    }
}
