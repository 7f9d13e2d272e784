/*
 * Builds the profile shown for a player in the lobby, either as a randomized opponent or as the
 * local player loaded from PlayerPrefs. The random constructor picks a spending tier from the
 * local player's spent souls, then uses that tier to limit the avatar pool and the hair, hat, body
 * and legs catalogues. Skin parts are gathered per part type in a dictionary and then flattened
 * into skinParts. DeSerialize and Serialize round-trip only the name and color through
 * PlayerPrefs.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PhotonLobbyData
{
	public PhotonLobbyData()
	{
	}

	/// <summary>
	/// With isRandom false, nothing is set and the field initializers stand, as with the empty
	/// constructor.
	/// </summary>
	public PhotonLobbyData(bool isRandom, bool useNoSkin = false)
	{
		if (isRandom)
		{
			if (!useNoSkin)
			{
				int costLevel = 0;
				int spentSouls = Singleton<PlayerInfo>.Instance.spendsouls;
				// Spent souls pick a tier from 0 to 4; for example, 5000 is below 8000, so
				// costLevel is 1.
				if (spentSouls < 3500)
				{
					costLevel = 0;
				}
				else if (spentSouls < 8000)
				{
					costLevel = 1;
				}
				else if (spentSouls < 40000)
				{
					costLevel = 2;
				}
				else if (spentSouls < 100000)
				{
					costLevel = 3;
				}
				else
				{
					costLevel = 4;
				}
				Debug.Log("costLvl=" + costLevel);
				AvatarController.CharShopInfo[] charAvatarsSortByCost = Singleton<GameController>.Instance.avatarController.charAvatarsSortByCost;
				// Nine draws in ten take a tier-limited pick; one in ten takes any avatar, since
				// Random.Range excludes its int upper bound.
				if (UnityEngine.Random.Range(0, 10) != 0)
				{
					characterID = UnityEngine.Random.Range(0, charAvatarsSortByCost.Length - 1);
					if (costLevel == 0)
					{
						characterID = UnityEngine.Random.Range(0, 2);
					}
					else if (costLevel == 1)
					{
						characterID = UnityEngine.Random.Range(0, 3);
					}
					else if (costLevel == 2)
					{
						characterID = UnityEngine.Random.Range(0, 6);
					}
					else if (costLevel == 3 || UnityEngine.Random.Range(0, 3) != 0)
					{
						characterID = UnityEngine.Random.Range(0, 8);
					}
					else
					{
						characterID = UnityEngine.Random.Range(0, Singleton<GameController>.Instance.avatarController.charAvatarsSortByCost.Length);
					}
				}
				else
				{
					characterID = UnityEngine.Random.Range(0, Singleton<GameController>.Instance.avatarController.charAvatarsSortByCost.Length);
				}
				// The index points into the cost-sorted list, so it is turned into a name and then
				// into the real avatar ID.
				string avatarName = Singleton<GameController>.Instance.avatarController.GenSortedAvatarName(characterID);
				characterID = Singleton<GameController>.Instance.avatarController.GenAvatarID(avatarName);
				Dictionary<SkinController.SkinPartType, IntEnc> skinDictionary = new Dictionary<SkinController.SkinPartType, IntEnc>();
				// Trophies stay within 25 of the player's in steps of 5, never below 5; 100 gives
				// 75 to 125.
				this.trophy = Mathf.Max(5, (int)(Singleton<PlayerInfo>.Instance.trophy + UnityEngine.Random.Range(-5, 6) * 5f));
				deviceName = 1;
				userNameText = Names.GetRandomName();
				int hairIndex = UnityEngine.Random.Range(0, Singleton<SkinController>.Instance.FullHairCount(costLevel));
				SkinController.SkinPartInfo hair = Singleton<SkinController>.Instance.GetHair(hairIndex++ % Singleton<SkinController>.Instance.FullHairCount(costLevel), costLevel);
				Utils.RemoveDissalowedSkinPart(hair, skinDictionary);
				skinDictionary[hair.skinPartType] = hair.skinID;
				int hatIndex = UnityEngine.Random.Range(0, Singleton<SkinController>.Instance.FullHatsCount(costLevel));
				// This scans up to 10 consecutive hats from a random start, wrapping by modulo,
				// and takes the first one made for this avatar; if none fits, no hat is set.
				for (int i = 0; i < 10; i++)
				{
					SkinController.SkinPartInfo hat = Singleton<SkinController>.Instance.GetHat(hatIndex++ % Singleton<SkinController>.Instance.FullHatsCount(costLevel), costLevel);
					if (hat.partsByCharacter.ContainsKey(avatarName))
					{
						Utils.RemoveDissalowedSkinPart(hat, skinDictionary);
						skinDictionary[hat.skinPartType] = hat.skinID;
						break;
					}
				}
				int bodyIndex = UnityEngine.Random.Range(0, Singleton<SkinController>.Instance.FullBodyCount(costLevel));
				for (int j = 0; j < 10; j++)
				{
					SkinController.SkinPartInfo body = Singleton<SkinController>.Instance.GetBody(bodyIndex++ % Singleton<SkinController>.Instance.FullBodyCount(costLevel), costLevel);
					if (body.partsByCharacter.ContainsKey(avatarName))
					{
						Utils.RemoveDissalowedSkinPart(body, skinDictionary);
						skinDictionary[body.skinPartType] = body.skinID;
						break;
					}
				}
				int legsIndex = UnityEngine.Random.Range(0, Singleton<SkinController>.Instance.FullLegsCount(costLevel));
				for (int k = 0; k < 10; k++)
				{
					SkinController.SkinPartInfo legs = Singleton<SkinController>.Instance.GetLegs(legsIndex++ % Singleton<SkinController>.Instance.FullLegsCount(costLevel), costLevel);
					if (legs.partsByCharacter.ContainsKey(avatarName))
					{
						Utils.RemoveDissalowedSkinPart(legs, skinDictionary);
						skinDictionary[legs.skinPartType] = legs.skinID;
						break;
					}
				}
				// The dictionary holds one entry per part type, so a later part of the same type
				// has replaced an earlier one.
				skinParts = new int[skinDictionary.Count];
				int partIndex = 0;
				foreach (KeyValuePair<SkinController.SkinPartType, IntEnc> keyValuePair in skinDictionary)
				{
					this.skinParts[partIndex++] = keyValuePair.Value;
				}
				color = Singleton<GameController>.Instance.lobbyColors[UnityEngine.Random.Range(0, Singleton<GameController>.Instance.lobbyColors.Length)];
			}
			else
			{
				// Skinless bots share the static botID counter, so their names run bot1, bot2 and
				// so on.
				skinParts = new int[0];
				characterID = -1;
				PhotonLobbyData.botID++;
				this.trophy = 0;
				this.deviceName = 1;
				this.userNameText = "bot" + PhotonLobbyData.botID;
				this.color = Color.yellow;
			}
		}
	}

	public void DeSerialize()
	{
		this.userNameText = PlayerPrefs.GetString("u_name", string.Empty);
		Color defaultPlayerColor = Color.gray;
		try
		{
			// If this lookup throws, gray stays the default color.
			defaultPlayerColor = Singleton<GameController>.Instance.lobbyColors[UnityEngine.Random.Range(0, Singleton<GameController>.Instance.lobbyColors.Length)];
		}
		catch
		{
		}
		this.color = Utils.ToColor(PlayerPrefs.GetInt("u_color", Utils.createRGB(defaultPlayerColor.r, defaultPlayerColor.g, defaultPlayerColor.b)));
		// A missing name is replaced with a default name and saved at once, so later loads find
		// it.
		if (this.userNameText == string.Empty)
		{
			this.userNameText = Names.GetDefaultName();
			this.Serialize();
		}
	}

	public void Serialize()
	{
		PlayerPrefs.SetString("u_name", this.userNameText);
		// Only red, green and blue are packed into one int; alpha is not stored.
		PlayerPrefs.SetInt("u_color", Utils.createRGB(this.color.r, this.color.g, this.color.b));
	}

	public int deviceName;

	public Color color;

	public int characterID;

	public int level;

	public int[] skinParts;

	public string userNameText = string.Empty;

	public int trophy = 100;

	public List<BoostsForLevel> boostsForLevel = new List<BoostsForLevel>();

	/// <summary>
	/// This is shared by all instances and only ever incremented, never reset.
	/// </summary>
	public static int botID;
}
