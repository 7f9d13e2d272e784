/*
 * Drives the in-race HUD. Each frame it reads the local avatar to refresh the jump icon and the
 * place label, eases the soul and gem counters, and pulses an ability particle while an ability is
 * held or being rolled. An ability roll runs on a repeating timer: RollAbility schedules
 * rollDelay, which sets rollTime, and Roll then counts rollTime down, cycling random icons until
 * it settles on the avatar's ability. ToFinishMenu saves, then on a later frame leaves the network
 * session and shows the end menu. KillingStatusPanel, in the same file, stacks pooled kill-feed
 * lines and restacks their target heights whenever a line is added or removed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class GameMenu : AbstractMenu
{
	[SerializeField]
	protected StartCountdown startCountdown;
	[SerializeField]
	protected StartCountdown endLevelCountdown;
	[SerializeField]
	protected Image avatarImg;
	[SerializeField]
	protected Text placeText;
	[SerializeField]
	protected Text soulsText;
	[SerializeField]
	protected Text gemsText;

	[SerializeField]
    public StatFinPanel statFinPanel;
	[SerializeField]
	private FinishPanel finishPanel;
	[SerializeField]
	private Sprite[] jumps;
	[SerializeField]
	private Image jumpIcon;
	[SerializeField]
	private RectTransform downPanel;
	[SerializeField]
	private RectTransform upPanel;
	[SerializeField]
	private Text finalSoul;
	[SerializeField]
	private Text finalGems;
	[SerializeField]
	private AnimCount[] animCountPanels;

	private Animator myAnimator;

	/// <summary>
	/// Displayed counter values. Update eases them toward the avatar's real totals, so the text
	/// counts up or down instead of jumping. Show resets them to zero.
	/// </summary>
	private IntEnc prevSoul = IntEnc.IntEncZero;
	private IntEnc prevGems = IntEnc.IntEncZero;

	[SerializeField]
	private ParticleSystem abilityParticle;
	private Vector2 avatarSize;
	private Button avImgBtn;
	/// <summary>
	/// Seconds left in the roll animation. A positive value means a roll is running, which blocks
	/// UseAbility and keeps the particle on. Roll subtracts rollStep every rollStep seconds, so a
	/// 2.5 s roll lasts about 17 ticks.
	/// </summary>
	private float rollTime;
	private float rollDuration = 2.5f;
	private float rollStep = 0.15f;
	public KillingStatusPanel killingStatusPanel;
	public RectTransform finStatHolder;

	private float particleTime;
	/// <summary>
	/// The last two icon indices shown during a roll, kept so that the next tick shows neither of
	/// them.
	/// </summary>
	private int prevID = -1;
	private int prevprevID = -1;
	/// <summary>
	/// Upper bound of the particle pulse. It is set to 5.35 when a roll starts or when nothing is
	/// held, then eased toward 4 each frame while the particle is active.
	/// </summary>
	private float maxSize = 4.85f;

	public override void OnAwake ()
	{
		avImgBtn = avatarImg.GetComponent<Button>();
		avatarSize = avatarImg.rectTransform.sizeDelta;
		myAnimator = GetComponent<Animator>();
		// Both timers are named by string, so renaming AntiCheat or Roll breaks them without a
		// compile error. Roll ticks for the whole life of the menu, and rollTime only decreases
		// inside it.
		InvokeRepeating("AntiCheat", 5f, 5f);
        InvokeRepeating("Roll", rollStep, rollStep);
	}

	public override void Show()
	{
		base.Show();
		// Clears the ability icon and any finish panel left from the last race before the HUD
		// panels are shown again.
		SetAbilityAvatar(null);
		HideFinishMenu();
		downPanel.gameObject.SetActive(true);
		upPanel.gameObject.SetActive(true);
		prevSoul = 0;
		prevGems = 0;
		// Starting at size zero lets Update grow the particle from nothing once an ability
		// arrives.
		abilityParticle.startSize = 0;
		abilityParticle.Stop();
		Singleton<CommercialController>.Instance.EndUpAllCommercial();
	}

	public void OnPause ()
	{

	}

	public void OnPlay ()
	{

	}

	public void OnSound ()
	{

	}

	public void OnRestart ()
	{

	}

    public void UseAbility()
    {
        // A press during a roll is ignored, so the ability cannot fire before the icon settles.
        if (rollTime>0)
        {
            return;
        }
        CharAvatar avatar = Singleton<PhotonController>.Instance.myAvatar;
        if (avatar != null && avatar.myAbility != null && avatar.characterState != CharAvatar.CharacterState.DIE)
        {
            AnaliticsProxy.SendUseAbility();
            Singleton<MTaskController>.Instance.AddMData(new MParameter(MTask.MParram.useAbility, 1));
            avatar.myAbility.MakeAction();
            // The ability is dropped after MakeAction so that it fires only once, and the icon is
            // hidden to match.
            avatar.myAbility = null;
			SetAbilityAvatar(null);
        }
    }

	public void SetAbilityAvatar(Ability ability)
	{
		if (ability == null)
		{
			avatarImg.enabled = false;
		}
		else if (ability.owner != null)
		{
			if (ability.owner.isLocalPlayer)
			{
                // During a roll the icon is left alone, and Roll shows this ability's icon when
                // rollTime runs out.
                if (rollTime <= 0)
                {
                    rollTime = 0;
                    avImgBtn.interactable = true;
                    avatarImg.sprite = ability.abilityInfo.icon;
                    avatarImg.enabled = true;
                }
			}
		}
        // Every path restores the size captured in OnAwake.
        avatarImg.rectTransform.sizeDelta = avatarSize;
	}

	public void RollAbility()
	{
        // A roll starts only when no ability is held. Cancelling first means several calls within
        // 0.1 s start just one roll.
        if (Singleton<PhotonController>.Instance.myAvatar.myAbility == null)
		{
			CancelInvoke("rollDelay");
			Invoke("rollDelay", 0.1f);
		}
	}

	private void rollDelay()
	{
		// From here Roll counts rollTime down. The button stays disabled until Roll or
		// SetAbilityAvatar enables it again.
		rollTime = rollDuration;
        maxSize = 5.35f;
		avImgBtn.interactable = false;
        abilityParticle.startSize = maxSize;
	}

	private void Roll()
	{
		// prev records whether a roll was running before this tick. The GUIController call in the
		// settle branch therefore runs only on the tick where the roll stops.
		float prev = rollTime;
		rollTime -= rollStep;
		if (Singleton<PhotonController>.Instance.myAvatar)
		{
			// Icons keep cycling only while time remains and no ability has been set. An ability
			// that arrives mid-roll ends the roll at once in the else branch.
			if (rollTime > 0 && Singleton<PhotonController>.Instance.myAvatar.myAbility == null)
			{
				int id = Random.Range(0, Singleton<AbilitiesController>.Instance.GetAbilitiesCount());
				// Steps forward past the last two shown indices, wrapping at the count. Example
				// with 5 abilities, prevID 3, prevprevID 4 and a draw of 3: 3 becomes 4, then 4
				// becomes 0, and 0 is shown.
				while (id ==  prevID || id == prevprevID)
				{
					id = (id + 1)%Singleton<AbilitiesController>.Instance.GetAbilitiesCount();
				}
				prevprevID = prevID;
				prevID = id;
				string abilityId =  Singleton<AbilitiesController>.Instance.GetAbilityName(id);
				avatarImg.sprite =  Singleton<AbilitiesController>.Instance.GetAbilityIco(abilityId);
				avatarImg.enabled = true;
				// This call runs on every tick of the roll, and once more when the roll settles on
				// an ability.
				Singleton<GUIController>.Instance.OnClickPlay();
			}
			else
			{
				// Clamps a negative remainder, and also ends a roll early when an ability has
				// already been set.
				rollTime = 0;
				if (Singleton<PhotonController>.Instance.myAvatar.myAbility == null)
				{
					avatarImg.enabled = false;
				}
				else
				{
					if (prev > 0)
					{
						Singleton<GUIController>.Instance.OnClickPlay();
					}
					avImgBtn.interactable = true;
					avatarImg.sprite = Singleton<PhotonController>.Instance.myAvatar.myAbility.abilityInfo.icon;
					avatarImg.enabled = true;
				}
				avatarImg.rectTransform.sizeDelta = avatarSize;
			}
		}
	}

	public void StartCountdown(float delay)
	{
		// Starting the race countdown also cancels any end-of-level countdown that is still
		// running.
		startCountdown.BeginCountdown(delay);
		endLevelCountdown.EndCountdown();
	}

	public void StopCountdown()
	{
		startCountdown.EndCountdown();
	}

	public void StartLevelEndCountdown(float delay)
	{
		endLevelCountdown.BeginCountdown(delay);
	}

	public void StopLevelEndCountdown()
	{
		// Stops both countdowns, not only the end-of-level one.
		startCountdown.EndCountdown();
		endLevelCountdown.EndCountdown();
	}

	public void OnMenu()
	{
		// Only asks for confirmation. The actual leave happens in ok, which is wired as the
		// popup's OK callback.
		PopUp popUp = Singleton<PopUpController>.Instance.ShowPopUp("Warning", true);
		popUp.okBtnCallback = ok;
		Singleton<GUIController>.Instance.OnWarningPlay();
	}

	private void ok()
	{
		// If either menu is missing or of another type, the as-cast yields null, the exception is
		// caught here, and the remaining step does not run.
		try
		{
            
            (Singleton<GUIController>.Instance.GetMenu(MenuListID.END) as EndMenu).counter++;
			(Singleton<GUIController>.Instance.GetMenu(MenuListID.LOBBY) as LobbyMenu).ToMainMenuNoCheck();
		}
		catch
		{ }
	}


	public void ToFinishMenu()
	{
        Singleton<PlayerInfo>.Instance.AntiCheatCheck(true);
        Singleton<PlayerProfile>.Instance.PostScore((int)Singleton<PlayerInfo>.Instance.trophy, false);
        // A local notification is requested only when GameController.race is above 1.
        if (Singleton<GameController>.Instance.race > 1)
        {
            Singleton<Notification>.Instance.RequestForLocalNotify();
        }

        HideFinishMenu();
		downPanel.gameObject.SetActive(false);
		upPanel.gameObject.SetActive(false);

		// Progress is saved before leaving. The short Invoke runs the teardown on a later frame
		// rather than inside this call.
		Singleton<PlayerInfo>.Instance.Save();
		Invoke("showFinishMenu", 0.01f);
	}

	private void showFinishMenu()
	{
        try
        {
            Singleton<PopUpController>.Instance.CloseAll();
            // The steps run in order: close popups, end the network session, return to the main
            // menu, show the end menu. An exception in any step skips the rest.
            Singleton<PhotonController>.Instance.DisonectFromPhoton();
            Singleton<GameController>.Instance.ToMainMenu();
            Singleton<GUIController>.Instance.ShowMenu(MenuListID.END, true);
        }
		catch
		{ }
	}

	public void ShowFinishMenu()
	{
		// The guard keeps repeated calls from restarting the animation and the counters.
		if (finishPanel.gameObject.activeSelf)
		{
			return;
		}
		finishPanel.gameObject.SetActive(true);

		CharAvatar avatar = Singleton<PhotonController>.Instance.myAvatar;

		myAnimator.SetTrigger("Finish");
		foreach (AnimCount anim in animCountPanels)
		{
			anim.gameObject.SetActive(false);
			anim.fromValue = 0;
		}
		// Uses fixed indices, so the array needs at least three entries. Panel 0 counts souls,
		// panel 1 gems, and panel 2 trophies from the current total to the total plus the place
		// reward, both floored at zero. Example: trophy 10 with a reward of 5 counts from 10 to
		// 15.
		animCountPanels[0].toValue = avatar.Souls;
		animCountPanels[1].toValue = avatar.Gemss;
		animCountPanels[2].fromValue = Mathf.Max(0, avatar.photonLobbyData.trophy);
		animCountPanels[2].toValue = Mathf.Max(0, avatar.photonLobbyData.trophy + Singleton<GameController>.Instance.GetTropy(avatar.finishPlace));
		// Two seconds later, the network finish order is read back from the room.
		Invoke("showDebugNetworkFinishPlace", 2);
	}

	public void HideFinishMenu()
	{
		if (!finishPanel.gameObject.activeSelf)
		{
			return;
		}
		// Acts only when the panel is visible, so Show does not send the animator to Idle every
		// time.
		myAnimator.SetTrigger("Idle");
		finishPanel.gameObject.SetActive(false);
		foreach (AnimCount anim in animCountPanels)
		{
			anim.gameObject.SetActive(false);
			anim.fromValue = 0;
		}
	}

	private void showDebugNetworkFinishPlace()
	{

		if (PhotonNetwork.room != null)
		{
			ExitGames.Client.Photon.Hashtable roomProperties = PhotonNetwork.room.customProperties;
			object finishOrder = null;
			// The "fp" entry holds Photon player IDs in finishing order. Non-master clients copy
			// it into the level's placeFinalFix, so this method does more than log. On the master
			// client the list is left unchanged.
			if (roomProperties.TryGetValue("fp", out finishOrder))
			{
				int[] myFinishPlacePhotonIDs = (int[])finishOrder;
				if (!PhotonNetwork.isMasterClient)
				{
					Singleton<GameController>.Instance.level.placeFinalFix = new List<int>(myFinishPlacePhotonIDs);
				}
				// place advances for every ID, including IDs not found in players, so each logged
				// place matches its position in the array.
				int place = 1;
				foreach (int id in myFinishPlacePhotonIDs)
				{
					CharAvatar avatar = null;
					if (Singleton<PhotonController>.Instance.players.TryGetValue(id, out avatar))
					{
						Debug.Log("place " + (place) + ": " + avatar.photonLobbyData.userNameText);
					}
					place++;
				}
			}
		}
	}

	private void AntiCheat()
	{
		Singleton<PlayerInfo>.Instance.AntiCheatCheck(true);
		// Every five seconds, souls are clamped to 0..9999999 and gems to 0..99999.
		Singleton<PlayerInfo>.Instance.souls = Mathf.Clamp(Singleton<PlayerInfo>.Instance.souls, 0, 9999999);
		Singleton<PlayerInfo>.Instance.gems = Mathf.Clamp(Singleton<PlayerInfo>.Instance.gems, 0, 99999);
	}

	void Update()
	{
		bool hasAbility = false;
		CharAvatar avatar = Singleton<PhotonController>.Instance.myAvatar;
		if (avatar != null)
		{
			// JumpCount 0 and 1 each pick a sprite. Two or more shows the first sprite faded to an
			// alpha of about 0.29.
			switch (avatar.JumpCount)
			{
				case 0:
					jumpIcon.sprite = jumps[0];
					jumpIcon.color = new Color(1, 1, 1, 1);
					break;
				case 1:
					jumpIcon.sprite = jumps[1];
					jumpIcon.color = new Color(1, 1, 1, 1);
					break;
				default:
					jumpIcon.sprite = jumps[0];
					jumpIcon.color = new Color(1, 1, 1, 0.294117644f);
					break;
			}
			string placeSuffix = "th";
			// Only places 1, 2 and 3 get their own suffix, and any other value reads "th". The
			// number shown is finishPlace when it is 0 or more, otherwise the live place.
			switch (avatar.place)
			{
				case 1:
					placeSuffix = "st";
					break;
				case 2:
					placeSuffix = "nd";
					break;
				case 3:
					placeSuffix = "rd";
					break;
				default:
					break;
			}
			placeText.text = "<size=60>" + (avatar.finishPlace >= 0 ? avatar.finishPlace : avatar.place) + "</size> " + placeSuffix;

			// Each frame the value moves 10% of the gap, rounded away from its current value so it
			// always changes by at least one. Example: 0 toward 25 gives ceil(2.5)=3, then
			// ceil(5.2)=6, and so on until the two are equal.
			if (prevSoul != avatar.Souls)
			{
				if (prevSoul < avatar.Souls)
				{
					prevSoul = (int)Mathf.Ceil(Mathf.Lerp(prevSoul, avatar.Souls, 0.1f));
				}
				else
				{
					prevSoul = (int)Mathf.Floor(Mathf.Lerp(prevSoul, avatar.Souls, 0.1f));
				}
			}
			if (prevGems != avatar.Gemss)
			{
				if (prevGems < avatar.Gemss)
				{
					prevGems = (int)Mathf.Ceil(Mathf.Lerp(prevGems, avatar.Gemss, 0.1f));
				}
				else
				{
					prevGems = (int)Mathf.Floor(Mathf.Lerp(prevGems, avatar.Gemss, 0.1f));
				}
			}
			soulsText.text = prevSoul.ToString();
			gemsText.text = prevGems.ToString();
			if (avatar.myAbility)
			{
				hasAbility = true;
			}
		}
		// Phase clock for the pulse. It advances every frame, whether or not the particle is
		// shown.
		particleTime += Time.deltaTime;
		if (hasAbility || rollTime > 0)
		{
			if (!abilityParticle.isPlaying)
			{
				abilityParticle.Play();
			}
			// A near-zero particle jumps straight to 3.5, so it does not spend frames invisible
			// while growing.
			if (abilityParticle.startSize < 2)
			{
				abilityParticle.startSize = 3.5f;
			}
			maxSize = Mathf.Lerp(maxSize, 4, 0.03f); 
			// The pulse swings between 3.8 and maxSize with a period of pi seconds, and startSize
			// moves 10% toward it each frame.
			float sizeParticle = Mathf.Lerp(3.8f, maxSize, Mathf.Cos(particleTime * 2) * 0.5f + 0.5f);
			abilityParticle.startSize = Mathf.Lerp(abilityParticle.startSize, sizeParticle, 0.1f);
		}
		else
		{
            maxSize = 5.35f;
			// With no ability and no roll, the button is disabled and the particle shrinks 10% per
			// frame, stopping once it falls below 2.
			avImgBtn.interactable = false;
			abilityParticle.startSize = Mathf.Lerp(abilityParticle.startSize, 0, 0.1f);
			if (abilityParticle.startSize < 2)
			{
				abilityParticle.Stop();
			}
		}
	}

}

public class KillingStatusTextPool : Pools.PoolObject<KillingStatusText>
{
	
}

/// <summary>
/// Keeps a kill feed with the newest line first in bundles. Each line's target height is its index
/// times yStep, and lines from the fifth onward are marked to fade out.
/// </summary>
public class KillingStatusPanel : MonoBehaviour
{
	[SerializeField]
	private KillingStatusText textPrefab;
	private KillingStatusTextPool textPool;
	[SerializeField]
	private float yStep = -35;
	/// <summary>
	/// Holds the newest line first. Destroyed or inactive lines at the tail are pruned on the next
	/// AddLine.
	/// </summary>
	private LinkedList<KillingStatusText> bundles = new LinkedList<KillingStatusText>();

	void Awake()
	{
		textPool = gameObject.AddComponent<KillingStatusTextPool>();
		// Pre-fills the pool with 15 lines under this transform, and GetObject draws from them.
		textPool.FillPool(15, transform, textPrefab);
	}

	void OnEnable()
	{
		// When the panel is re-enabled, every child that is still active is handed back to the
		// pool.
		foreach (Transform t in transform)
		{
			if (t.gameObject.activeSelf)
			{
				textPool.AddToPool(t.GetComponent<KillingStatusText>());
			}
		}
	}

	public void AddLine(string who, string what, string whom, int killStatus)
	{
		while (bundles.Count > 0 && (bundles.Last.Value == null || !bundles.Last.Value.gameObject.activeSelf))
		{
			bundles.RemoveLast();
		}

		// Sets the start height one step past the current newest line, or -yStep when the list is
		// empty. The line then eases to its target of 0. Example: yStep -35 with the newest line
		// at 0 starts the new line at 35.
		float anchoredY = bundles.Count > 0 ? bundles.First.Value.myRectTransform.anchoredPosition.y - yStep : -yStep;
		KillingStatusText kst = textPool.GetObject(transform);
		bundles.AddFirst(kst);
		// With five or more lines, the fifth and later ones get wasRemove and begin fading. They
		// leave the list through Remove.
		if (bundles.Count > 4)
		{
			int count = 0;
			foreach(KillingStatusText k in bundles)
			{
				if (++count >= 5)
				{
					k.wasRemove = true;
				}
			}
		}
		kst.kPanel = this;
		kst.gameObject.SetActive(true);
		// anchoredY is the target that KillingStatusText eases toward. FixPos recomputes it for
		// every line, so the newest gets 0 and each older line is one yStep further.
		kst.anchoredY = 0;
		kst.myRectTransform.anchoredPosition3D = new Vector3(0, kst.anchoredY, 0);
		kst.transform.localScale = Vector3.one;
		kst.Set(Singleton<AbilitiesController>.Instance.GetAbilityStatusIco(what), who, whom, killStatus, anchoredY);
		FixPos();
	}

	private void FixPos()
	{
		int count = 0;
		foreach (KillingStatusText kst in bundles)
		{
			kst.anchoredY = count++ * yStep;
		}
	}

	public void Remove(KillingStatusText kst)
	{
		// Searches from the oldest end. A match goes back to the pool, and the remaining lines
		// close the gap.
		for (var node = bundles.Last; node != null; node = node.Previous)
		{
			if (kst == node.Value)
			{
				textPool.AddToPool(node.Value);
				bundles.Remove(node);
				FixPos();
				break;
			}
		}
	}
}
