using UnityEngine;
public class MeteorShader : MonoBehaviour
{
	private void Update()
	{
		this.offset += Time.deltaTime * this.power;
		// The accumulated offset is added every frame, so the scroll speeds up over time; the % 10
		// bounds each step, not the total.
		this.myRenderer.material.mainTextureOffset += new Vector2(this.offset % 10f, 0f);
	}
	private float offset;
	[SerializeField]
	private Renderer myRenderer;
	[SerializeField]
	private float power = 0.1f;
}
