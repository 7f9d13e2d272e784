/*
 * Fills one lobby slot for a player: the name, a colour swatch placed left of the measured name, a
 * device label, and a 3D character model under characterHoler. SetData keeps the current model
 * only when the character ID and every skin part still match. Otherwise it destroys the model,
 * loads a new one, applies each skin part and moves it to the UI layer. Clear resets photonId and
 * destroys the model.
 */
using UnityEngine;
using UnityEngine.UI;

public class LobbyInfoPanel : Photon.MonoBehaviour
{
	public int photonId = -1;
	public Text deviceText;
	public Text userNameText;
	public Image color;
	public Transform characterHoler;
	private CharMesh charMesh;
	private int cacheID = -1;

	public RectTransform rectTransform { get; protected set; }

	void Awake()
	{
		rectTransform = GetComponent<RectTransform>();
		// The name and swatch stay hidden until SetData. deviceText only receives text there and
		// is not activated in this class.
		deviceText.gameObject.SetActive(false);
		userNameText.gameObject.SetActive(false);
		color.gameObject.SetActive(false);
	}

	public void SetData(PhotonLobbyData photonLobbyData, bool isLocal = true, int photonID = -1)
	{
		userNameText.gameObject.SetActive(true);
		color.gameObject.SetActive(true);
		userNameText.text = photonLobbyData.userNameText;
		color.color = photonLobbyData.color;
		photonId = photonID;
		bool measured = false;
		float nameWidth = Utils.GetWidth(userNameText, out measured) * userNameText.rectTransform.localScale.x;
		// Puts the swatch at the name's x minus half its scaled width minus 23. Example: a name at
		// x 0 and 100 wide puts the swatch at -73.
		color.rectTransform.anchoredPosition = new Vector2(userNameText.rectTransform.anchoredPosition.x - nameWidth / 2 - 23, color.rectTransform.anchoredPosition.y);
		// Any other deviceName value keeps the previous text.
		switch (photonLobbyData.deviceName)
		{
			case 0:
				deviceText.text = "Standalone";
				break;
			case 1:
				deviceText.text = "Android";
				break;
			case 2:
				deviceText.text = "IOS";
				break;
			case 3:
				deviceText.text = "Amazon";
				break;
			default:
				break;
		}
		// Skin parts are compared by index against the enumeration order of charMesh.skinIdParts.
		// A mismatch, a different count, no model or null skinParts forces a rebuild.
		bool recreatemesh = cacheID != photonLobbyData.characterID;
		if (charMesh != null && photonLobbyData.skinParts != null && charMesh.skinIdParts.Count == photonLobbyData.skinParts.Length)
		{
			int partIndex = 0;
			foreach (var pair in charMesh.skinIdParts)
			{
				if (pair.Value != photonLobbyData.skinParts[partIndex++])
				{
					recreatemesh = true;
					break;
				}
			}
		}
		else
		{
			recreatemesh = true;
		}
		if (recreatemesh)
		{
			if (charMesh != null)
			{
				Destroy(charMesh.gameObject);
			}
			charMesh = null;
		}
		if (charMesh == null)
		{
			// cacheID is updated only when a model is loaded, so the next call compares against
			// the character that is actually shown.
			cacheID = photonLobbyData.characterID;
			charMesh = Singleton<GameController>.Instance.LoadAvatarMesh(photonLobbyData.characterID);
			charMesh.transform.SetParent(characterHoler, false);
			charMesh.transform.localPosition = Vector3.zero;
			charMesh.transform.localRotation = Quaternion.Euler(Vector3.zero);
			charMesh.transform.localScale = Vector3.one;
			charMesh.myAnimator.Play("Idle");
			if (photonLobbyData.skinParts != null)
			{
				for (int i = 0; i < photonLobbyData.skinParts.Length; i++)
				{
					Singleton<SkinController>.Instance.LoadSkinPartOnCharacter(charMesh.skinCharacterID, charMesh, photonLobbyData.skinParts[i], null, SkinQuality.Bone4, true);
				}
			}
			Utils.MoveToLayer(charMesh.transform, LayerMask.NameToLayer("UI"));
		}
	}

	public void Clear()
	{
		photonId = -1;
		if (charMesh != null)
		{
			// Destroy acts at the end of the frame, so charMesh is dropped here for a SetData in
			// the same frame to rebuild it.
			Destroy(charMesh.gameObject);
			charMesh = null;
		}
	}
}
