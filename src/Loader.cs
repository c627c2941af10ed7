using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using MIVEFEN.Localization;
using UnityEngine;
using UnityEngine.SceneManagement;


public class Loader : MonoBehaviour, IEscapeBackable {

	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so it is null once the loader is gone.
	/// </summary>
	public static Loader instance;

	public TextMesh waitLabel;
	public ProgressBar bar;

	private bool changedTextOnLoad = false;
	
	[SerializeField]
	private GameObject koreanLogo;
	[SerializeField]
	private GameObject japaneseLogo;
	
	private VersusKillswitchFetcher versusKillswitchFetcher;
	private XmasKillswitchFetcher xmasKillswitchFetcher;

	private DateTime startLoadTime;

	private List<string> strings = new List<string>();
	private SystemLanguage[] noLoadingStringLanguages = new SystemLanguage[] { SystemLanguage.Korean, SystemLanguage.Japanese };
	private List<string> usedStrings = new List<string>();
	private bool showingAd;

	void Awake(){
		instance = this;
	}
    
	IEnumerator Start(){
		this.startLoadTime = DateTime.Now;
		// The one-frame wait lets Global spawn before this object is kept across scenes.
		yield return null; // Give global a chance to spawn.

		// Loading "Menu" replaces the current scene, so this object must survive it or the Load
		// coroutine would stop halfway.
		DontDestroyOnLoad(this.gameObject);
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        
		// Menu input stays blocked until Autodestroy clears this flag.
		MenuControl.InputSuppressedByLoader = true;
		Application.backgroundLoadingPriority = ThreadPriority.High;

		// The tips are the strings table's loading_tip_1, loading_tip_2, ...
		for( int i = 1; LocalizationManager.Has( "loading_tip_" + i ); i++ ) {
			this.strings.Add( LocalizationManager.GetText( "loading_tip_" + i ) );
		}

		// Select a random selection of strings.
		for( int i = 0; i < 6; i++ ) {
			// Six tips are drawn because Load reads usedStrings up to index 5.
			this.usedStrings.Add( this.strings.PopRandom<string>() );
		}

		this.bar.Set( 0.0f );
		this.InitForLanguages();
		this.InitKillswitchFetchers();

		yield return StartCoroutine( this.Load() );
		yield return null;
		this.Autodestroy();
	}
	private void InitForLanguages() {
		SystemLanguage language = Application.systemLanguage;
		// Set logos
		this.koreanLogo.SetActive( language == SystemLanguage.Korean );
		this.japaneseLogo.SetActive( language == SystemLanguage.Japanese );

		// Show / hide loading text.
		this.waitLabel.gameObject.SetActive( !this.noLoadingStringLanguages.Contains( Application.systemLanguage ) );
	}
	
	void InitKillswitchFetchers(){
		versusKillswitchFetcher = CreationHelper.SpawnScriptInstance<VersusKillswitchFetcher>(this.transform); //Spawn it so it starts doing the request ASAP
		if(versusKillswitchFetcher.CanDownload()){ //Check if you can download killswitch, then only proceed if true
			versusKillswitchFetcher.DownloadKillswitch();
		}
		xmasKillswitchFetcher = CreationHelper.SpawnScriptInstance<XmasKillswitchFetcher>(this.transform); //Spawn it so it starts doing the request ASAP
		xmasKillswitchFetcher.DownloadKillswitch(); //Xmas killswitch always downloads
	}

	// Intercept back button from mobile device hardware.
	public void EscapeButtonAction() {
		// We can't ever escape the loading scene :)
	}

	private IEnumerator Load() {

		this.bar.Set( 0.1f );
		this.waitLabel.text = this.usedStrings[0];

		yield return null;

		// Saves stay off until Autodestroy turns them back on after the menu has loaded.
		SaveManager.SuppressSaves = true;

		this.bar.Set( 0.2f );
		yield return StartCoroutine( Global.InitCoroutine() );
		StartCoroutine( HandleVersusKillswitch() );
		StartCoroutine( HandleXmasKillswitch() );

		this.bar.Set( 0.4f );
		this.waitLabel.text = this.usedStrings[2];
		yield return null;

		yield return StartCoroutine( this.LoadMenuScene() );

		yield return StartCoroutine( WaitForInterstitialCache() );
		yield return StartCoroutine( ShowInterstitial() );

		// Runs after the menu scene and any ad, so names use the language in effect at that point.
		RaceManager.Instance.RefreshNamesForLang(LocalizationManager.CurrentLangId);
	}

