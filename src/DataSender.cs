/*
 * Captures the camera view into a PNG, optionally with a watermark, and hands it to Android's
 * share chooser. It also opens store and Facebook pages through Android intents. A screenshot goes
 * from the camera into renderTexure, is copied into screenShot by ReadPixels, gets watermarked, is
 * written to persistent storage, and is then sent as a file URI in an ACTION_SEND intent.
 * PreMakeScreenShoot can render ahead of time; the next GetScreenshot reuses that render, and
 * SendTWMess clears it afterwards. FaceBookLikePage records when the page opened, and
 * OnApplicationPause uses the time away to decide whether to store a like.
 */
using System;
using System.IO;
using UnityEngine;


public class DataSender : MonoBehaviour
/*Attach this script to an empty camera*/
{
	/// <summary>
	/// Falls back to the Camera on the same GameObject when none is assigned in the inspector;
	/// PreMakeScreenShoot and GetScreenshot render through it.
	/// </summary>
	void Awake ()
	{
		if (_camera == null) {
			_camera = GetComponent<Camera> ();
		}
	}

	/// <summary>
	/// Textures are sized to the screen once here, and they keep that size later unless callers
	/// pass newRenderTex or newScreenTex.
	/// </summary>
	void Start ()
	{
		if (renderTexure == null) {
			renderTexure = new RenderTexture (Screen.width, Screen.height, 24);
		}

		if (screenShot == null) {
			screenShot = new Texture2D (Screen.width, Screen.height, TextureFormat.RGB24, false);
		}
	}

	string _text = string.Empty;
	/// <summary>
	/// Holds the callback for the current share; each ShareToTwitter call replaces it, and the
	/// result handlers clear it after one invoke.
	/// </summary>
	protected ConfirmReturn _confirmReturn = null;
	[SerializeField]
	private Camera _camera;
	[SerializeField]
	private RenderTexture renderTexure;
	[SerializeField]
	private Texture2D screenShot;
	public Texture2D watermark;
	[SerializeField]
	private string faceBookPage;
	public RenderTexture lastPreMakeRenderTex = null;
	public delegate void ConfirmReturn (bool isSucceed);

	public void ShareToTwitter (string text, ConfirmReturn confirmReturn=null, bool newScreenTex = false)
	{
		// The text is stored in a field because SendTWMess reads _text rather than taking it as a
		// parameter.
		_confirmReturn = confirmReturn;
		_text = text;
		SendTWMess (newScreenTex);
	}

	public void PreMakeScreenShoot (bool newRenderTex = false)
	{
		// When true, the old texture is destroyed and a new one is built at the current screen
		// size; otherwise the existing one is reused.
		if (newRenderTex) {
			if (renderTexure != null) {
				Destroy (renderTexure);
			}
			renderTexure = new RenderTexture (Screen.width, Screen.height, 24);
		} else if (renderTexure == null) {
			renderTexure = new RenderTexture (Screen.width, Screen.height, 24);
		}
		_camera.targetTexture = renderTexure;
		_camera.Render ();
		// The camera is detached after one manual Render so it goes back to drawing to the screen.
		_camera.targetTexture = null;
		lastPreMakeRenderTex = renderTexure;
	}

	public void RateTheGame (string androidId, string iosID)
	{
		AndroidJavaClass uriClass = new AndroidJavaClass ("android.net.Uri");  
		AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject> ("parse", "market://details?id=" + androidId);

		AndroidJavaClass intentClass = new AndroidJavaClass ("android.content.Intent");  
		AndroidJavaObject intentObject = new AndroidJavaObject ("android.content.Intent");
		intentObject.Call<AndroidJavaObject> ("setAction", intentClass.GetStatic<string> ("ACTION_VIEW"));
		intentObject.Call<AndroidJavaObject> ("setData", uriObject);

		AndroidJavaClass unity = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject> ("currentActivity");
		currentActivity.Call ("startActivity", intentObject); 
	}
	bool isStartRate = false;
	bool isShareCheck = false;
	DateTime likePageOpenTime;
	[SerializeField]
	private float onCancelCheckDelay = 1.5f;
	/// <summary>
	/// Seconds the user must stay away from the app after opening the page for a like to be
	/// counted.
	/// </summary>
	float timeToConfirmLike = 7f;
	public void FaceBookLikePage()
	{
		likePageOpenTime = DateTime.Now;

		AndroidJavaClass uriClass = new AndroidJavaClass ("android.net.Uri");  
		AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject> ("parse", 
			faceBookPage);

		AndroidJavaClass intentClass = new AndroidJavaClass ("android.content.Intent");  
		AndroidJavaObject intentObject = new AndroidJavaObject ("android.content.Intent");
		intentObject.Call<AndroidJavaObject> ("setAction", intentClass.GetStatic<string> ("ACTION_VIEW"));
		intentObject.Call<AndroidJavaObject> ("setData", uriObject);


		AndroidJavaClass unity = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject> ("currentActivity");
		currentActivity.Call ("startActivity", intentObject); 

		// These flags arm the check in OnApplicationPause. The open time is taken before launching
		// the page, so awayTime also covers the app switch.
		isStartRate = true;
		isShareCheck = true;
	}

	void OnApplicationPause(bool focusStatus)
	{
		TimeSpan awayTime = DateTime.Now - likePageOpenTime;

		// Unity passes false when the app resumes, so this runs on return. For example, resuming
		// 10 s after opening gives 10 >= 7 and stores FaceBookLiked = 1, while resuming after 3 s
		// logs no like. Both branches clear isStartRate, so only the first return after each
		// FaceBookLikePage call is judged.
		if(isShareCheck && !focusStatus && awayTime.TotalSeconds>0.1f && isStartRate)
		{
			if(awayTime.TotalSeconds>=timeToConfirmLike)
			{
				isStartRate = false;

				SPlayerPrefs.SetInt("FaceBookLiked", 1);
				Debug.Log("added for like");
			}
			else
			{
				isStartRate = false;
				Debug.Log("NOT added for like. NO LIKE");
			}
		}
	}

	void SendTWMess (bool newScreenTex)
	{
		var shot = GetScreenshot (newScreenTex);
		// Dropping the pre-made render makes later shares draw a fresh frame unless
		// PreMakeScreenShoot runs again.
		lastPreMakeRenderTex = null;
		Byte[] bytes = shot.EncodeToPNG ();
		string filePath = ScreenShotName ();
		// Every share overwrites the same screen.png under persistentDataPath.
		File.WriteAllBytes (filePath, bytes);

		AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");  
		AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject> ("parse", "file:///" + filePath);

		AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");  
		AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
		intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
		intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), _text);
		intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), _text);
		intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
		intentObject.Call<AndroidJavaObject>("setType", "image/*");

		AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject jChooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, "share via");
		currentActivity.Call("startActivity", jChooser);
	}

	void ShareCancelEvent()
	{
		if(_confirmReturn!=null)
		{
			// The callback is invoked once and then dropped, so a repeated event does nothing.
			_confirmReturn.Invoke(false);
			_confirmReturn = null;
		}
	}

	void ShareSucseesEvent(string type)
	{
		if(_confirmReturn!=null)
		{
			_confirmReturn.Invoke(true);
			_confirmReturn = null;
		}
	}

	public string ScreenShotName ()
	{
		return Path.Combine (Application.persistentDataPath, "screen.png");
	}

	public Texture2D GetScreenshot (bool newScreenTex)
	{
		// A render made earlier by PreMakeScreenShoot is reused; without one the camera draws the
		// current frame into the render texture now.
		if (lastPreMakeRenderTex != null) {
			renderTexure = lastPreMakeRenderTex;
		} else {
			_camera.targetTexture = renderTexure;
			_camera.Render ();
			_camera.targetTexture = null;
		}
		// ReadPixels below copies from RenderTexture.active, so the render texture must be active
		// before the read and is reset afterwards.
		RenderTexture.active = renderTexure;
		if(newScreenTex)
		{
			if (screenShot != null) {
				Destroy (screenShot);
			}
			screenShot = new Texture2D (Screen.width, Screen.height, TextureFormat.RGB24, false);
		}

		if (screenShot == null) {
			screenShot = new Texture2D (Screen.width, Screen.height, TextureFormat.RGB24, false);
		}
		screenShot.ReadPixels (new Rect (0, 0, Screen.width, Screen.height), 0, 0);
		screenShot.Apply ();
		Camera.main.targetTexture = null;
		RenderTexture.active = null;
		if (watermark != null) {
			// Scaling is done on a copy, so the watermark asset keeps its size.
			Texture2D watermarkT = Instantiate (watermark);
			if (Screen.width > Screen.height) {
				// Example: on a 1920x1080 screen with a 512x256 watermark, the ratio is min(3.75,
				// 4.22) = 3.75, and the size becomes 512*3.75/3.5 = 548 by 256*3.75/3.5 = 274.
				// Portrait screens use the larger 2.75 divisor instead.
				float resultRatio = Mathf.Min (Screen.width / (float)watermarkT.width, Screen.height / (float)watermarkT.height);
				TextureScale.Bilinear (watermarkT, (int)(watermarkT.width * resultRatio / 3.5f), (int)(watermarkT.height * resultRatio / 3.5f));
			} else {
				float resultRatio = Mathf.Min (Screen.width / (float)watermarkT.width, Screen.height / (float)watermarkT.height);
				TextureScale.Bilinear (watermarkT, (int)(watermarkT.width * resultRatio / 2.75f), (int)(watermarkT.height * resultRatio / 2.75f));
			}
			// With the numbers above, x = max(1015, 1920-548) = 1372 and y = min(594+274,
			// 1080-274) = 806. Since texture rows count from the bottom, the mark ends flush with
			// the top-right corner at 1920x1080.
			Vector2 center = new Vector2 (Mathf.Max (screenShot.width / 2f + 55, screenShot.width - watermarkT.width), 
				                 Mathf.Min (1.1f * screenShot.height / 2f + watermarkT.height, 
					                 screenShot.height - watermarkT.height));
			for (int i = 0; i < watermarkT.width; i++) {
				for (int j = 0; j < watermarkT.height; j++) {
					Color watermarkColor = watermarkT.GetPixel (i, j);
					Color screenShotColor = screenShot.GetPixel (i + (int)center.x, j + (int)center.y);
					// Fully transparent watermark pixels are skipped. Others are scaled to 85%
					// alpha and blended, so an opaque red of 1 over a screen red of 0 gives 0.85.
					if (watermarkColor.a != 0) {
						watermarkColor.a *= 0.85f;
						watermarkColor.r = watermarkColor.r * watermarkColor.a + screenShotColor.r * (1 - watermarkColor.a);
						watermarkColor.g = watermarkColor.g * watermarkColor.a + screenShotColor.g * (1 - watermarkColor.a);
						watermarkColor.b = watermarkColor.b * watermarkColor.a + screenShotColor.b * (1 - watermarkColor.a);
						screenShot.SetPixel (i + (int)center.x, j + (int)center.y, watermarkColor);
					}
				}
			}
			screenShot.Apply ();
		}
		return screenShot;
	}
}
