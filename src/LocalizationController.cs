using UnityEngine;
using System.Collections.Generic;
using System.Threading;
using System;
using System.IO;

public class LocalizationController : Singleton<LocalizationController> {
	
	private SystemLanguage systemLang;
	private string systemLang_str;
	private Dictionary<string, string> localStrs = new Dictionary<string, string> ();
	public string localTextsFolder = "Localization";

	public string SystemLang
	{
		get {
			return systemLang_str;
		}
	}

	protected Dictionary<Font, Font> fontsRelate = new Dictionary<Font, Font> ();
	public bool isEnglishSysLang
	{
		get; protected set;
	}
	
	private string MoveFileTopresistPath(string folder, string locPath)
	{
		#if UNITY_ANDROID 
			string pathTo = Path.Combine (Application.streamingAssetsPath, folder + locPath);
			string res = string.Empty;
			try {
				res = CheckFileByPath(pathTo);
			}
			catch (Exception){
			}
			if (res.Length == 0) {
				pathTo = Path.Combine (Application.streamingAssetsPath, folder + "/Localization.xml");
				res = CheckFileByPath(pathTo);
			}
			return res;
		#else
			return CheckFileByPath(Path.Combine ("file://" + Application.streamingAssetsPath, folder + locPath));
		#endif
	}

	private string CheckFileByPath(string filePath)
	{
		string res = string.Empty;
		if(filePath.Contains("://"))
		{
			WWW www = new WWW(filePath);
			while(!www.isDone)
			{
				Thread.Sleep(20);
			}
			res = www.text;
			www.Dispose();
		}
		else
		{
			res = System.IO.File.ReadAllText(filePath);
		}
		return res;
	}

	[Serializable]
	public class FontLocal
	{
		[Serializable]
		public struct LFont
		{
			public string language;
			public Font font;
		}
		public Font font;
		public LFont[] lFont;
	}

	[SerializeField]
	protected FontLocal[] fonts;
	public string baseLang = "English";

	#region implemented abstract members of Singleton

	public override void AfterInitInstance ()
	{
		SystemLanguage systemLang = Application.systemLanguage;

		systemLang_str = systemLang.ToString ();
		isEnglishSysLang = systemLang_str == "English";
		string fileText = MoveFileTopresistPath (localTextsFolder, "/Localization_" + systemLang_str + ".xml");
		
		FillTextLocals (fileText);

		foreach (FontLocal font in fonts) {
			Font fontVal = null;
			foreach (FontLocal.LFont lFont in font.lFont) {
				if (lFont.language == systemLang_str){
					fontVal = lFont.font;
					break;
				}
			}
			
			if (fontVal == null) {
				fontVal = font.font;
			}
			fontsRelate.Add(font.font, fontVal);
		}
	}

	private void FillTextLocals(String fileLocals)
	{
		int cnt = 0;
		string[] lines = fileLocals.Split('\n');
		foreach(string line in lines) {
			try {
				if (line.Length < 3) continue;
				if (line.Length >= 2 && line [0] == '/' && line [1] == '/') continue;
				string[] keyValue = new string[2];
				string remEqual = line.Replace(" = ", "=");
				int equalIndex = remEqual.IndexOf('=');
				keyValue[0] = remEqual.Substring(0, equalIndex);
				keyValue[1] = remEqual.Substring(equalIndex + 1);
				localStrs.Add(keyValue[0], keyValue[1].Replace("\\n", "\n"));
				cnt++;
			} catch (Exception) {
			}
		}
		
		Debug.Log("LocalizationController: txt " + cnt + " lines loaded");
	}


	#endregion
	void Awake() {
		InitInstance ();
	}

	public string GetStr(string strID, string tag) {
		if (strID.Length > 3 && strID [strID.Length - 1] == '}') {
			strID = strID.Replace("{*}", tag);
		}
		string res;
		if (!localStrs.TryGetValue (strID, out res))
			return strID;
		return res;
	}

	public string GetStr(string strID) {
		string res;
		if (!localStrs.TryGetValue (strID, out res))
			return strID;
		return res;
	}

	public Font GetLocalFont(Font font) {
		Font resFont;
		if (fontsRelate.TryGetValue (font, out resFont)) {
			return resFont;
		}
		return font;
	}
}