	IEnumerator LoadMenuScene(){

		AsyncOperation asyncOp = SceneManager.LoadSceneAsync( "Menu" );

		while( !asyncOp.isDone ) {
			yield return null;

			// The tip changes only once, the first frame scene progress passes half.
			if( !this.changedTextOnLoad && asyncOp.progress > 0.5f ) {
				this.changedTextOnLoad = true;

				this.waitLabel.text = this.usedStrings[3];
			}

			// Maps scene progress 0..1 onto the 0.4..0.6 band of the bar, so progress 0.5 gives
			// 0.5.
			this.bar.Set( 0.4f + asyncOp.progress * 0.2f );
		}
	}
	IEnumerator WaitForPrefs() {
		if (GameServices.arePrefsReady == false) {
			while ( !GameServices.arePrefsReady ) {
				yield return null;
			}
		}
	}
	IEnumerator WaitForInterstitialCache() {
		waitLabel.text = this.usedStrings[4];
		bar.Set(0.7f);
		// The bar holds at 0.7 until the ad service finishes init, then jumps to 1.
		while (!AdManager.Instance.IsInitFinished())
		{
			yield return null;
		}
		bar.Set(1);
		waitLabel.text = this.usedStrings[5];
	}
	IEnumerator HandleVersusKillswitch(){
		while(!versusKillswitchFetcher.IsReady){ //Wait for fetcher to finish
			yield return null;
		}
		
		versusKillswitchFetcher.UpdateValueIfNecessary(); //Sane value on errors
		VersusManager.Instance.modeEnabled = versusKillswitchFetcher.versusEnabled;
		
		//If MenuControl is already loaded, refresh the visibility
		if(MenuControl.instance) {
			MenuControl.instance.RefreshTopBarVisibility();
		}
	}
	
	IEnumerator HandleXmasKillswitch(){
		while(!xmasKillswitchFetcher.IsReady){ //Wait for fetcher to finish
			yield return null;
		}
		
		GameVars.xmasEnabled = xmasKillswitchFetcher.xmasEnabled;
		
		//If MenuControl is already loaded, refresh the visibility
		if(MenuControl.instance) {
			MenuControl.instance.RefreshTopBarVisibility();
		}
	}
	
	private IEnumerator ShowInterstitial(){
		if(AdManager.Instance.IsEntryReady() && AdManager.Instance.CanShowEntryInterstitial())
		{
			// Subscribe and set showingAd before TryShowEntry so a dismissal raised during the call
			// still clears it.
			AdManager.InterstitialDismissedEvent += AdClosed;
			showingAd = true;

			if(AdManager.Instance.TryShowEntry())
			{
				// Loading does not finish until the opening ad is closed.
				while(showingAd){ //Wait for ad to close
					yield return null;
				}
			}
			else
			{
				// No ad started, so nothing will raise the dismissal; drop the handler here.
				AdManager.InterstitialDismissedEvent -= AdClosed;
			}
		}
	}

	private void AdClosed()
	{
		// The handler removes itself, so one subscription clears one ad.
		AdManager.InterstitialDismissedEvent -= AdClosed;
		showingAd = false;
	}
	
	string GetMillisSinceStart(){
		return DateTimeUtils.GetMillisBetweenDates(startLoadTime, DateTime.Now) + "ms";
	}
	string GetTag(){
		return "[Loader] ";
	}
	
	void Autodestroy(){
		SaveManager.SuppressSaves = false;

		MenuControl.InputSuppressedByLoader = false;
		if ( this.gameObject ) {
			Destroy( this.gameObject );
		}
	}
	void OnDestroy() {
		EscapeButtonHandler.Deregister(this);
		instance = null;
	}
}
