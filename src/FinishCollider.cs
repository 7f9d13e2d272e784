/*
 * Each frame, calls SetFinishAction on any avatar, captured from the player list at Start, that
 * has passed this object's x and has no finish place yet. The avatar is then dropped from the
 * list, so this happens once per avatar.
 */
using UnityEngine;
using System.Collections.Generic;

public class FinishCollider : MonoBehaviour {
	private List<CharAvatar> tmpAvatars;

	private List<CharAvatar> cacheToRemove = new List<CharAvatar> ();

	void Start(){
		tmpAvatars = new List<CharAvatar>(Singleton<PhotonController>.Instance.players.Values);
	}

	void Update(){
		try{
			cacheToRemove.Clear();
			for (int i = 0; i < tmpAvatars.Count; i++) {
				if (tmpAvatars [i] == null) {
					continue;
				}
				Transform trans = tmpAvatars [i].transform;
				if (trans.position.x > this.transform.position.x && tmpAvatars[i].finishPlace < 0) {
					tmpAvatars [i].SetFinishAction ();
					cacheToRemove.Add(tmpAvatars[i]);
				}
			}
			foreach (var ava in cacheToRemove) {
				this.tmpAvatars.Remove (ava);
			}
		}catch{}
	}
}
