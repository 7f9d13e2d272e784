/*
 * Tracks a character model's animator, skinned mesh renderers and skin part renderers, and plays a
 * purchase effect. Setting skinCharacterID to a non-negative index takes that avatar's body skin
 * from the GameController as the default renderer. BuyPlay picks a color by id and spawns a GUI
 * buy particle in that color.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharMesh : MonoBehaviour {
	/// <summary>
	/// -1 means no skin character. The setter stores any value, but it looks up a renderer only
	/// when the value is zero or more.
	/// </summary>
	private int _skinCharacterID = -1;
	public int skinCharacterID {
		get {
			return _skinCharacterID;
		}
		set {
			_skinCharacterID = value;
			if (_skinCharacterID >= 0)
				defaultSkinedMeshRenderer = Singleton<GameController>.Instance.avatarController.charAvatars[_skinCharacterID].bodySkin;
		}
	}

	/// <summary>
	/// Caches the animator and the first SkinnedMeshRenderer in the children, and allows up to four
	/// bone influences per vertex.
	/// </summary>
	void Awake() {
		myAnimator = GetComponent<Animator>();
		skinedMeshRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
		skinedMeshRenderer.quality = SkinQuality.Bone4;
	}

	public Transform head;

	public Dictionary<SkinController.SkinPartType, List<Renderer>> skinParts = new Dictionary<SkinController.SkinPartType, List<Renderer>>();
	public Dictionary<SkinController.SkinPartType, IntEnc> skinIdParts = new Dictionary<SkinController.SkinPartType, IntEnc>();

	public Vector3 skinHeadOffset = new Vector3(0f, 0f, -1f);

	public SkinnedMeshRenderer skinedMeshRenderer { get; set; }
	public SkinnedMeshRenderer defaultSkinedMeshRenderer { get; set; }

	/// <summary>
	/// The layer name is resolved once, and null renderers in a part list are skipped.
	/// </summary>
	public void MovePartsOnLayer(string layerName) {
		int newLayer = LayerMask.NameToLayer(layerName);
		foreach (var skinPair in skinParts) {
			foreach (var renderer in skinPair.Value)
				if (renderer != null)
					renderer.gameObject.layer = newLayer;
		}
	}

	private Color buyColor = Color.white;

	/// <summary>
	/// Ids 1, 2 and 3 pick the soul, gems and money colors. Any other id reuses the last color,
	/// which starts as white.
	/// </summary>
	public void BuyPlay(int colorID) {
		switch (colorID) {
			case 1:
				buyColor = Singleton<ShaderController>.Instance.soulColor;
				break;
			case 2:
				buyColor = Singleton<ShaderController>.Instance.gemsColor;
				break;
			case 3:
				buyColor = Singleton<ShaderController>.Instance.moneyColor;
				break;
		}

		AbstractMenu.GetMainMenu().baseMenu.freezeCoinTime = 0;
		Singleton<GUIController>.Instance.CreateBuyParticle(buyColor);
	}

	public void BuyStop() {
	}
	
	public Animator myAnimator { get; protected set; }

	void Update() {
	}
}
