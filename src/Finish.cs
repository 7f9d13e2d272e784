/*
 * Moves finished racers along per-place rails. PlayRail registers a racer once by photon ID,
 * broadcasts the finish-timer start, detaches movement sync and snaps the racer onto the rail for
 * its place. LateUpdate then advances every registered racer along that rail each frame. Past the
 * rail's second point the racer jumps, and at the rail end it plays the finish animation, while
 * local players and bots raise the player-finish event. Update keeps finishPos on the first rail
 * and, on its first run only, puts remote players that already have a place onto their rails.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Finish : MonoBehaviour {
	private class CharRailData{
		public int place = 1;
		public CharAvatar charAvatar;
		public Vector2 beginPoint;
		public Vector2 endPoint;
		public float currentSpeed;
		public bool isJumpAllowed = true;
		public bool isRailEnded = false;
		public float speedlerp = 0.2f;
	}

	[SerializeField]
	private RailFinish[] placeRail;

	[SerializeField]
	private Transform cameraClampPos;

	public static Vector3 finishPos;

	private bool fistSetCheck = false;

	public Vector3 GetStartPos(){
		return placeRail[0].transform.position;
	}

	/// <summary>
	/// Racers already on a rail, keyed by photon ID; a second PlayRail for the same ID returns
	/// early.
	/// </summary>
	private Dictionary<int, CharRailData> CharRails = new Dictionary<int, CharRailData>();

	void Update(){
		finishPos = placeRail[0].transform.position;
		if (fistSetCheck == false) {
			fistSetCheck = true;
			foreach(var avatarInfo in Singleton<PhotonController>.Instance.players)
			{
				var avatar = avatarInfo.Value;
				// A finishPlace of -1 is skipped; other values become a zero-based rail index, so
				// place 2 uses placeRail[1].
				if(avatar.isLocalPlayer == false && avatar.isBot == false && avatar.finishPlace != -1)
				{
					PlayRail(avatar, avatar.finishPlace - 1);
				}
			}
		}
	}

	void OnEnable(){
	}

	public Vector3 PlayRail(CharAvatar charAvatar, int place){
        RaiseEventOptions raiseEventOptions = new RaiseEventOptions();
        raiseEventOptions.Receivers = ReceiverGroup.All;
		PhotonNetwork.RaiseEvent ((byte)PhotonConstEvent.START_FINISH_TIMER, null, true, raiseEventOptions);
		// In offline mode the timer is also started directly.
		if(PhotonNetwork.offlineMode)
		{
			Singleton<PhotonController>.Instance.StartFinishTimer(null);
		}

		//place - индекс в материнском массиве
		if (this.gameObject == null || this.gameObject.activeInHierarchy == false) {
			return charAvatar.transform.position;
		}

		CharRailData charRailData = null;
		if (CharRails.TryGetValue(charAvatar.photonID, out charRailData)) {
			return charAvatar.transform.position;
		}

		charAvatar.DisableMovementSync ();

		Vector3 charPosition = charAvatar.transform.position;
		RailFinish rail = placeRail[place];
		Vector2 railBeginPosition = rail.GetRoadBegin ();
		Vector2 railEndPosition = rail.GetRoadEnd ();

		CharRailData data = new CharRailData ();
		data.charAvatar = charAvatar;
		data.place = Mathf.Clamp (place, 0, placeRail.Length);
		data.beginPoint = railBeginPosition;
		data.endPoint = railEndPosition;
		data.currentSpeed = charAvatar.GetComponent<CharMovement> ().currentSpeed;
		data.speedlerp = charAvatar.GetComponent<CharMovement> ().SpeedLerp;
		CharRails.Add (charAvatar.photonID, data);

		// The racer is snapped into the rail's horizontal span, so x 3 on a rail from 5 to 20
		// becomes 5.
		charPosition.x = Mathf.Clamp (charPosition.x, railBeginPosition.x, railEndPosition.x);

		charAvatar.transform.position = charPosition;

		if (charAvatar.characterState != CharAvatar.CharacterState.DIE) {
			charAvatar.RunAction();
		}
		if (charAvatar.isLocalPlayer) {
			GameController.Instance.GetMainCamera().finishClamper = this.cameraClampPos;
			if (charAvatar.isBot == false) {
				AbstractMenu gameMenu = Singleton<GUIController>.Instance.GetMenu(AbstractMenu.MenuListID.GAME);
				GameMenu menu = (GameMenu)gameMenu;
				menu.ShowFinishMenu();
			}
		}

		Vector3 modifiedpos = charAvatar.transform.position;
		float ypos = modifiedpos.y;
		// The returned position uses the rail's height at the racer's x.
		rail.GetRoadY(modifiedpos.x, out ypos);
		modifiedpos.y = ypos;

		return modifiedpos;
	}

	void LateUpdate(){
		int destroyedID = -1;
		foreach (var chardata in CharRails) {
			CharRailData data = chardata.Value;
			var charPosition = Vector3.zero;
			try{
				// Reading the transform of a destroyed avatar throws, which marks that entry for
				// removal.
				charPosition = data.charAvatar.transform.position;
			}catch(Exception){
				destroyedID = chardata.Key;
				continue;
			}

			if (data.isRailEnded) {
				continue;
			}

			// Speed eases toward the avatar's current speed by speedlerp each frame: 4 toward 10
			// with 0.2 gives 5.2.
			data.currentSpeed = Mathf.Lerp (data.currentSpeed, data.charAvatar.speed, data.speedlerp);
			charPosition.x += data.currentSpeed * Time.smoothDeltaTime;
			charPosition.x = Mathf.Clamp (charPosition.x, data.beginPoint.x, data.endPoint.x);

			RailFinish rail = placeRail[data.place];
			float ypos = charPosition.y;
			rail.GetRoadY (charPosition.x, out ypos);
			// Before the jump, the rail acts only as a floor; after it, the racer is pinned to the
			// rail height.
			if ((charPosition.y < ypos) || !data.isJumpAllowed) {
				charPosition.y = ypos;
			}
			// The jump triggers once, and the body is made kinematic so that gravity no longer
			// moves it while the script positions it.
			if (charPosition.x > rail.GetSecondPoint ().x  ) {
				if (data.isJumpAllowed) {
					data.isJumpAllowed = false;
					data.charAvatar.MakeJumpAnim ();
					data.charAvatar.myRigitBody2D.isKinematic = true;
				}
			} else{
				float dist = ypos - charPosition.y;
				if (Mathf.Abs (dist) < 0.05f) {
					data.charAvatar.MakeFinishRunAnim ();
				}
			}

			data.charAvatar.transform.position = charPosition;
			// At the rail end the racer is set on the rail and marked ended, so later frames skip
			// it. It is then handed back to physics with its vertical velocity raised by 1.
			if (charPosition.x >= data.endPoint.x) {
				charPosition.y = ypos;
				data.charAvatar.transform.position = charPosition;

				data.isRailEnded = true;

				data.charAvatar.MakeFinishAnim ();

				data.charAvatar.myRigitBody2D.isKinematic = false;
				data.charAvatar.myRigitBody2D.velocity -= new Vector2(0f, -1f);

                if (data.charAvatar.isLocalPlayer || data.charAvatar.isBot)
                {
                    RaiseEventOptions raiseEventOptions = new RaiseEventOptions();
                    raiseEventOptions.Receivers = ReceiverGroup.All;
					PhotonNetwork.RaiseEvent((byte)PhotonConstEvent.PLAYER_FINISH_EVENT, data.charAvatar.GetFinishArrayInfo(), true, raiseEventOptions);
					if(PhotonNetwork.offlineMode){
						Singleton<PhotonController>.Instance.OnFinishLevelEvent(data.charAvatar.GetFinishArrayInfo());
					}
                }
			}
		}

		// Removal waits until after the loop because a Dictionary cannot be modified during
		// foreach.
		if (destroyedID >= 0) {
			this.CharRails.Remove(destroyedID);
		}
	}
}
