/*
 * Holds the configured character shop entries and turns character indices into names, meshes and
 * spawned avatars. Awake gives entries without an ID their index, copies defaultViewCharacter into
 * name and builds a second array ordered by weighted cost, so the name lookups need Awake to have
 * run first. ShopInfo can also total several part entries into one bundle: Add or AddChainPart
 * fold each part in and count the locked, priced parts, then FixPrice picks the currency, applies
 * a bundle discount and rounds both prices. Avatar creation spawns through PhotonNetwork and loads
 * the prefab locally from Resources when that returns null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AvatarController : MonoBehaviour
{
    [Serializable]
    public class ShopInfo
    {
        public string name;
		public string dispayedName; 
		public string pricePrefix;
        public int itemID; 
		public bool isOpened; 
		public int level; 
		public Sprite shopIcon; 
		public string defaultViewCharacter;
		public int souls;
		public int gemsBoost; 
		public float money;
		public float basePrice;
		public float salePrice;
		public AvatarController.Premiality premiality;

		/// <summary>
		/// Not serialized, so it exists only at runtime; it maps each folded-in part type to
		/// whether that part counted toward parts.
		/// </summary>
		[NonSerialized]
		public Dictionary<SkinController.SkinPartType, bool> linkedParts;
		/// <summary>
		/// Private and not carried over by Copy; only FixPrice reads it to choose the discount.
		/// </summary>
		private int parts = 0;

		public ShopInfo ()
		{
		}

		public ShopInfo (bool isOpened)
		{
			this.isOpened = isOpened;
		}

		/// <summary>
		/// The copy keeps only identity, ownership, level, souls, gemsBoost and premiality; money,
		/// prices, display fields and the part bookkeeping start at their defaults.
		/// </summary>
		public ShopInfo Copy ()
		{
			return new ShopInfo 
			{
				name = this.name,
				itemID = this.itemID,
				isOpened = this.isOpened,
				level = this.level,
				souls = this.souls,
				gemsBoost = this.gemsBoost,
				premiality = this.premiality
			};
		}

		public void SetSkinPart (SkinController.SkinPartType skinPartType)
		{
			if (linkedParts == null)
				linkedParts = new Dictionary<SkinController.SkinPartType, bool> ();
			// Clearing leaves only the given part mapped; the parts counter is not reset.
			linkedParts.Clear ();
			linkedParts [skinPartType] = true;
		}

		public void Add (ShopInfo other, SkinController.SkinPartType skinPartType)
		{
			// The bundle counts as opened only while every folded part is opened; currencies are
			// summed.
			isOpened = isOpened && other.isOpened;
			level = Mathf.Max (level, other.level);
			souls += other.souls;
			gemsBoost += other.gemsBoost;
			money += other.money;
			// Uses the enum order, so PREM_RARE ranks highest.
			premiality = (AvatarController.Premiality)Mathf.Max((int)premiality, (int)other.premiality);
			if (skinPartType != SkinController.SkinPartType.SHOP_BASIC) {
				if (linkedParts == null)
					linkedParts = new Dictionary<SkinController.SkinPartType, bool> ();
				// A part is linked when it is still locked and has a price in any currency.
				var isLinked = !other.isOpened && (other.souls > 0 || other.gemsBoost > 0 || other.money > 0);
				if (isLinked)
					parts++;
				// Dictionary.Add throws if the same part type is added twice without clearing
				// first.
				linkedParts.Add (skinPartType, isLinked);
			}
		}

		public void AddChainPart (ShopInfo other, SkinController.SkinPartType skinPartType)
		{
			if (linkedParts == null)
				linkedParts = new Dictionary<SkinController.SkinPartType, bool> ();
			// Unlike Add, money is ignored here and no totals are summed.
			var isLinked = !other.isOpened && (other.souls > 0 || other.gemsBoost > 0);
			if (isLinked)
				parts++;
			linkedParts.Add (skinPartType, isLinked);
		}

		public void FixPrice (ShopInfo basicShop)
		{
			name = basicShop.name;
			dispayedName = basicShop.dispayedName;
			defaultViewCharacter = basicShop.defaultViewCharacter;
			itemID = basicShop.itemID;
			// Money takes priority over gems and gems over souls; when gems are present the souls
			// are converted into gems and cleared.
			basePrice = souls;
			if (gemsBoost > 0) {
				gemsBoost += (int)Mathf.Round (souls / PlayerInfo.gemsToSoul);
				souls = 0;
				basePrice = gemsBoost;
			}
			if (money > 0) {
				basePrice = money;
				gemsBoost = 0;
			}
			//скидка за несогласованность предметов
			if (money > 0) {
				salePrice = basePrice;
				souls = gemsBoost = 0;
			} else {
				// Example: basePrice 1234 with 4 linked parts gives a sale price of 987 after
				// truncation, then 985 after rounding to 5, while basePrice rounds to 1250.
				if (parts > 3) {
					salePrice = (int)(basePrice * .8f);
				} else if (parts > 2) {
					salePrice = (int)(basePrice * .9f);
				} else {
					salePrice = basePrice;
				}

				if (basePrice <= 50) {
					basePrice = Mathf.Round (basePrice / 1f) * 1;
				} else if (basePrice <= 1000) {
					basePrice = Mathf.Round (basePrice / 5f) * 5;
				} else if (basePrice < 10000) {
					basePrice = Mathf.Round (basePrice / 50f) * 50;
				} else {
					// Above the top tier basePrice is truncated down to a thousand while salePrice
					// is rounded: 12600 becomes 12000 but 13000.
					basePrice = (int)(basePrice / 1000f) * 1000;
				}
				if (salePrice <= 50) {
					salePrice = Mathf.Round (salePrice / 1f) * 1;
				} else if (salePrice <= 1000) {
					salePrice = Mathf.Round (salePrice / 5f) * 5;
				} else if (salePrice < 10000) {
					salePrice = Mathf.Round (salePrice / 50f) * 50;
				} else {
					salePrice = Mathf.Round (salePrice / 1000f) * 1000;
				}
			}
		}
    }

    [Serializable]
    public class CharShopInfo : ShopInfo
    {
		public int defaultShopTab = -1;
		public SkinnedMeshRenderer bodySkin;
		public string skinAttached;
		public Vector3 pedestalShift;

		public CharShopInfo (bool isOpened) : base(isOpened)
		{
		}
    }

    public CharShopInfo[] charAvatars;
    public CharShopInfo[] charAvatarsSortByCost;

    void Awake()
    {
		// An ID of 0 is replaced by the index, so an entry at index 0 keeps 0.
		for (int i = 0; i < charAvatars.Length; i++) {
			if (charAvatars [i].itemID == 0)
				charAvatars [i].itemID = i;
			charAvatars [i].name = charAvatars [i].defaultViewCharacter;
		}
		charAvatarsSortByCost = new CharShopInfo[charAvatars.Length];
		for(int i = 0; i < charAvatars.Length; i++)
			charAvatarsSortByCost [i] = charAvatars [i];
		// Cost is souls + gems × 350 + money × 1000000, so 500 souls (500) sorts before 2 gems
		// (700); Array.Sort is unstable for equal costs.
		Array.Sort(charAvatarsSortByCost, (a, b) => a.souls + a.gemsBoost * 350 + (int)(a.money * 1000000) - (b.souls + b.gemsBoost * 350 + (int)(b.money * 1000000)));
    }

    public CharAvatar GenAvatarByID(int characterID, bool isBot = false)
    {
        // C# % keeps the sign, so a negative ID stays negative and picks the Bot folder.
        characterID %= charAvatars.Length; 
        GameObject avatar = null;
        string nameFolder = characterID >= 0 ? charAvatars[characterID].name : "Bot";
        // isBot only changes the flag passed as instantiation data.
        if (isBot) {
			avatar = PhotonNetwork.Instantiate("Avatar/AvatarsHolder/" + nameFolder, Vector3.zero, Quaternion.identity, 0, new object[]{ true }); 
        } else {
			avatar = PhotonNetwork.Instantiate("Avatar/AvatarsHolder/" + nameFolder, Vector3.zero, Quaternion.identity, 0, new object[]{ false });
        }
        if(avatar == null)
        {
            // The local copy needs the lobby data assigned by hand from the PhotonController
            // singleton.
            CharAvatar output = Instantiate(Resources.Load<CharAvatar>("Avatar/AvatarsHolder/" + nameFolder));
            output.photonLobbyData = Singleton<PhotonController>.Instance.photonLobbyData;
            return output;
        }
        return avatar.GetComponent<CharAvatar>();
    }

    public CharAvatar GenAvatarByNameSceneInstantinate(int characterID)
    {
        characterID %= charAvatars.Length;
        string nameFolder = characterID >= 0 ? charAvatars[characterID].name : "Bot";
		// Scene-owned objects always pass true as instantiation data.
		GameObject avatar = PhotonNetwork.InstantiateSceneObject("Avatar/AvatarsHolder/" + nameFolder, Vector3.zero, Quaternion.identity, 0, new object[] { true });
        if (avatar == null)
        {
			CharAvatar output = Instantiate (Resources.Load<CharAvatar> ("Avatar/AvatarsHolder/" + nameFolder));
            output.photonLobbyData = Singleton<PhotonController>.Instance.photonLobbyData;
            return output;
        }
        return avatar.GetComponent<CharAvatar>();
    }

    public string GenAvatarName(int characterID)
    {
        characterID %= charAvatars.Length;
        return charAvatars[characterID].name;
    }

    public string GenSortedAvatarName(int characterID)
    {
        // The same ID here yields the name at that rank in the cost order.
        characterID %= charAvatarsSortByCost.Length;
        return charAvatarsSortByCost[characterID].name;
    }

    public int GenAvatarID(string charName)
    {
        for (int i = 0; i < charAvatars.Length; i++)
            if (charAvatars[i].name == charName)
                return i;
        // -1 when no name matches, the value GenAvatarMeshByID treats as the bot.
        return -1;
    }

    public CharMesh GenAvatarMeshByID(int characterID)
    {
        CharAvatar prefab = null;
        // Only -1 selects the bot; there is no modulo here, so other IDs must be in range.
        if (characterID == -1) {
            prefab = Resources.Load<CharAvatar>("Avatar/AvatarsHolder/Bot");
        } else {
			prefab = Resources.Load<CharAvatar> ("Avatar/AvatarsHolder/" + charAvatars [characterID].name);
        }

        var mesh = Instantiate (prefab.GetComponentInChildren<CharMesh> ());
        mesh.skinCharacterID = characterID;
        return mesh;
    }

    public void OpenCharacter(int characterID)
    {
        // charAvatarsSortByCost holds the same objects, so the change shows there too.
        charAvatars[characterID].isOpened = true;
    }

	public enum Premiality
	{
		PREM_NONE,
		PREM_MAGIC,
		PREM_UNIQUE,
		PREM_RARE
	}
}
