/*
 * Points this object's renderer at a chosen lightmap slot and region when it wakes, in edit mode
 * too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MannualyUseLightMap : MonoBehaviour {

	public int m_lightmapIndex;
	public float m_lightmapOffsetX;
	public float m_lightmapOffsetY;
	public float m_lightmapTilingX = 1f;
	public float m_lightmapTilingY = 1f;
	
	void Awake ()
	{
		Renderer lightmapRenderer;
		if (lightmapRenderer = this.GetComponent<Renderer>()) {
			lightmapRenderer.lightmapIndex = m_lightmapIndex;
			// Tiling goes in x and y, offset in z and w.
			lightmapRenderer.lightmapScaleOffset = new Vector4 (m_lightmapTilingX, m_lightmapTilingY, m_lightmapOffsetX, m_lightmapOffsetY);
		}
	}
}
