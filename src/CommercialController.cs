/*
 * Runs ads from Chartboost, AdMob (through Prime31) and Unity Ads. SDK events set "loaded" flags,
 * and the show methods read those flags. For rewarded video, AfterInitInstance maps each name in
 * rewardOrder to a show method. ShowRewardVideo then tries them in order, stores the caller's
 * callback in _rewardReturn, and SDK handlers later call it with whether the video was watched.
 * For interstitials, ShowUpInterstitial starts caching and RunCommercial polls every 0.05 s with
 * Invoke until an ad is ready, then shows it once the remaining delay has passed. Awake must
 * subscribe the handlers before Start requests rewarded videos, so that load events are caught.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using ChartboostSDK;
using Prime31;

public class CommercialController : Singleton<CommercialController> {
	#region public variables
	public string	adMobAndroidSID = string.Empty;
	public string	adMobIOSID = string.Empty;
	
	public string	adMobAndroidBannerSID = string.Empty;
	public string	adMobIOSBannerSID = string.Empty;
	
	public string	adMobAndroidRewardSID = string.Empty;
	public string	adMobIOSRewardSID = string.Empty;

	public string	adColonyIOSAppVer = string.Empty;
	public string	adColonyIOSAppID = string.Empty;
	public string	adColonyIOSinterctID = string.Empty;
	public string	adColonyIOSRewardID = string.Empty;

	public string	adColonyAndroidAppVer = string.Empty;
	public string	adColonyAndroidAppID = string.Empty;
	public string	adColonyAndroidinterctID = string.Empty;
	public string	adColonyAndroidRewardID = string.Empty;

	public string 	unityAdsAndroidID = string.Empty;
	public string	unityAdsIOSID = string.Empty;

	public string	kindleAdsAppID = string.Empty;

	public string	supersonicRewardedID = string.Empty;
	#endregion

	#region private variables
	/// <summary>
	/// Chartboost location name for interstitials; caching and showing both use it, so they target
	/// the same cached ad.
	/// </summary>
	private string chartboostArea = "After Run";
	/// <summary>
	/// Seconds to wait before an interstitial; ShowUpInterstitial overwrites it with its argument.
	/// </summary>
	private float delayInters = 4;
	#endregion
	
	#region get-set fields
	private bool isChartintersLoaded = false;
	/// <summary>
	/// True while a Chartboost interstitial or rewarded video is shown; close and dismiss handlers
	/// reset it.
	/// </summary>
	public bool isChartBostOnScreen { get; private set; }
	#endregion

	#region private fields
	/// <summary>
	/// When true, StartLoadInterstitial, ShowBanner and ShowUpInterstitial do nothing.
	/// </summary>
	private bool isCommercialSkip = false;
	/// <summary>
	/// Set by EndUpAllCommercial so TryToRunCommercial stops rescheduling; ShowUpInterstitial
	/// clears it.
	/// </summary>
	private bool isEndUpCommercial = false;
	private bool isAdMobRewardLoaded = false;
	private bool isCharRewardLoaded = false;
	/// <summary>
	/// Reset when a Chartboost video starts and set by the completion event; the dismiss handler
	/// reports this value.
	/// </summary>
	private bool isCharRewardComplited = false;
	
	/// <summary>
	/// Remaining delay in seconds; each poll subtracts repeatCheckInters and it is clamped at 0.
	/// </summary>
	private float timeInters;
	
	private static float delayToShowAdColony = 3.5f;
	private static float repeatCheckInters = 0.05f; 
	/// <summary>
	/// Becomes true delayToShowAdColony seconds after ShowUpInterstitial, through AdcolonyAllowed.
	/// </summary>
	private bool canShowAdColony = false;
	private bool isAdColonyInterReady = false;
	private bool isAdColonyRewardReady = false;
	#endregion

	#region reward order
	public delegate void RewardReturn(bool isWatched);
	/// <summary>
	/// Single callback slot; each successful show call overwrites it, so only the latest caller
	/// gets the result.
	/// </summary>
	protected RewardReturn _rewardReturn = null;
	protected delegate bool OrderVideoCallBack(RewardReturn rewardReturn);
	
	/// <summary>
	/// Names must match the cases in AfterInitInstance; an unmatched name gets no dictionary entry,
	/// and ShowRewardVideo's lookup then throws KeyNotFoundException.
	/// </summary>
	public string[] rewardOrder = new string[] { "chartboost", "admob", "unityads", "supesonic", "adcolony" };
	
	protected System.Collections.Generic.Dictionary<string, OrderVideoCallBack> rewardVideoorderCallBacks = new System.Collections.Generic.Dictionary<string, OrderVideoCallBack>();

	/// <summary>
	/// A duplicate name in rewardOrder makes Dictionary.Add throw ArgumentException.
	/// </summary>
	public override void AfterInitInstance()
	{
		foreach (var provider in rewardOrder) {
			switch(provider)
			{
				case "chartboost":
					rewardVideoorderCallBacks.Add(provider, ShowRewardVideoChartBoost);
					break;
				case "admob":
					rewardVideoorderCallBacks.Add(provider, ShowRewardVideoAdMob);
					break;
				case "unityads":
					rewardVideoorderCallBacks.Add(provider, ShowRewardVideoUnityAds);
					break;
				case "supesonic":
					rewardVideoorderCallBacks.Add(provider, ShowRewardVideoSuperSonic);
					break;
				case "adcolony":
					rewardVideoorderCallBacks.Add(provider, ShowRewardVideoAdColony);
					break;
			}
		}
		
		// Starts the interstitial countdown at the default delay.
		timeInters = delayInters;
		isChartBostOnScreen = false;
		
		if (Advertisement.isSupported)
			Advertisement.Initialize(unityAdsAndroidID, false);
	}
	#endregion

	#region unity events
	void Awake () {
		
		InitInstance();
		
		Chartboost.didCacheInterstitial += didCacheInterstitial;
		Chartboost.didCloseInterstitial += didCloseInterstitial;
		Chartboost.didFailToLoadInterstitial += didFailedInterstitial;
		// Dismissal routes to the close handler too, so the time scale is restored on either
		// event.
		Chartboost.didDismissInterstitial += didCloseInterstitial;
		Chartboost.didDisplayInterstitial += didDisplayInterstitial;
		
		Chartboost.didCompleteRewardedVideo += didCompliteRewardVideo;
		Chartboost.didCacheRewardedVideo += didCacheRewardVideo;
		Chartboost.didDismissRewardedVideo += didDismissRewardedVideo;
		Chartboost.didFailToLoadRewardedVideo += didFailedToLoadRewardVideo;
		Chartboost.didClickRewardedVideo += didClickRewardVideo;
		
		// Caches the first interstitial up front so RunCommercial can find it ready.
		Chartboost.cacheInterstitial(CBLocation.locationFromName(chartboostArea));
		
		Prime31.AdMob.receivedAdEvent += SuccessAdMobBanner;
		Prime31.AdMob.failedToReceiveAdEvent += FailedAdMobBanner;
		
		Prime31.AdMob.rewardBasedAdReceivedEvent += didCacheAdMobRewardVideo;
		Prime31.AdMob.rewardBasedAdFailedEvent += didCacheFailedAdMobRewardVideo;
		
		Prime31.AdMob.rewardBasedAdRewardedUserEvent += didSuccsedAdMobRewardVideo;
	}
	
	void Start()
	{
		// Runs after Awake has wired the AdMob and Chartboost reward events.
		CacheRewardVideo();
	}
	#endregion

	#region event callBack
	/// <summary>
	/// Compares only against the Android zone IDs; flags are set to true here and never cleared.
	/// </summary>
	public void OnAdAvailabilityChange( bool availability, string zoneId  ) {
		
		if( availability && zoneId == adColonyAndroidinterctID ) {
			isAdColonyInterReady = true;
			Debug.Log("AdColony: isAdColonyInterReady=" + isAdColonyInterReady);
		}else if (availability && zoneId == adColonyAndroidRewardID){
			isAdColonyRewardReady = true;
			Debug.Log("AdColony: isAdColonyRewardReady=" + isAdColonyRewardReady);
		}
	}
	
	public void SuccessAdMobBanner() {
		Debug.Log("SuccessAdMobBanner: OK");
	}
	
	public void FailedAdMobBanner( string str ) {
		Debug.Log("FailedAdMobBanner: " + str);
	}
	
	/// <summary>
	/// Forwards the result to the stored callback when one is set.
	/// </summary>
	void OnV4VCResult(bool success, string name, int amount) {
		if (success)
		{
			Debug.Log( "V4VC SUCCESS: name = " + name + ", amount = " + amount );
			
			if( _rewardReturn != null )
				_rewardReturn(true);
		}
		else
		{
			Debug.LogWarning( "V4VC FAILED!" );
			
			if( _rewardReturn != null )
				_rewardReturn(false);
		}
	}
	#region AdMob
	private void didCacheAdMobRewardVideo()
	{
		Debug.Log("didCacheAdMobRewardVideo");
		isAdMobRewardLoaded = true;
	}
	private void didCacheFailedAdMobRewardVideo( string type )
	{
		Debug.Log("didCacheFailedAdMobRewardVideo type=" + type);
		isAdMobRewardLoaded = false;
	}
	private void didSuccsedAdMobRewardVideo( string type, float value )
	{
		Debug.Log("admob rewarded type=" + type + " value=" + value);
		if( _rewardReturn != null)
			_rewardReturn(value > 0);
	}
	#endregion
	
	#region chartBost
	private void didClickRewardVideo(CBLocation location)
	{
		Debug.Log("didClickRewardVideo");
	}
	
	private void didFailedToLoadRewardVideo( CBLocation location, CBImpressionError error ) {
		isCharRewardLoaded = false;
	}
	
	private void didFailedRewardVideo( CBLocation location )
	{
		isCharRewardComplited = false;
		
		if(_rewardReturn != null)
			_rewardReturn(isCharRewardComplited);
	}

	/// <summary>
	/// Reports the completion flag; if the completion event did not fire before dismissal, the
	/// caller gets false.
	/// </summary>
	private void didDismissRewardedVideo( CBLocation location ) {
		Debug.Log("didDismissRewardedVideo: " + location);
		isChartBostOnScreen = false;
		
		if( _rewardReturn != null )
			_rewardReturn(isCharRewardComplited);
	}

	private void didCompliteRewardVideo( CBLocation location, int coin ) {
		Debug.Log( "didCompliteRewardVideo: " + location + " reward="+coin );
		isCharRewardComplited = true;
	}

	private void didCacheRewardVideo( CBLocation location ) {
		isCharRewardLoaded = true;
	}
	#endregion


	/// <summary>
	/// Called from Start and after every ShowRewardVideo, so the next video is requested right
	/// away.
	/// </summary>
	public void CacheRewardVideo()
	{
		Chartboost.cacheRewardedVideo(CBLocation.MainMenu);
		AdMob.requestRewardBasedAd(adMobIOSRewardSID, adMobAndroidRewardSID);
	}

	/// <summary>
	/// Returns true only when a video is cached; the state is set before showing so the dismiss
	/// handler reports this viewing.
	/// </summary>
	bool ShowRewardVideoChartBoost(RewardReturn rewardReturn = null)
	{
		if (isCharRewardLoaded)
		{
			isCharRewardComplited = false;
			isChartBostOnScreen = true;
			this._rewardReturn = rewardReturn;
			
			Chartboost.showRewardedVideo( CBLocation.MainMenu );
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Finished reports true; Skipped or Failed reports false. Passing null shows the default
	/// placement.
	/// </summary>
	bool ShowRewardVideoUnityAds(RewardReturn rewardReturn = null)
	{
		if (Advertisement.IsReady())
		{
			this._rewardReturn = rewardReturn;
			ShowOptions options = new ShowOptions();
			options.resultCallback = (result) => {
					Debug.Log(result.ToString());
					if (this._rewardReturn != null)
					{
						this._rewardReturn (result == ShowResult.Finished);
					}
				};
			Advertisement.Show(null, options);
			return true;
		}
		return false;	
	}

	/// <summary>
	/// Always returns false, so ShowRewardVideo moves on to the next provider.
	/// </summary>
	bool ShowRewardVideoSuperSonic(RewardReturn rewardReturn = null)
	{
		return false;
	}

	/// <summary>
	/// Always returns false, like the SuperSonic method.
	/// </summary>
	bool ShowRewardVideoAdColony(RewardReturn rewardReturn = null)
	{
		return false;
		
	}

	/// <summary>
	/// The result arrives later through didSuccsedAdMobRewardVideo.
	/// </summary>
	bool ShowRewardVideoAdMob(RewardReturn rewardReturn = null)
	{
		if (isAdMobRewardLoaded)
		{
			this._rewardReturn = rewardReturn;
			AdMob.showRewardBasedAd();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Tries providers in rewardOrder and stops at the first that accepts. Example: with the
	/// default order, if Chartboost has nothing cached but AdMob does, AdMob is shown.
	/// </summary>
	public bool ShowRewardVideo(RewardReturn rewardReturn = null)
	{
		// A no-op callback keeps _rewardReturn non-null for the handlers.
		if (rewardReturn == null)
			rewardReturn = DefaultRewardCallBack;

		bool isAwailable = false;

		foreach (var provider in rewardOrder)
		{
			if (rewardVideoorderCallBacks[provider](rewardReturn))
			{
				isAwailable = true;
				break;
			}
		}

		CacheRewardVideo();

		if (!isAwailable)
			Debug.Log("NoRewardVideoCached");
		else 
			Debug.Log("ShowRewardVideoCached");
		
		return isAwailable;
	}

	/// <summary>
	/// Checks only Chartboost, AdMob and Unity Ads readiness.
	/// </summary>
	public bool IsRewardVideoAwailable()
	{
		return isCharRewardLoaded || isAdMobRewardLoaded || Advertisement.IsReady();
	}

	/// <summary>
	/// Rotates the order left by one: [a,b,c,d,e] becomes [b,c,d,e,a]. An empty array throws
	/// IndexOutOfRangeException when the first element is moved to the last slot.
	/// </summary>
	public string RoolRewardOrder()
	{
		string[] newOrder = new string[rewardOrder.Length];
		for (int i=0; i<rewardOrder.Length-1; i++) {
			newOrder[i] = rewardOrder[i+1];
		}
		newOrder[rewardOrder.Length-1] = rewardOrder[0];

		rewardOrder = newOrder;
		string debugOrder = string.Empty;
		foreach (var provider in rewardOrder)
		{
			debugOrder = debugOrder + provider+"; \n";
		}
		Debug.Log("debugOrder : "+debugOrder);
		return debugOrder;
	}
	
	private void didCloseInterstitial( CBLocation location ) {
		Debug.Log("didCloseInterstitial: " + location);
		isChartBostOnScreen = false;
		// Undoes the pause set in RunChart.
		Time.timeScale = 1; 
	}
	
	private void didCacheInterstitial( CBLocation location ) {
		Debug.Log("didCacheInterstitial: " + location);
		isChartintersLoaded = true;
	}
	
	private void didFailedInterstitial( CBLocation location, CBImpressionError error ) {
		Debug.Log("didFailedInterstitial: " + error);
	}
	
	/// <summary>
	/// Requests an AdMob interstitial only when Chartboost has none cached; Chartboost is re-cached
	/// in either case.
	/// </summary>
	public void StartLoadInterstitial() {
		if( !isCommercialSkip ) {
			if( ! isChartintersLoaded ) {
				AdMob.requestInterstitial(adMobAndroidSID, adMobIOSID);
			}
			
			Chartboost.cacheInterstitial( CBLocation.locationFromName(chartboostArea) );
		}
	}
	
	public void ShowBanner() {
		if( !isCommercialSkip ) {
			Prime31.AdMob.createBanner(adMobIOSBannerSID, adMobAndroidBannerSID, Prime31.AdMobBanner.SmartBanner, Prime31.AdMobLocation.TopCenter);
		}
	}
	
	/// <summary>
	/// Stops further polling, but a runner already scheduled by Invoke still fires.
	/// </summary>
	public void EndUpAllCommercial() {
		Debug.Log("EndUpAllCommercial");
		isEndUpCommercial = true;
		
		HideBanner();
	}

	public void HideBanner()
	{
		Prime31.AdMob.destroyBanner();
	}
	
	private void RunChart() {
		// Pauses the game while the interstitial is up; didCloseInterstitial resumes it.
		Time.timeScale = 0;
		Chartboost.showInterstitial( CBLocation.locationFromName(chartboostArea) );
		// Cleared so the next cycle waits for a fresh cache event.
		isChartintersLoaded = false;
	}
	
	private void didDisplayInterstitial( CBLocation location ) {
		isChartBostOnScreen = true;
		Debug.Log("didDisplayInterstitial = " + location);
	}
	
	private void RunAdMob() {
		AdMob.displayInterstitial();
	}
	
	private void RunAdColony() {
	}
	
	private void RunAmazon() {
	}
	
	/// <summary>
	/// With a 4 s delay, the countdown reaches 0 after about 80 polls of 0.05 s.
	/// </summary>
	private void TryToRunCommercial() {
		timeInters -= repeatCheckInters;
		if( timeInters < 0 )
			timeInters = 0;
		
		if( ! isEndUpCommercial )
			RunCommercial();
	}
	
	/// <summary>
	/// Priority is Chartboost, then AdMob. The chosen runner is delayed by the remaining
	/// timeInters, so an ad that is ready with 1.2 s left shows after 1.2 s. The Amazon and
	/// AdColony flags are local false values, so those branches are not taken.
	/// </summary>
	private void RunCommercial() {
		bool amazonInters = false;
		bool admobInters = AdMob.isInterstitialReady();
		bool adColonyInters = false;
		
		if( amazonInters ) {
			Debug.Log("RunAmazon");
			Invoke("RunAmazon", timeInters);
		}
		else if( isChartintersLoaded ) {
			Debug.Log("RunChart");
			Invoke("RunChart", timeInters);
		}
		else if( admobInters ) {
			Debug.Log("RunAdMob");
			Invoke("RunAdMob", timeInters);
		}
		else if( timeInters == 0 && canShowAdColony && adColonyInters ) {
			Debug.Log("RunAdColony");
			Invoke("RunAdColony", timeInters);
		}
		else {
			Invoke("TryToRunCommercial", repeatCheckInters);
		}
	}
	
	#region public methods
	public void ShowUpInterstitial( float delayInters ) {
		Debug.Log("ShowUpInterstitial");
		
		// Caching starts before the countdown so an ad can arrive during the delay.
		StartLoadInterstitial();
		
		this.delayInters = delayInters;
		
		if( ! isCommercialSkip ) {
			isEndUpCommercial = false;
			timeInters = delayInters;
			canShowAdColony = false;

			// The AdColony branch in RunCommercial also needs this flag.
			Invoke("AdcolonyAllowed", delayToShowAdColony);
			
			RunCommercial();
		}
	}
	#endregion
	
	private void AdcolonyAllowed() {
		canShowAdColony = true;
	}

	/// <summary>
	/// Default no-op target for ShowRewardVideo.
	/// </summary>
	public void DefaultRewardCallBack(bool isOk)
	{
	}
	#endregion
}
