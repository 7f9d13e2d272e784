/*
 * Swaps a renderer's material shader, noise texture and tint for run, resurrect, buy and morph
 * looks, and spawns morph portals from a serialized prefab; Awake calls InitInstance.
 */
using UnityEngine;

public class ShaderController : Singleton<ShaderController> {

	public Shader runShader;
	public Shader resurectShader;
	public Shader morphShader;
	public Shader buyShader;
	
	public Texture perlinNoise;
	
	public Color resurectColor;
	public Color morphColor;

	[SerializeField]
	protected MorphPortal morphPortal;

	public Color soulColor;
	public Color gemsColor;
	public Color moneyColor;

	public override void AfterInitInstance()
	{
		
	}

	void Awake()
	{
		InitInstance();
	}

	public void SetResurecShader(Renderer renderer)
	{
		// Reading renderer.material gives that renderer its own material copy, so shared assets
		// stay untouched.
		renderer.material.shader = resurectShader;
		renderer.material.SetTexture("_Noice", perlinNoise);
		renderer.material.color = resurectColor;
	}

	public void SetBuyShader(Renderer renderer)
	{
		renderer.material.shader = buyShader;
		renderer.material.SetTexture("_Noice", perlinNoise);
		renderer.material.color = resurectColor;
	}

	public void SetRunShader(Renderer renderer)
	{
		renderer.material.shader = runShader;
		renderer.material.SetTexture("_Noice", perlinNoise);
		renderer.material.color = Color.white;
	}

	public void SetMorphShader(Renderer renderer)
	{
		// Without a texture assignment, _Noice keeps its previous value.
		renderer.material.shader = morphShader;
		renderer.material.color = morphColor;
	}

	public MorphPortal GetMorphPortal()
	{
		// Each call spawns a separate portal at a fixed position.
		return Instantiate(morphPortal, new Vector3(0f, 0.326f, 0f), Quaternion.identity);
	}
}
