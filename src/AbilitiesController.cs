/*
 * Keeps a singleton catalogue of abilities. After instance init it fills two trail pools and
 * builds the cumulative pick chances, the IDs and the per-place lists. GetRndAbility locks each
 * owner for a short time and picks an ability in one of two ways: from the list for the owner's
 * place or by a weighted roll. It then spawns that ability over the network. The pick methods take
 * trails from the pools and shoot them from a spawner or soul core to the picker.
 * BuildAbilityChances must run before any ID lookup, because IDs are list positions after its
 * sort.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class AbilitiesController : Singleton<AbilitiesController> {

  [SerializeField] protected List<Ability> abilities;
  [SerializeField] protected List<Ability> abilitiesForLastPlace;

  /// <summary>
  /// Slot index is place minus one, giving ten slots; slot 9 holds last-place abilities. Every
  /// placePreferred value must lie in 1..10 or indexing fails.
  /// </summary>
  protected List<Ability>[] abilitiesForPlace = new List<Ability>[10];

  [SerializeField] protected AbilityPickTrail AbilityPickTrailPrefab;
  [SerializeField] protected AbilityPickTrail enemySoulPickTrailPrefab;
  [SerializeField] protected string alwaysShowAbilityName = string.Empty;

  [SerializeField]protected float pickedAbilityDelay = 0.2f;

  /// <summary>
  /// Keys are owner IDs currently barred from rolling; each entry is removed by RemoveLockForPicker
  /// after pickedAbilityDelay, or all at once by ClearAll.
  /// </summary>
  protected Dictionary<int, int> locketRndPickers = new Dictionary<int, int>();

  Pools.AbilityPickTrailPool abilityPickTrailPool;
  Pools.AbilityPickTrailPool enemySoulPickTrailPool;

  public override void AfterInitInstance() {
    // Pools and chance tables are built only when the abilities list is assigned.
    if (abilities != null) {
      abilityPickTrailPool = gameObject.AddComponent<Pools.AbilityPickTrailPool>();
      abilityPickTrailPool.FillPool(3, transform, AbilityPickTrailPrefab);

      enemySoulPickTrailPool = gameObject.AddComponent<Pools.AbilityPickTrailPool>();
      enemySoulPickTrailPool.FillPool(3, transform, enemySoulPickTrailPrefab);
      BuildAbilityChances();
    }
  }

  void Awake() {
    InitInstance();
  }

  public void BuildAbilityChances() {
    float allChances = 0.0f;

    foreach (Ability a in abilities) {
      allChances += a.abilityInfo.chance;
    }

    // Sorted by descending chance, then turned into cumulative thresholds. Example: chances 3 and
    // 1 give a total of 4 and fixChance values 0.75 and 1.0, so a roll of 0.8 selects index 1.
    abilities.Sort(
      (a, b) => {
        return a.abilityInfo.chance > b.abilityInfo.chance ? -1 : a.abilityInfo.chance < b.abilityInfo.chance ? 1 : 0;
      }
    );

    float sumNormalizedChance = 0.0f;
    foreach (Ability a in abilities) {
      sumNormalizedChance = sumNormalizedChance + a.abilityInfo.chance / allChances;
      a.fixChance = sumNormalizedChance;
    }

    // IDs equal list positions after sorting, which is what GetAbilityID, IsAbilityKill and
    // GetAbilityByID index by.
    int id = 0;
    foreach (Ability a in abilities) {
      a.abilityID = id;
      id++;
    }

    foreach (Ability a in abilities) {
      for (int i = 0; i < a.placePreferred.Length; ++i) {
        int index = a.placePreferred[i] - 1;
        if (abilitiesForPlace[index] == null) {
          abilitiesForPlace[index] = new List<Ability>();
        }

        abilitiesForPlace[index].Add(a);
      }
    }
  }
  public void ClearAll() {
    locketRndPickers.Clear();
  }

  public void PickAbility(AbilitySpawner spawner, CharAvatar picker) {
    _pickAbility(spawner, picker);
  }

  void _pickAbility(AbilitySpawner spawner, CharAvatar picker) {
    AbilityPickTrail trail = GenAbilityTrailFromPool();
    trail.ShootTrail(picker, spawner.transform);
    spawner.Hide();
  }

  public AbilityPickTrail GenAbilityTrailFromPool() {
    return abilityPickTrailPool.GetObject(transform);
  }
  public void ReturnTrailToPool(AbilityPickTrail trail) {
    abilityPickTrailPool.AddToPool(trail);
  }

  public AbilityPickTrail GenEnemySoulTrailFromPool() {
    return enemySoulPickTrailPool.GetObject(transform);
  }
  public void ReturnEnemySoulToPool(AbilityPickTrail trail) {
    enemySoulPickTrailPool.AddToPool(trail);
  }

  IEnumerator RemoveLockForPicker(int ownerID, float delayTime) {
    yield return new WaitForSeconds(delayTime);
    locketRndPickers.Remove(ownerID);
  }

  public Ability GetRndAbility(int place, int ownerID) {
    CharAvatar charAvatar = null;
    // An owner who already holds an ability gets null, and so does one still inside the lock
    // window.
    if (PhotonController.Instance.players.TryGetValue(ownerID, out charAvatar))
      if (charAvatar.myAbility != null)
        return null;

    int lockedForPlayer = -1;
    if (locketRndPickers.TryGetValue(ownerID, out lockedForPlayer))
      return null;

    locketRndPickers[ownerID] = ownerID;
    StartCoroutine(RemoveLockForPicker(ownerID, pickedAbilityDelay));
    
    int abilID = 0;
    float rnd = Random.Range(0.0f, 1.0f);

    int playersInGame = PhotonNetwork.room != null && PhotonNetwork.room.maxPlayers > 0 ? PhotonNetwork.room.maxPlayers : PlayerInfo.Instance.roomSize;
    // Finishing last in the room maps to slot 10. Example: a room of 4 with place 4 becomes place
    // 10 and uses index 9.
    if (place == playersInGame)
      place = 10;
    
    // Random.Range with ints excludes the upper bound and yields 0, 1 or 2, so a place list that
    // exists is used two times in three.
    if (abilitiesForPlace[place - 1] != null && Random.Range(0, 3) <= 1) {
      List<Ability> abForPlace = abilitiesForPlace[place - 1];
      abilID = abForPlace[Random.Range(0, abForPlace.Count)].abilityID;
    } else {
      // The first cumulative threshold above the roll wins; if none exceeds it, abilID stays 0.
      for (int i = 0; i < abilities.Count; ++i) {
        if (abilities[i].fixChance > rnd) {
          abilID = i;
          break;
        }
      }
    }

    return GetAbilityByID(abilID, ownerID);
  }

  public bool IsAbilityKill(int abilityID) {
    // -1 is the not-found value from GetAbilityID.
    if (abilityID == -1)
      return false;
    return abilities[abilityID].isKill;
  }
  public int GetAbilityID(string abilityName) {
    for (int i = 0; i < abilities.Count; ++i) {
      if (abilities[i].abilityInfo.name == abilityName)
        return i;
    }
    return -1;
  }

  public Sprite GetAbilityStatusIco(string abilityName) {
    for (int i = 0; i < abilities.Count; ++i) {
      if (abilities[i].abilityInfo.name == abilityName) {
        return abilities[i].abilityInfo.statusIcon;
      }
    }
    return null;
  }
  public Sprite GetAbilityIco(string abilityName) {
    for (int i = 0; i < abilities.Count; ++i) {
      if (abilities[i].abilityInfo.name == abilityName) {
        return abilities[i].abilityInfo.icon;
      }
    }
    return null;
  }

  public Ability GetAbilityByID(int abilityID, int ownerId) {
    // Spawns the prefab named after the ability object under this resource path, passing the owner
    // ID as instantiation data.
    GameObject abilityObject = PhotonNetwork.Instantiate("Abilities/AbilitiesHolder/" + abilities[abilityID].name, Vector3.zero, Quaternion.identity, 0, new object[] { ownerId });

    if (abilityObject != null) {
      return abilityObject.GetComponent<Ability>();
    }
    return null;
  }

  public int GetAbilitiesCount() {
    return abilities.Count;
  }

  public string GetAbilityName(int abID) {
    return abilities[abID].abilityInfo.name;
  }

  public void PickEnemySoul(SoulCore soulCore, CharAvatar picker) {
    AbilityPickTrail trail = GenEnemySoulTrailFromPool();
    trail.ShootTrail(picker, soulCore.transform);

    // Tints every trail renderer and particle system with the soul core's material colour,
    // including the _TintColor shader property.
    var color = soulCore.myRenderer.material.color;
    foreach (var r in trail.renderers) {
      r.material.color = color;
      r.material.SetColor("_TintColor", color);
    }

    foreach (var ps in trail.pss) {
      ps.startColor = color;
    }
  }
}
