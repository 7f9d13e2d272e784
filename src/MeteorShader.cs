using UnityEngine;
public class MeteorShader : MonoBehaviour
{
	private void Update()
	{
		this.offset += Time.deltaTime * this.power;
		// The accumulated offset is set each frame, so the scroll runs at a constant rate; the % 10
		// keeps it bounded.
		this.myRenderer.material.mainTextureOffset = new Vector2(this.offset % 10f, 0f);
	}
	private float offset;
	[SerializeField]
	private Renderer myRenderer;
	[SerializeField]
	private float power = 0.1f;
}
