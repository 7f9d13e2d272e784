/*
 * Puts a list of lightmap textures into the scene's lightmap settings, in the editor as well as at
 * play time, but only while the scene has no lightmaps. Start forces one attempt. Update retries
 * each frame while the scene's lightmap count differs from the list length.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MannualyAddLightMap : MonoBehaviour {

	public Texture2D[] m_lightmapArray;
	public bool m_setLightmapArray = true;
	
	void Awake() {}

	// Use this for initialization
	void Start ()
	{
		m_setLightmapArray = true;
		Set ();
	}
	
	void Set ()
	{
		// Add new Light map 
		if (m_setLightmapArray) {
			m_setLightmapArray = false;
			if (m_lightmapArray == null) {
				return;
			}
			if (m_lightmapArray.Length > 0) {
				LightmapData[] newLightmapsData = new LightmapData[m_lightmapArray.Length];
				for (int i = 0; i < newLightmapsData.Length; i++) {
					newLightmapsData[i] = new LightmapData ();
					newLightmapsData[i].lightmapFar = m_lightmapArray[i];
				}
				// Existing lightmaps are kept: if they differ in count, the flag stays set and
				// only the mode is rewritten each frame.
				if (LightmapSettings.lightmaps.Length==0)
					LightmapSettings.lightmaps = newLightmapsData;
				LightmapSettings.lightmapsMode = LightmapsMode.NonDirectional;
			}
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		m_setLightmapArray = LightmapSettings.lightmaps.Length != m_lightmapArray.Length;
		Set ();
	}	
}
