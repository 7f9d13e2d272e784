/*
 * Builds the catalog of character skins and skin parts, and dresses character meshes with them at
 * run time. AfterInitInstance turns the serialized lists (skinPartInfos, skinsList,
 * shopPartDefaults, hairDatas) into lookup tables: parts by id, per-slot shop lists, cumulative
 * per-cost-level lists, skins by name and by position, and hair placement overrides by avatar and
 * hair name. The getters and the dress and undress methods read those tables, so that setup has to
 * run before any of them is called. Dressing instantiates Resources prefabs and clones of stored
 * SkinnedMeshRenderers, and records them in the CharMesh's skinParts and skinIdParts dictionaries
 * so they can be destroyed later. Serialize and Deserialize keep the opened state of parts and
 * skins in SPlayerPrefs under indexed keys plus a count key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Awake, and with it the BodyParts layer lookup, also runs in the editor, not only in play mode.
/// </summary>
[ExecuteInEditMode]
public class SkinController : Singleton<SkinController>
{
    /// <summary>
    /// Equals 15, the OR of the HAIR, HAT, BODY and FOOT values of SkinPartType, so it is a mask
    /// that covers those four slots.
    /// </summary>
    public static int dissalowAll = 1 | 2 | 4 | 8;

    /// <summary>
    /// Highest cost level. Each cost array gets maxCostLvl + 1 = 5 slots, indexes 0 to 4.
    /// MakeCostLvl gives 4 only to parts with money &gt; 0, and the souls and gems levels stop at
    /// 3.
    /// </summary>
    private static int maxCostLvl = 4;

    /// <summary>
    /// These closed, non-generic subclasses of SerializableDictionary can be marked [Serializable]
    /// and used as field types.
    /// </summary>
    [Serializable]
    public class DictionaryCharPartsByStr : SerializableDictionary<string, SkinPartInfo.CharParts> { }

    [Serializable]
    public class DictionaryStrByStr : SerializableDictionary<string, string> { }

    [Serializable]
    public class DictionarySkinInfoByStr : SerializableDictionary<string, SkinInfo> { }

    /// FIX HAIRS ____________________________________

    [Serializable]
    public class ShopPartDefaults
    {
        /// <summary>
        /// AfterInitInstance turns this name into a character id through GenAvatarID.
        /// </summary>
        public string avatarName;
        /// <summary>
        /// Key into allParts. AfterInitInstance looks it up with the indexer, so an id that is not
        /// there throws.
        /// </summary>
        public int shopPartDefault;
    }

    /// <summary>
    /// FixHair copies the local position, rotation and scale onto a hair instance when both the
    /// avatar name and the hair name match.
    /// </summary>
    [Serializable]
    public class HairData
    {
        public string avatarName;
        public string hairName;
        public Vector3 pos;
        public Quaternion rot;
        public Vector3 scale;
    }

    /// <summary>
    /// Shop icon for the three "none" parts created in AfterInitInstance.
    /// </summary>
    [SerializeField]
    private Sprite undressSign;

    [SerializeField]
    private List<ShopPartDefaults> shopPartDefaults = new List<ShopPartDefaults>();
    /// <summary>
    /// Filled from shopPartDefaults in AfterInitInstance. GetDefaultHair reads it.
    /// </summary>
    private Dictionary<int, SkinPartInfo> shopPartDefaultsByCharID = new Dictionary<int, SkinPartInfo>();

    [SerializeField]
    private HairData[] hairDatas;

    ///__________________________________________
    private int bodyPartLayer;

    /// <summary>
    /// Source list of parts. AddSkinPart adds to it or updates it and ClearSkinList empties it.
    /// AfterInitInstance indexes it into allParts and the slot lists.
    /// </summary>
    [SerializeField]
    private List<SkinPartInfo> skinPartInfos = new List<SkinPartInfo>();

    //bystr
    private Dictionary<string, SkinInfo> skins = new Dictionary<string, SkinInfo>();
    /// <summary>
    /// Keyed into skins by shopInfo.name. When two entries share a name, the later one replaces the
    /// earlier.
    /// </summary>
    [SerializeField]
    private List<SkinInfo> skinsList = new List<SkinInfo>();

    /// <summary>
    /// Rebuilt from skins.Values at the end of AfterInitInstance. A position in this list, not
    /// SkinInfo.skinID, is the index used by GetSkin(int), GetRndSkin, LoadSkinOnCharacter,
    /// GetSkinShopData and Deserialize.
    /// </summary>
    private List<SkinInfo> skinsByID = new List<SkinInfo>();

    //by int
    private Dictionary<int, SkinPartInfo> allParts = new Dictionary<int, SkinPartInfo>();
    /// <summary>
    /// Shop lists per slot. hats, bodies and legs each start with their "none" entry. hats holds
    /// both HAT and HAIR parts, while hairs holds only HAIR parts. A part goes into these lists
    /// only when showInShop is true.
    /// </summary>
    private List<SkinPartInfo> hats = new List<SkinPartInfo>();
    private List<SkinPartInfo> hairs = new List<SkinPartInfo>();
    private List<SkinPartInfo> bodies = new List<SkinPartInfo>();
    private List<SkinPartInfo> legs = new List<SkinPartInfo>();

    /// <summary>
    /// Cumulative lists. A part with costLvl c is added to every list from c up to maxCostLvl, so
    /// list i holds all parts of level i or cheaper. For example, costLvl 2 puts a part in lists 2,
    /// 3 and 4. Parts left at costLvl -1, and the "none" parts, are in no list.
    /// </summary>
    private List<SkinPartInfo>[] hatsCosts = new List<SkinPartInfo>[maxCostLvl + 1];
    private List<SkinPartInfo>[] hairsCosts = new List<SkinPartInfo>[maxCostLvl + 1];
    private List<SkinPartInfo>[] bodiesCosts = new List<SkinPartInfo>[maxCostLvl + 1];
    private List<SkinPartInfo>[] legsCosts = new List<SkinPartInfo>[maxCostLvl + 1];

    /// <summary>
    /// Maps avatar name to hair name to HairData. LoadHairs builds it and FixHair reads it.
    /// </summary>
    private Dictionary<string, Dictionary<string, HairData>> hairDataMap = new Dictionary<string, Dictionary<string, HairData>>();


#region getter
    /// <summary>
    /// skins is keyed by name, so skins that share a name count once.
    /// </summary>
    public int FullSkinCount()
    {
        return skins.Count;
    }

    public int FullHairCount()
    {
        return hairs.Count;
    }

    public int FullHatsCount()
    {
        return hats.Count;
    }

    public int FullBodyCount()
    {
        return bodies.Count;
    }

    public int FullLegsCount()
    {
        return legs.Count;
    }

    /// <summary>
    /// costLvl must be between 0 and maxCostLvl. Any other value throws IndexOutOfRangeException.
    /// </summary>
    public int FullHairCount(int costLvl)
    {
        return hairsCosts[costLvl].Count;
    }

    public int FullHatsCount(int costLvl)
    {
        return hatsCosts[costLvl].Count;
    }

    public int FullBodyCount(int costLvl)
    {
        return bodiesCosts[costLvl].Count;
    }

    public int FullLegsCount(int costLvl)
    {
        return legsCosts[costLvl].Count;
    }

    /// <summary>
    /// Counts every entry of allParts, the three "none" parts included. The result is the same for
    /// any partID.
    /// </summary>
    public int FullSkinPartCount(int partID)
    {
        return allParts.Count;
    }

    public SkinInfo GetSkin(int skinID)
    {
        return skinsByID[skinID];
    }
    public SkinInfo GetRndSkin()
    {
        // With int arguments, Random.Range excludes the upper bound, so any index from 0 to
        // Count-1 can come back. An empty list gives Range(0, 0) = 0, and the indexer then throws.
        return skinsByID[UnityEngine.Random.Range(0, skinsByID.Count)];
    }
    public SkinInfo GetSkin(string skinName)
    {
        SkinInfo val = null;
        // On a miss, TryGetValue leaves val null. A null skinName makes Dictionary throw
        // ArgumentNullException.
        skins.TryGetValue(skinName, out val);
        return val;
    }

    public List<int> GetAllPartsKey()
    {
        // Returns a fresh copy, so callers can change it without touching allParts.
        return new List<int>(allParts.Keys);
    }

    public SkinInfo GetSkinToLowerCases(string skinName)
    {
        foreach (var item in skins)
        {
            // Linear scan. Each key is lowercased and its spaces become dots, and the result is
            // compared with skinName as given. "Red Knight" matches only "red.knight", so the
            // caller must pass the already-converted form.
            if (item.Key.ToLower().Replace(' ', '.') == skinName)
            {
                return item.Value;
            }
        }
        return null;
    }

    public SkinPartInfo GetSkinPartToLowerCases(string skinName)
    {
        foreach (var item in allParts)
        {
            // Parts whose shop name is null are skipped. Otherwise the same lowercase and dot
            // conversion as GetSkinToLowerCases is used.
            if (item.Value.shopInfo.name != null && item.Value.shopInfo.name.ToLower().Replace(' ', '.') == skinName)
            {
                return item.Value;
            }
        }
        return null;
    }

    public SkinPartInfo GetDefaultHair(int charID)
    {
        SkinPartInfo val = null;
        // Returns null when no default was set up for charID.
        if (shopPartDefaultsByCharID.TryGetValue(charID, out val))
        {
            return val;
        }
        return null;
    }

    public SkinPartInfo GetHair(int hairID)
    {
        // Position in the shop list, not a part id. The list indexers throw on out-of-range
        // values. Index 0 of hats, bodies and legs is the "none" entry.
        return hairs[hairID];
    }

    public SkinPartInfo GetHat(int hatID)
    {
        return hats[hatID];
    }

    public SkinPartInfo GetBody(int bodyID)
    {
        return bodies[bodyID];
    }

    public SkinPartInfo GetLegs(int legsID)
    {
        return legs[legsID];
    }

    public SkinPartInfo GetHair(int hairID, int costLvl)
    {
        // hairID is a position inside the cumulative list of that cost level. The same part can
        // sit at different positions in different levels.
        return hairsCosts[costLvl][hairID];
    }

    public SkinPartInfo GetHat(int hatID, int costLvl)
    {
        return hatsCosts[costLvl][hatID];
    }

    public SkinPartInfo GetBody(int bodyID, int costLvl)
    {
        return bodiesCosts[costLvl][bodyID];
    }

    public SkinPartInfo GetLegs(int legsID, int costLvl)
    {
        return legsCosts[costLvl][legsID];
    }

    public SkinPartInfo GetSkinPart(int partID)
    {
        // Unlike the lookups by name, this throws KeyNotFoundException for an unknown id.
        return allParts[partID];
    }

    /// <summary>
    /// Walks forward from partID, wrapping after the highest id of allParts. It returns the first
    /// existing part that costs no money. Ids are not contiguous (for example 10001), so missing
    /// keys are skipped rather than treated as the end.
    /// </summary>
    public SkinPartInfo GetSkinPartSkipPaid(int partID)
    {
        // Enumerable.Max throws on an empty allParts. With keys {1, 2, 10001} the modulus is
        // 10002, so after 10001 the walk wraps to 0. The loop ends only when it reaches an
        // existing part whose money is 0 or less.
        int endID = System.Linq.Enumerable.Max(allParts.Keys) + 1;
        while (!allParts.ContainsKey(partID) || allParts[partID].shopInfo.money > 0)
        {
            partID = (partID + 1) % endID;
        }
        return allParts[partID];
    }

    /// <summary>
    /// Returns true only if every id in parts matches some part of skin. An empty dictionary is
    /// never a match. Extra parts on the skin are ignored.
    /// </summary>
    public bool IsSkinEqualPart(SkinInfo skin, Dictionary<SkinPartType, IntEnc> parts)
    {
        if (parts.Count == 0)
        {
            return false;
        }

        foreach (var item in parts)
        {
            bool isTheSame = false;
            for (int i = 0; i < skin.skinParts.Count; i++)
            {
                // Only ids are compared. The SkinPartType keys of parts are not checked against
                // the skin part's type.
                if ((IntEnc)skin.skinParts[i].skinID == item.Value)
                {
                    isTheSame = true;
                    break;
                }
            }
            if (!isTheSame)
            {
                return false;
            }
        }

        return true;
    }

    private void FixHair(string charName, string hairName, Transform hair)
    {
        // Instantiated characters get "(Clone)" appended to their name. Stripping it lets the name
        // match the avatar keys of hairDataMap. When there is no entry, the hair keeps the
        // transform it got from SetParent.
        charName = charName.Replace("(Clone)", string.Empty);
        Dictionary<string, HairData> hairsByName = null;
        if (hairDataMap.TryGetValue(charName, out hairsByName))
        {
            HairData hairData = null;
            if (hairsByName.TryGetValue(hairName, out hairData))
            {
                hair.localPosition = hairData.pos;
                hair.localRotation = hairData.rot;
                hair.localScale = hairData.scale;
            }
        }
    }
#endregion

#region serialize
    /// <summary>
    /// Each opened part in skinPartInfos is written as spid0, spid1 and so on, with the total in
    /// spid_c, and opened skins go to sfid keys the same way. Keys left over from a larger earlier
    /// count stay stored, but Deserialize never reads past the count.
    /// </summary>
    public void Serialize()
    {
        int count = 0;
        foreach (var skin in skinPartInfos)
        {
            if (skin.shopInfo.isOpened)
            {
                SPlayerPrefs.SetInt("spid" + count, skin.skinID);
                count++;
            }
        }
        SPlayerPrefs.SetInt("spid_c", count);

        count = 0;
        foreach (var skin in skinsByID)
        {
            if (skin.shopInfo.isOpened)
            {
                SPlayerPrefs.SetInt("sfid" + count, skin.skinID);
                count++;
            }
        }
        SPlayerPrefs.SetInt("sfid_c", count);
    }

    /// <summary>
    /// Needs AfterInitInstance to have filled allParts and skinsByID. This only sets isOpened to
    /// true and never closes anything. A saved part id missing from allParts throws
    /// KeyNotFoundException, and a saved skin id outside skinsByID throws IndexOutOfRangeException.
    /// </summary>
    public void Deserialize()
    {
        int count = SPlayerPrefs.GetInt("spid_c", 0);
        for (int i = 0; i < count; i++)
        {
            int partID = SPlayerPrefs.GetInt("spid" + i, -1);
            allParts[partID].shopInfo.isOpened = true;
        }

        count = SPlayerPrefs.GetInt("sfid_c", 0);
        for (int i = 0; i < count; i++)
        {
            int skinID = SPlayerPrefs.GetInt("sfid" + i, -1);
            skinsByID[skinID].shopInfo.isOpened = true;
        }
    }
#endregion

#region Exteranal Functions
    public void UndressAllFromCharacter(CharMesh charMesh)
    {
        // Renderers whose objects were already destroyed compare equal to null in Unity and are
        // skipped. Both dictionaries are then cleared, so the character has no recorded slots
        // left.
        foreach (var item in charMesh.skinParts)
        {
            foreach (Renderer ren in item.Value)
            {
                if (ren != null)
                {
                    Destroy(ren.gameObject);
                }
            }
        }
        charMesh.skinParts.Clear();
        charMesh.skinIdParts.Clear();
    }

    public void UndressSkinPartFromCharacter(int charID, CharMesh charMesh, SkinPartType part)
    {
        IntEnc id = (IntEnc)(-1);
        // In this class skinParts and skinIdParts are always written together, so a slot found
        // here is also in skinParts. A slot that is not recorded leaves the method doing nothing.
        if (charMesh.skinIdParts.TryGetValue(part, out id))
        {
            foreach (Renderer ren in charMesh.skinParts[part])
            {
                if (ren != null)
                {
                    Destroy(ren.gameObject);
                }
            }

            charMesh.skinParts.Remove(part);
            charMesh.skinIdParts.Remove(part);
        }
    }

    /// <summary>
    /// Dresses every part of one skin. Renderers already recorded for a slot are not destroyed
    /// here; the slot's dictionary entries are overwritten. Each new object is collected as a
    /// TransLink and parented only after all parts are built.
    /// </summary>
    public void LoadSkinOnCharacter(int charID, CharMesh charMesh, int skinID, Material material, SkinQuality bonesPerVert = SkinQuality.Bone4)
    {
        SkinInfo skinInfo = skinsByID[skinID];

        List<TransLink> links = new List<TransLink>();
        string avatar = Singleton<GameController>.Instance.avatarController.GenAvatarName(charID);
        // Resets the head to its default mesh before any draining part can replace it.
        charMesh.skinedMeshRenderer.sharedMesh = charMesh.defaultSkinedMeshRenderer.sharedMesh;
        for (int i = 0; i < skinInfo.skinParts.Count; i++)
        {
            SkinPartInfo skinPart = skinInfo.skinParts[i];
            SkinPartInfo.CharParts chParts = null;
            // Parts are keyed by the avatar name from GenAvatarName(charID). A part with no entry
            // for that avatar is skipped and leaves no slot record.
            skinPart.partsByCharacter.TryGetValue(avatar, out chParts);

            if (chParts == null)
            {
                continue;
            }

            List<Renderer> renderers = new List<Renderer>();
            charMesh.skinParts[skinPart.skinPartType] = renderers;
            charMesh.skinIdParts[skinPart.skinPartType] = (IntEnc)skinPart.skinID;

            //relared
            if (chParts.relatedRenderers.Length > 0)
            {
                foreach (SkinnedMeshRenderer baser in chParts.relatedRenderers)
                {
                    // The clone is parented with worldPositionStays false, which keeps the
                    // prefab's local values. It must have a parent before LoadSkinedMeshRenderer
                    // runs, because CopySkin looks up bones under smrTo.transform.parent.
                    SkinnedMeshRenderer smr = UnityEngine.Object.Instantiate<SkinnedMeshRenderer>(baser);
                    smr.transform.SetParent(charMesh.transform, false);
                    smr.gameObject.layer = bodyPartLayer;
                    smr.quality = bonesPerVert;
                    smr.updateWhenOffscreen = true;
                    LoadSkinedMeshRenderer(charMesh, baser, smr, skinPart.draining);

                    links.Add(new TransLink
                    {
                        linkTo = charMesh.transform,
                        link = smr.transform,
                    });

                    renderers.Add(smr);
                }
            }

            //pathes
            for (int j = 0; j < chParts.parts.parts.Count; j++)
            {
                string path = chParts.parts.parts[j];
                SkinPartInfo.Parts.Links childLinks = chParts.parts.links[j];
                // The resource folder is the avatar named by charMesh.skinCharacterID, not the one
                // derived from charID.
                string name = Singleton<GameController>.Instance.avatarController.charAvatars[charMesh.skinCharacterID].name;

                string resPath = "SkinParts/" + name + "/" + path;
                // Resources.Load returns null when nothing is at the path, and Object.Instantiate
                // then throws.
                GameObject part = (GameObject)Resources.Load(resPath);

                GameObject partObject = UnityEngine.Object.Instantiate<GameObject>(part);
                Transform transform = charMesh.transform;
                Renderer ren = partObject.GetComponent<Renderer>();
                renderers.Add(ren);
                // Child indexes are followed from the last element to the first. With links {2,
                // 0}, the walk is root.GetChild(0) and then GetChild(2).
                for (int k = childLinks.links.Length - 1; k >= 0; k--)
                {
                    transform = transform.GetChild(childLinks.links[k]);
                }
                links.Add(new TransLink
                {
                    linkTo = transform,
                    link = partObject.transform,
                });
            }
        }

        // Assigning the shared material and then reading .material makes Unity create a
        // per-renderer instance. Setting mainTexture on it keeps each part's own texture without
        // changing the shared material.
        if (material != null)
        {
            foreach (var item in links)
            {
                Renderer otherRen = item.link.GetComponent<Renderer>();
                Texture txt = otherRen.material.mainTexture;
                otherRen.material = material;
                otherRen.material.mainTexture = txt;
                // Both branches parent with worldPositionStays false, so each prefab's local
                // transform becomes an offset from its target.
                item.link.SetParent(item.linkTo, false);
            }
        }
        else
        {
            foreach (var item in links)
            {
                item.link.SetParent(item.linkTo, false);
            }
        }
        links.Clear();
    }

    /// <summary>
    /// Rebinds the clone to the character through CopySkin. If the part drains, the head is pushed
    /// inward along its normals inside the head bounds, and the result is assigned as a new mesh.
    /// If it does not drain, the default head mesh is restored. Any exception is logged and not
    /// rethrown.
    /// </summary>
    private void LoadSkinedMeshRenderer(CharMesh charMesh, Renderer baser, Renderer mesh, bool draining)
    {
        if (baser)
        {
            try
            {
                SkinnedMeshRenderer sMesh = mesh.GetComponent<SkinnedMeshRenderer>();
                CopySkin((SkinnedMeshRenderer)baser, (SkinnedMeshRenderer)mesh);

                if (draining)
                {
                    Mesh meshToDrain = sMesh.sharedMesh;
                    Vector3[] meshVertices = meshToDrain.vertices;

                    Mesh headMesh = charMesh.defaultSkinedMeshRenderer.sharedMesh;
                    Vector3[] headMeshVertices = headMesh.vertices;
                    Vector3[] headMeshNormals = headMesh.normals;

                    Vector3 max = new Vector3(int.MaxValue, int.MaxValue, int.MaxValue);
                    Vector3 min = new Vector3(int.MinValue, int.MinValue, int.MinValue);
                    for (int i = 0; i < meshVertices.Length; i++)
                    {
                        if (meshVertices[i].x > min.x) min.x = meshVertices[i].x;
                        if (meshVertices[i].y > min.y) min.y = meshVertices[i].y;
                        if (meshVertices[i].z > min.z) min.z = meshVertices[i].z;

                        if (meshVertices[i].x < max.x) max.x = meshVertices[i].x;
                        if (meshVertices[i].y < max.y) max.y = meshVertices[i].y;
                        if (meshVertices[i].z < max.z) max.z = meshVertices[i].z;
                    }

                    Bounds headMeshBounds = headMesh.bounds;
                    // Raises the top of the head bounds by skinHeadOffset. A max y of 1.8 with
                    // offset (0, 0.2, 0) covers vertices up to 2.0.
                    headMeshBounds.SetMinMax(headMeshBounds.min, headMeshBounds.max + charMesh.skinHeadOffset);
                    for (int i = 0; i < headMeshVertices.Length; i++)
                    {
                        if (headMeshBounds.Contains(headMeshVertices[i]))
                        {
                            // Moves each vertex inside the bounds by normalReduceFactor (0.12)
                            // against its normal. Vertex (0, 1.7, 0.1) with normal (0, 0, 1)
                            // becomes (0, 1.7, -0.02).
                            headMeshVertices[i] = headMeshVertices[i] + -headMeshNormals[i] * normalReduceFactor;
                        }
                    }

                    Mesh resHeadMesh = new Mesh();
                    // Vertices are set first so that the triangle indexes assigned later point at
                    // existing vertices. Normals, triangles, UVs, bone weights and bind poses come
                    // from the head, so the new mesh skins with the same bones. The bounds are
                    // then recomputed from the moved vertices.
                    resHeadMesh.vertices = headMeshVertices;
                    resHeadMesh.normals = headMesh.normals;
                    resHeadMesh.triangles = headMesh.triangles;
                    resHeadMesh.uv = headMesh.uv;
                    resHeadMesh.boneWeights = headMesh.boneWeights;
                    resHeadMesh.bindposes = headMesh.bindposes;
                    resHeadMesh.RecalculateBounds();

                    // Copies the bone binding from the default renderer onto the head renderer
                    // without replacing its mesh. The drained mesh is assigned right after.
                    CopySkin(charMesh.defaultSkinedMeshRenderer, charMesh.skinedMeshRenderer, false);
                    charMesh.skinedMeshRenderer.sharedMesh = resHeadMesh;
                }
                else
                {
                    // Within one dressing call, a later part that does not drain undoes the
                    // drained head set by an earlier part.
                    charMesh.skinedMeshRenderer.sharedMesh = charMesh.defaultSkinedMeshRenderer.sharedMesh;
                }
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }
        }
    }

    private void CopySkin(SkinnedMeshRenderer smrFrom, SkinnedMeshRenderer smrTo, bool copySharedMesh = true)
    {
        // Bones are looked up by name under smrTo's parent. Source bones with no match are left
        // out of the new bones array.
        smrTo.rootBone = Utils.FindDeepChild(smrTo.transform.parent, smrFrom.rootBone.name);
        if (copySharedMesh)
        {
            smrTo.sharedMesh = smrFrom.sharedMesh;
        }
        smrTo.material = smrFrom.sharedMaterial;
        smrTo.transform.localPosition = smrFrom.transform.localPosition;
        smrTo.localBounds = smrFrom.localBounds;

        List<Transform> tempTransforms = new List<Transform>();
        foreach (Transform bone in smrFrom.bones)
        {
            Transform targetBone = Utils.FindDeepChild(smrTo.transform.parent, bone.name);
            if (targetBone != null)
            {
                tempTransforms.Add(targetBone);
            }
        }
        smrTo.bones = tempTransforms.ToArray();
        smrTo.sharedMesh.bindposes = smrFrom.sharedMesh.bindposes;
    }

    /// <summary>
    /// Puts one part on the character. The slot is undressed first, so the new part replaces the
    /// old one. Hair is loaded from SkinParts/Hairs, attached to charMesh.head and adjusted by
    /// FixHair. Other slots use the avatar's CharParts. Exceptions from single renderers or prefabs
    /// are swallowed, and the loop goes on.
    /// </summary>
    public void LoadSkinPartOnCharacter(int charID, CharMesh charMesh, int skinpartID, Material material = null, SkinQuality bonesPerVert = SkinQuality.Bone4, bool updateWhenoffscreen = true)
    {
        SkinPartInfo skinpart = allParts[skinpartID];
        SkinPartType partType = skinpart.skinPartType;

        string avatar = Singleton<GameController>.Instance.avatarController.GenAvatarName(charID);
        // Resets the head mesh before undressing, so a drained head from an earlier part is undone
        // even when the new part does not drain.
        charMesh.skinedMeshRenderer.sharedMesh = charMesh.defaultSkinedMeshRenderer.sharedMesh;
        UndressSkinPartFromCharacter(charID, charMesh, partType);

        if (partType == SkinPartType.HAIR)
        {
            List<Renderer> renderers = new List<Renderer>();
            charMesh.skinParts[skinpart.skinPartType] = renderers;
            // The hair slot is recorded even when skinpart.name is null, in which case its
            // renderer list stays empty.
            charMesh.skinIdParts[skinpart.skinPartType] = (IntEnc)skinpart.skinID;

            if (skinpart.name != null)
            {
                try
                {
                    string path = "SkinParts/Hairs/" + skinpart.name;
                    GameObject part = (GameObject)Resources.Load(path);
                    GameObject hair = UnityEngine.Object.Instantiate<GameObject>(part);
                    renderers.Add(hair.GetComponent<Renderer>());
                    hair.transform.SetParent(charMesh.head, false);
                    // FixHair is keyed by the loaded prefab's name, not by skinpart.name.
                    FixHair(avatar, part.name, hair.transform);

                    if (material != null)
                    {
                        Renderer otherRen = hair.GetComponent<Renderer>();
                        Texture txt = otherRen.material.mainTexture;
                        otherRen.material = material;
                        otherRen.material.mainTexture = txt;
                    }
                }
                catch (Exception e)
                {
                }
            }
        }
        else
        {
            SkinPartInfo.CharParts chParts = null;
            skinpart.partsByCharacter.TryGetValue(avatar, out chParts);
            if (chParts == null)
            {
                // The slot was already undressed above. An avatar with no data for this part
                // therefore leaves the slot empty.
                return;
            }

            List<Renderer> renderers = new List<Renderer>();
            charMesh.skinParts[skinpart.skinPartType] = renderers;
            charMesh.skinIdParts[skinpart.skinPartType] = (IntEnc)skinpart.skinID;

            // Holds the renderer created last: the last path prefab, or the last related clone
            // when there are no path prefabs. The material below is applied only to it.
            Renderer end = null;

            //relared
            if (chParts.relatedRenderers.Length > 0)
            {
                foreach (SkinnedMeshRenderer sMesh in chParts.relatedRenderers)
                {
                    try
                    {
                        end = UnityEngine.Object.Instantiate<SkinnedMeshRenderer>(sMesh);
                        end.transform.SetParent(charMesh.transform, false);
                        end.gameObject.layer = bodyPartLayer;
                        ((SkinnedMeshRenderer)end).updateWhenOffscreen = updateWhenoffscreen;
                        ((SkinnedMeshRenderer)end).quality = bonesPerVert;

                        LoadSkinedMeshRenderer(charMesh, sMesh, end, skinpart.draining);

                        renderers.Add(end);
                    }
                    catch (Exception e)
                    {
                    }
                }
            }
            
            //pathes
            for (int k = 0; k < chParts.parts.parts.Count; k++)
            {
                try
                {
                    string path = chParts.parts.parts[k];
                    SkinPartInfo.Parts.Links childLinks = chParts.parts.links[k];
                    string name = Singleton<GameController>.Instance.avatarController.charAvatars[charMesh.skinCharacterID].name;

                    string resPath = "SkinParts/" + name + "/" + path;
                    GameObject shirt = UnityEngine.Object.Instantiate<GameObject>((GameObject)Resources.Load(resPath));
                    Transform parent = charMesh.transform;
                    end = shirt.GetComponent<Renderer>();
                    renderers.Add(end);
                    for (int m = childLinks.links.Length - 1; m >= 0; m--)
                    {
                        parent = parent.GetChild(childLinks.links[m]);
                    }
                    shirt.transform.SetParent(parent, false);
                }
                catch(Exception e)
                {

                }
            }

            if (material != null)
            {
                Texture txt = end.material.mainTexture;
                end.material = material;
                end.material.mainTexture = txt;
            }
        }
    }

    /// <summary>
    /// Same steps as LoadSkinPartOnCharacter, except that the slot is not undressed first,
    /// updateWhenOffscreen is always true, and exceptions from loading are not caught here.
    /// </summary>
    public void LoadSkinPartOnCard(int charID, CharMesh charMesh, int skinpartID, Material material = null, SkinQuality bonesPerVert = SkinQuality.Bone4)
    {
        SkinPartInfo skinpart = allParts[skinpartID];
        SkinPartType partType = skinpart.skinPartType;

        string avatar = Singleton<GameController>.Instance.avatarController.GenAvatarName(charID);
        charMesh.skinedMeshRenderer.sharedMesh = charMesh.defaultSkinedMeshRenderer.sharedMesh;

        if (partType == SkinPartType.HAIR)
        {
            List<Renderer> renderers = new List<Renderer>();
            charMesh.skinParts[skinpart.skinPartType] = renderers;
            charMesh.skinIdParts[skinpart.skinPartType] = (IntEnc)skinpart.skinID;

            if (skinpart.name != null)
            {
                string path = "SkinParts/Hairs/" + skinpart.name;
                GameObject part = (GameObject)Resources.Load(path);
                GameObject hair = UnityEngine.Object.Instantiate<GameObject>(part);
                renderers.Add(hair.GetComponent<Renderer>());
                hair.transform.SetParent(charMesh.head, false);
                FixHair(avatar, part.name, hair.transform);

                if (material != null)
                {
                    Renderer otherRen = hair.GetComponent<Renderer>();
                    Texture txt = otherRen.material.mainTexture;
                    otherRen.material = material;
                    otherRen.material.mainTexture = txt;
                }
            }
        }
        else
        {
            SkinPartInfo.CharParts chParts = null;
            skinpart.partsByCharacter.TryGetValue(avatar, out chParts);
            if (chParts == null)
            {
                return;
            }

            List<Renderer> renderers = new List<Renderer>();
            charMesh.skinParts[skinpart.skinPartType] = renderers;
            charMesh.skinIdParts[skinpart.skinPartType] = (IntEnc)skinpart.skinID;

            Renderer end = null;

            //relared
            if (chParts.relatedRenderers.Length > 0)
            {
                foreach (SkinnedMeshRenderer sMesh in chParts.relatedRenderers)
                {
                    end = UnityEngine.Object.Instantiate<SkinnedMeshRenderer>(sMesh);
                    end.transform.SetParent(charMesh.transform, false);
                    end.gameObject.layer = bodyPartLayer;
                    ((SkinnedMeshRenderer)end).updateWhenOffscreen = true;
                    ((SkinnedMeshRenderer)end).quality = bonesPerVert;

                    LoadSkinedMeshRenderer(charMesh, sMesh, end, skinpart.draining);

                    renderers.Add(end);
                }
            }

            //pathes
            for (int k = 0; k < chParts.parts.parts.Count; k++)
            {
                string path = chParts.parts.parts[k];
                SkinPartInfo.Parts.Links childLinks = chParts.parts.links[k];
                string name = Singleton<GameController>.Instance.avatarController.charAvatars[charMesh.skinCharacterID].name;

                string resPath = "SkinParts/" + name + "/" + path;
                GameObject shirt = UnityEngine.Object.Instantiate<GameObject>((GameObject)Resources.Load(resPath));
                Transform parent = charMesh.transform;
                end = shirt.GetComponent<Renderer>();
                renderers.Add(end);
                for (int m = childLinks.links.Length - 1; m >= 0; m--)
                {
                    parent = parent.GetChild(childLinks.links[m]);
                }
                shirt.transform.SetParent(parent, false);
            }

            if (material != null)
            {
                Texture txt = end.material.mainTexture;
                end.material = material;
                end.material.mainTexture = txt;
            }
        }
    }

    public AvatarController.ShopInfo GetSkinShopData(int fullSkinID)
    {
        // fullSkinID is a position in skinsByID, and an out-of-range value throws.
        SkinInfo skin = skinsByID[fullSkinID];
        return skin.shopInfo;
    }
#endregion
    /// <summary>
    /// The order matters. Cost lists are allocated before anything is added to them. The "none"
    /// parts go in first so they sit at index 0. skins is filled before parts so the parentSkin
    /// lookup can find them. skinsByID is built after the parts are attached, shop defaults after
    /// allParts is complete, and LoadHairs runs last.
    /// </summary>
    public override void AfterInitInstance()
    {
        for (int i = 0; i <= maxCostLvl; i++)
        {
            hatsCosts[i] = new List<SkinPartInfo>();
            hairsCosts[i] = new List<SkinPartInfo>();
            bodiesCosts[i] = new List<SkinPartInfo>();
            legsCosts[i] = new List<SkinPartInfo>();
        }

        //no hat
        {
            // The "none" entries get the fixed ids 10001 to 10003. They are opened, show
            // undressSign, have souls -1 and showInShop true. Each goes into one slot list and
            // into allParts, but into no cost list.
            SkinPartInfo noneHat = new SkinPartInfo();
            noneHat.skinID = 10001;
            noneHat.shopInfo.isOpened = true;
            noneHat.shopInfo.shopIcon = undressSign;
            noneHat.skinPartType = SkinPartType.HAIR;
            noneHat.disallowedMask = (int)SkinPartType.HAT;
            noneHat.showInShop = true;
            noneHat.shopInfo.souls = -1;
            hats.Add(noneHat);
            allParts[noneHat.skinID] = noneHat;

            SkinPartInfo noneBody = new SkinPartInfo();
            noneBody.skinID = 10002;
            noneBody.shopInfo.isOpened = true;
            noneBody.shopInfo.shopIcon = undressSign;
            noneBody.skinPartType = SkinPartType.BODY;
            noneBody.disallowedMask = (int)SkinPartType.BODY;
            noneBody.showInShop = true;
            noneBody.shopInfo.souls = -1;
            bodies.Add(noneBody);
            allParts[noneBody.skinID] = noneBody;

            SkinPartInfo noneFoot = new SkinPartInfo();
            noneFoot.skinID = 10003;
            noneFoot.shopInfo.isOpened = true;
            noneFoot.shopInfo.shopIcon = undressSign;
            noneFoot.skinPartType = SkinPartType.FOOT;
            noneFoot.disallowedMask = (int)SkinPartType.FOOT;
            noneFoot.showInShop = true;
            noneFoot.shopInfo.souls = -1;
            legs.Add(noneFoot);
            allParts[noneFoot.skinID] = noneFoot;
        }

        foreach (var skn in skinsList)
        {
            skins[skn.shopInfo.name] = skn;
        }

        for (int i = 0; i < skinPartInfos.Count; i++)
        {
            SkinPartInfo part = skinPartInfos[i];

            // Copies the part's name and id into its shop info, which the shop lookups such as
            // GetSkinPartToLowerCases read.
            part.shopInfo.name = part.name;
            part.shopInfo.itemID = part.skinID;
            allParts[part.skinID] = part;

            SkinInfo skin;
            string parentSkin = part.parentSkin;
            // Parts are joined to their skin by name. An empty parentSkin, or one that names no
            // skin, leaves the part outside every skin.
            if (parentSkin != null && parentSkin.Length > 0 && skins.TryGetValue(parentSkin, out skin))
            {
                // A skin stays opened only if all its parts are opened: one closed part closes it.
                // This step never opens a skin.
                if (skin.shopInfo.isOpened && !part.shopInfo.isOpened)
                {
                    skin.shopInfo.isOpened = false;
                }

                skin.skinParts.Add(part);
                skin.shopInfo.itemID = skin.skinID;
            }

            switch (part.skinPartType)
            {
                case SkinPartType.NONE:
                    break;

                case SkinPartType.HAIR:
                    // Parts with showInShop false reach allParts only, not the slot or cost lists.
                    if (part.showInShop)
                    {
                        hats.Add(part);
                        hairs.Add(part);
                        if (part.costLvl >= 0)
                        {
                            // Goes from maxCostLvl down to costLvl, so costLvl 1 is added to lists
                            // 4, 3, 2 and 1. A costLvl above maxCostLvl adds the part to no list.
                            for (int j = maxCostLvl; j >= part.costLvl; j--)
                            {
                                hatsCosts[j].Add(part);
                                hairsCosts[j].Add(part);
                            }
                        }
                    }
                    break;

                case SkinPartType.HAT:
                    if (part.showInShop)
                    {
                        hats.Add(part);
                        if (part.costLvl >= 0)
                        {
                            for (int j = maxCostLvl; j >= part.costLvl; j--)
                            {
                                hatsCosts[j].Add(part);
                            }
                        }
                    }
                    break;

                case SkinPartType.BODY:
                    if (part.showInShop)
                    {
                        bodies.Add(part);
                        if (part.costLvl >= 0)
                        {
                            for (int j = maxCostLvl; j >= part.costLvl; j--)
                            {
                                bodiesCosts[j].Add(part);
                            }
                        }
                    }
                    break;

                case SkinPartType.FOOT:
                    if (part.showInShop)
                    {
                        legs.Add(part);
                        if (part.costLvl >= 0)
                        {
                            for (int j = maxCostLvl; j >= part.costLvl; j--)
                            {
                                legsCosts[j].Add(part);
                            }
                        }
                    }
                    break;
            }
        }

        // Rebuilt here, after the parts are attached, so every SkinInfo in it already has its
        // skinParts.
        skinsByID = new List<SkinInfo>(skins.Values);

        foreach (var item in shopPartDefaults)
        {
            // The allParts indexer throws KeyNotFoundException for an unknown shopPartDefault.
            // That ends AfterInitInstance before LoadHairs runs.
            shopPartDefaultsByCharID[Singleton<GameController>.Instance.avatarController.GenAvatarID(item.avatarName)] = allParts[item.shopPartDefault];
        }

        try
        {
            // A failure is logged and not thrown, so hairDataMap may stay empty or only partly
            // filled.
            LoadHairs();
        }
        catch (Exception e)
        {
            Debug.Log("SkinController::Load FAILD " + e.ToString());
        }
    }

    private void Awake()
    {
        // bodyPartLayer is set after InitInstance. LayerMask.NameToLayer returns -1 when no layer
        // is named BodyParts.
        InitInstance();

        bodyPartLayer = LayerMask.NameToLayer("BodyParts");
    }

    /// <summary>
    /// AddSkinPart takes the next counter value that is not a key in tmpIds as the id of a new
    /// part.
    /// </summary>
    protected int tmpCounter = 0;
    protected Dictionary<int, int> tmpIds = new Dictionary<int, int>();

    public void ClearSkinList()
    {
        // Only the source list is cleared. The tables built by AfterInitInstance keep their
        // entries.
        skinPartInfos.Clear();
    }

    public void LoadSkinData(CharAvatar avatar, Animator relatedAnim, bool islocal = false)
    {

    }

    /// <summary>
    /// Adds a part to skinPartInfos, or updates the part of the same name, and adds or refreshes
    /// that avatar's CharParts. The avatar data is stored in charParts, which is [NonSerialized].
    /// The dressing methods read partsByCharacter.
    /// </summary>
    public void AddSkinPart(string skinPartName, string avatar, string skinType, string parentSkin, int disallowed, SkinPartType skinPart, List<string> pathToParts, List<SkinPartInfo.Parts.Links> links, List<SkinnedMeshRenderer> meshRelated, bool show)
    {
        SkinPartInfo skinPartInfo = new SkinPartInfo();
        SkinPartInfo.CharParts charParts = null;

        // A skin type of "None" drops the parent, so the part belongs to no skin.
        if (skinType == "None")
        {
            parentSkin = null;
        }

        bool isExist = false;
        foreach (SkinPartInfo sinfo in skinPartInfos)
        {
            if (skinPartName == sinfo.name)
            {
                isExist = true;
                skinPartInfo = sinfo;
                if (skinPartInfo.charParts == null)
                {
                    skinPartInfo.charParts = new List<SkinPartInfo.CharParts>();
                }
                // An existing part keeps one CharParts per avatar. The entry is found by avatar
                // name, or added when missing.
                charParts = skinPartInfo.charParts.Find((SkinPartInfo.CharParts a) => { return a.avatar == avatar; });
                if (charParts == null)
                {
                    charParts = new SkinPartInfo.CharParts();
                    charParts.avatar = avatar;
                    skinPartInfo.charParts.Add(charParts);
                }
                break;
            }
        }

        if (!isExist)
        {
            skinPartInfo = new SkinPartInfo();
            skinPartInfo.charParts = new List<SkinPartInfo.CharParts>();

            //get free id
            while (true)
            {
                // Ids count up from 1 by pre-increment and skip keys in tmpIds. The counter lives
                // on between calls, so each new part in a session gets a larger id.
                int id = ++tmpCounter;

                if (!tmpIds.ContainsKey(id))
                {
                    skinPartInfo.skinID = id;
                    break;
                }
            }

            charParts = new SkinPartInfo.CharParts();
            skinPartInfo.charParts.Add(charParts);
            skinPartInfos.Add(skinPartInfo);
        }

        skinPartInfo.name = skinPartName;
        skinPartInfo.parentSkin = parentSkin;
        skinPartInfo.skinPartType = skinPart;
        skinPartInfo.disallowedMask = disallowed; 
        skinPartInfo.showInShop = show;
        skinPartInfo.shopInfo.isOpened = false;
        if (skinPartInfo.shopInfo == null)
        {
            skinPartInfo.shopInfo = new AvatarController.ShopInfo();
        }
        // With ints, Random.Range excludes the upper bound: souls falls in 0 to 9 and gemsBoost in
        // 1 to 4.
        skinPartInfo.shopInfo.souls = UnityEngine.Random.Range(0, 10);
        skinPartInfo.shopInfo.gemsBoost = UnityEngine.Random.Range(1, 5);

        charParts.avatar = avatar;
        // Stores copies, so later changes to the caller's lists do not reach the part.
        charParts.parts.parts = new List<string>(pathToParts);
        charParts.parts.links = new List<SkinPartInfo.Parts.Links>(links);
        charParts.relatedRenderers = meshRelated.ToArray();
    }

    private void LoadData()
    {

    }

    private void LoadSkinData()
    {
    }

    /// <summary>
    /// A named skin. AfterInitInstance fills skinParts with every part whose parentSkin is this
    /// skin's shop name.
    /// </summary>
    [Serializable]
    public class SkinInfo
    {
        public int skinID;
        public string skinName;
        public List<SkinPartInfo> skinParts;
        public bool draining;
        public AvatarController.ShopInfo shopInfo = new AvatarController.ShopInfo();
        public bool showInShop = true;

        /// <summary>
        /// Checks the player's equipped parts against this skin. When the character has a default
        /// hair, the equipped HAIR must be that hair. With no HAIR equipped, IsDissalowedSkinPart
        /// must return true instead. After that, every other equipped part must belong to this
        /// skin. Without a default hair, an empty equipment fails when the skin has parts.
        /// Otherwise each skin part must be equipped in some slot, and extra equipped parts are
        /// allowed.
        /// </summary>
        public bool IsOnMe(int characterID)
        {
            SkinPartInfo skinPartInfo = Singleton<SkinController>.Instance.GetDefaultHair(characterID);
            if (skinPartInfo != null)
            {
                if (Singleton<PlayerInfo>.Instance.skinParts.ContainsKey(SkinPartType.HAIR))
                {
                    if ((IntEnc)skinPartInfo.skinID != Singleton<PlayerInfo>.Instance.skinParts[SkinPartType.HAIR])
                    {
                        return false;
                    }
                }
                else if (!Utils.IsDissalowedSkinPart(skinPartInfo, Singleton<PlayerInfo>.Instance.skinParts))
                {
                    return false;
                }

                foreach (var item in Singleton<PlayerInfo>.Instance.skinParts)
                {
                    if (item.Key != SkinPartType.HAIR)
                    {
                        if (skinParts.Find(a => (IntEnc)a.skinID == item.Value) == null)
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
            else if (Singleton<PlayerInfo>.Instance.skinParts.Count == 0 && skinParts.Count > 0)
            {
                return false;
            }

            foreach (SkinPartInfo part in skinParts)
            {
                bool isTheSame = false;
                foreach (var pair in Singleton<PlayerInfo>.Instance.skinParts)
                {
                    if(pair.Value == (IntEnc)part.skinID)
                    {
                        isTheSame = true;
                        break;
                    }
                }

                if (!isTheSame)
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Bit flags, so masks such as disallowedMask and dissalowAll can combine several slots.
    /// </summary>
    public enum SkinPartType
    {
        NONE = 0,
        HAIR = 1 << 0,
        HAT = 1 << 1,
        BODY = 1 << 2,
        FOOT = 1 << 3,
        SKIN = 1 << 4,
        CHARACTER = 1 << 5,
        SHOP_BASIC = 1 << 6
    }

    [Serializable]
    public class SkinPartInfo
    {
        [Serializable]
        public class Parts
        {
            [Serializable]
            public class Links
            {
                /// <summary>
                /// Child indexes, followed from last to first when walking down from the character
                /// root to the attach point.
                /// </summary>
                public int[] links;
                [NonSerialized]
                public string[] tmpArray;

                /// <summary>
                /// Copies both lists to arrays. tmpArray is [NonSerialized], so only links is
                /// saved.
                /// </summary>
                public Links(List<int> links, List<string> tmpArray)
                {
                    this.links = links.ToArray();
                    this.tmpArray = tmpArray.ToArray();
                }
            }

            /// <summary>
            /// Parallel lists: links[j] is the attach path for the prefab path parts[j].
            /// </summary>
            public List<string> parts = new List<string>();
            public List<Links> links = new List<Links>();
        }

        [Serializable]
        public class CharParts
        {
            /// <summary>
            /// Data for one avatar: cloned skinned renderers plus prefab paths with their attach
            /// points.
            /// </summary>
            public string avatar;
            public SkinnedMeshRenderer[] relatedRenderers;
            public Parts parts;

            public CharParts()
            {
                parts = new Parts();
            }
        }

        public string name;
        public string parentSkin;
        public int skinID;
        public SkinPartType skinPartType;
        /// <summary>
        /// Combination of SkinPartType bits.
        /// </summary>
        public int disallowedMask;
        [NonSerialized]
        public List<CharParts> charParts;

        public AvatarController.ShopInfo shopInfo = new AvatarController.ShopInfo();
        public bool showInShop = true;

        public bool draining;

        /// <summary>
        /// -1 keeps the part out of every cost list. MakeCostLvl sets it to a value from 0 to 3, or
        /// to maxCostLvl.
        /// </summary>
        public int costLvl = -1;

        /// <summary>
        /// Keyed by the avatar name from GenAvatarName. The dressing methods and isCanPutOn read
        /// it.
        /// </summary>
        public DictionaryCharPartsByStr partsByCharacter = new DictionaryCharPartsByStr();

        public bool isCanPutOn(string charname)
        {
            return partsByCharacter.ContainsKey(charname);
        }

        public void MakeCostLvl()
        {
            // gemsBoost 0 with souls 800 gives 800, which is level 0. gemsBoost 2 with souls 500
            // gives 1200, which is level 1; any non-zero gemsBoost rules out level 0. gemsBoost 20
            // gives 7000, which is level 2, and gemsBoost 30 gives 10500, which is level 3.
            int factor = (shopInfo.gemsBoost * 350 + shopInfo.souls);
            if (factor <= 1000 && shopInfo.gemsBoost == 0)
            {
                costLvl = 0;
            }
            else if (factor <= 4500)
            {
                costLvl = 1;
            }
            else if (factor <= 8000)
            {
                costLvl = 2;
            }
            else
            {
                costLvl = 3;
            }

            // Any price in money overrides the computed level with maxCostLvl.
            if (shopInfo.money > 0)
            {
                costLvl = maxCostLvl;
            }
        }
    }

    /// <summary>
    /// Distance in mesh units that draining moves head vertices inward along their normals.
    /// </summary>
    private float normalReduceFactor = 0.12f;

    /// <summary>
    /// Pairs an object with its future parent, so LoadSkinOnCharacter can parent every part only
    /// after all of them are created.
    /// </summary>
    private struct TransLink
    {
        public Transform linkTo;

        public Transform link;
    }

    /// FIX HAIRS_________________________________
    private void LoadHairs()
    {
        // A later entry with the same avatar and hair name replaces the earlier one. A null
        // hairDatas throws, and AfterInitInstance catches it.
        foreach (var item in hairDatas)
        {
            Dictionary<string, HairData> hairsByName = null;
            if (!hairDataMap.TryGetValue(item.avatarName, out hairsByName))
            {
                hairsByName = new Dictionary<string, HairData>();
                hairDataMap[item.avatarName] = hairsByName;
            }

            hairsByName[item.hairName] = item;
        }
    }

    // Update is called once per frame
    private void Update()
    {

    }
}
