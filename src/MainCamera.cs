/*
 * Side-view camera that takes X from SetCameraPosX. It eases Y either onto the local avatar or
 * onto a rail, an AnimationCurve of y by x, and keeps Z at a depth derived from the zoom factor.
 * Clear seeds the rail with two keys, which AddLinearRailPoint needs because it adds only to a
 * rail of at least two keys. A set finishClamper caps X and pulls Y toward it. DisableCameraFor
 * pins the camera in LateUpdate until an Invoke callback restores following.
 */
using UnityEngine;
[RequireComponent(typeof(FallDownArea))]
[RequireComponent(typeof(Camera))]
public class MainCamera : MonoBehaviour
{
	private void Awake()
	{
		this.currentZoomFactor = this.cameraZoomFactor;
		this.fallDownArea = base.GetComponent<FallDownArea>();
		this._camera = base.GetComponent<Camera>();
		this.fixedZRail = this._camera.transform.position.z;
		this.cachedStartPos = base.transform.position;
		this.linearKeyFrame = new Keyframe(0f, 0f);
		this.linearKeyFrame.tangentMode = 21;
	}
	public Vector2 GetTerrainProjectedPos()
	{
		Vector3 position = base.transform.position;
		return new Vector2(position.x, position.y);
	}
	public void AddRailPoint(Vector2 point)
	{
		this.cameraRail.AddKey(new Keyframe(point.x, point.y));
	}
	public void AddLinearRailPoint(Vector2 point)
	{
		// The copy of the template built in Awake keeps its tangent mode while the time and value
		// are replaced.
		Keyframe keyframe = this.linearKeyFrame;
		keyframe.time = point.x;
		keyframe.value = point.y;
		if (this.cameraRail.length >= 2)
		{
			this.cameraRail.AddKey(keyframe);
		}
	}
	public void AddRailPoint(Keyframe keyFrame)
	{
		this.cameraRail.AddKey(keyFrame);
	}
	public void Clear()
	{
		base.transform.position = new Vector3(-3.5f, 2.8f, -12f);
		this.finishClamper = null;
		this.currentZoomFactor = this.cameraZoomFactor;
		// Mathf.Lerp clamps t, so zoom 1 gives Z -14.4 and shift 1.6, zoom 2 gives -12 and 1.4,
		// and zoom 1.5 gives -13.2 and 1.5.
		this.fixedZRail = Mathf.Lerp(-14.4f, -12f, this.currentZoomFactor - 1f);
		this.cameraShift.y = Mathf.Lerp(1.6f, 1.4f, this.currentZoomFactor - 1f);
		this.cameraRail = new AnimationCurve();
		this.cameraRail.AddKey(new Keyframe(-20f, 0f));
		this.cameraRail.AddKey(new Keyframe(-10f, 0f));
	}
	public void FixPos()
	{
		// The original position is restored, so the net effect snaps the zoom-derived Z and shift
		// without moving the camera.
		Vector3 position = base.transform.position;
		base.transform.position = new Vector3(-3.5f, 2.8f, -12f);
		this.currentZoomFactor = this.cameraZoomFactor;
		this.fixedZRail = Mathf.Lerp(-14.4f, -12f, this.currentZoomFactor - 1f);
		this.cameraShift.y = Mathf.Lerp(1.6f, 1.4f, this.currentZoomFactor - 1f);
		base.transform.position = position;
	}
	public float GetCameraRailY(float x)
	{
		return this.cameraRail.Evaluate(x);
	}
	private void TryToSwitchFollowState(MainCamera.Follower nextState)
	{
		if (this.follower != nextState)
		{
			this.follower = nextState;
			// Switching mode resets smoothing and the follow time, so the new target is approached
			// gently and held for at least minFolowTime.
			this.ySmothFactor = this.minYSmothFactor;
			this.folowDuration = 0f;
		}
	}
	private void CameraPosShift()
	{
		if (Singleton<GameController>.Instance.level != null)
		{
			CharAvatar myAvatar = Singleton<PhotonController>.Instance.myAvatar;
			if (myAvatar != null)
			{
				Vector3 followedPos = (myAvatar.soulResurect != null) ? myAvatar.soulResurect.transform.position : myAvatar.transform.position;
				Vector3 position = base.transform.position;
				// A camera more than dieHtresholdDst above the followed point reports the avatar
				// to fallDownArea.
				if (position.y - followedPos.y > this.dieHtresholdDst)
				{
					this.fallDownArea.HitObstacle(myAvatar);
				}
				this.folowDuration += Time.deltaTime;
				// railY already includes cameraShift.y, so railTargetY sits two shifts above the
				// curve. With curve 0 and shift 1.6, railY is 1.6 and railTargetY is 3.2, and with
				// yFolowTreshold 2 the character is followed once it is above 3.6.
				float railY = this.cameraRail.Evaluate(followedPos.x) + this.cameraShift.y;
				float heightAboveRail = followedPos.y - railY;
				float characterTargetY = followedPos.y + this.cameraShift.y;
				float railTargetY = railY + this.cameraShift.y;
				// Once entered, character mode is held for at least minFolowTime even after the
				// avatar drops below the threshold.
				if (heightAboveRail > this.yFolowTreshold || (this.follower == MainCamera.Follower.CHARACTER && this.folowDuration <= this.minFolowTime))
				{
					this.TryToSwitchFollowState(MainCamera.Follower.CHARACTER);
					// ySmothFactor is the Lerp weight toward the target. It grows slowly while the
					// target is more than 0.3 away and faster when closer, for example 0.12
					// becomes 0.1464 in one close frame. It snaps to 1 past 0.9, so the camera
					// locks onto the character.
					if (Mathf.Abs(position.y - characterTargetY) > 0.3f)
					{
						this.ySmothFactor = Mathf.Lerp(this.ySmothFactor, 1f, 0.005f);
					}
					else
					{
						this.ySmothFactor = Mathf.Lerp(this.ySmothFactor, 1f, 0.03f);
						if (this.ySmothFactor > 0.9f)
						{
							this.ySmothFactor = 1f;
						}
					}
					position.y = Mathf.Lerp(position.y, characterTargetY, this.ySmothFactor);
				}
				else
				{
					this.TryToSwitchFollowState(MainCamera.Follower.RAIL);
					if (Mathf.Abs(position.y - railTargetY) > 0.3f)
					{
						this.ySmothFactor = Mathf.Lerp(this.ySmothFactor, 1f, 0.001f);
					}
					else
					{
						this.ySmothFactor = Mathf.Lerp(this.ySmothFactor, 1f, 0.05f);
						// On the rail the weight is capped at 0.9, so the camera keeps easing
						// rather than locking.
						if (this.ySmothFactor > 0.9f)
						{
							this.ySmothFactor = 0.9f;
						}
					}
					position.y = Mathf.Lerp(position.y, railTargetY, this.ySmothFactor);
				}
				position.z = this.fixedZRail + this.cameraShift.z;
				base.transform.position = position;
			}
			else
			{
				Vector3 position = base.transform.position;
				// Without an avatar, Y returns to the height recorded in Awake.
				position.y = this.cachedStartPos.y;
				base.transform.position = position;
			}
		}
	}
	public void DisableCameraFor(float time)
	{
		this.isEnableFollow = false;
		// Cancelling first makes a repeated call restart the timer. The callback is invoked by
		// name, so renaming _enable breaks it.
		base.CancelInvoke("_enable");
		base.Invoke("_enable", time);
		this.disabledPos = new Vector3(-3.5f, 2.8f, -12f);
	}
	private void _enable()
	{
		this.isEnableFollow = true;
	}
	private void Update()
	{
		this.currentZoomFactor = Mathf.Lerp(this.currentZoomFactor, this.cameraZoomFactor, 0.05f);
		this.fixedZRail = Mathf.Lerp(-14.4f, -12f, this.currentZoomFactor - 1f);
		this.cameraShift.y = Mathf.Lerp(1.6f, 1.4f, this.currentZoomFactor - 1f);
		if (this.finishClamper != null)
		{
			float y = base.transform.position.y;
			this.CameraPosShift();
			Vector3 position = base.transform.position;
			if (position.x > this.finishClamper.position.x)
			{
				position.x = this.finishClamper.position.x;
			}
			// Y is re-eased from the height before this frame's follow toward two shifts above
			// finishClamper, overriding the Y that CameraPosShift set.
			position.y = Mathf.Lerp(y, this.finishClamper.position.y + this.cameraShift.y * 2f, 0.05f);
			base.transform.position = position;
		}
		else
		{
			this.CameraPosShift();
		}
	}
	private void LateUpdate()
	{
		if (!this.isEnableFollow)
		{
			// LateUpdate runs after Update, so this pinned position overrides any follow movement
			// made this frame.
			base.transform.position = this.disabledPos;
		}
	}
	public void SetCameraPosX(float x)
	{
		Vector3 position = base.transform.position;
		position.x = x + this.cameraShift.x;
		if (this.finishClamper != null)
		{
			// While the requested X does not advance, it is pulled toward finishClamper with a
			// weight that grows by 0.05 per call. Because Lerp clamps, it reaches the clamper
			// after 20 calls; lerp resets to 0 whenever no clamper is set.
			if (position.x <= base.transform.position.x)
			{
				position.x = Mathf.Lerp(position.x, this.finishClamper.position.x, this.lerp);
				this.lerp += 0.05f;
			}
			if (position.x > this.finishClamper.position.x)
			{
				position.x = this.finishClamper.position.x;
			}
		}
		else
		{
			this.lerp = 0f;
		}
		base.transform.position = position;
	}
	public void SetCameraPosY(float y)
	{
		Vector3 position = base.transform.position;
		position.y = y + this.cameraShift.y;
		if (this.finishClamper != null && position.y > this.finishClamper.position.y)
		{
			position.y = this.finishClamper.position.y;
		}
		base.transform.position = position;
	}
	public Vector3 GetInEnvCoord(Vector3 pos)
	{
		// The camera is fetched here in case this runs before Awake.
		if (this._camera == null)
		{
			this._camera = base.GetComponent<Camera>();
		}
		Ray ray = this._camera.ScreenPointToRay(pos);
		float distance = 0f;
		// The screen ray is cast onto hPlane, by default the z=0 plane, and the origin is returned
		// when the ray misses it.
		if (this.hPlane.Raycast(ray, out distance))
		{
			return ray.GetPoint(distance);
		}
		return new Vector3(0f, 0f, 0f);
	}
	private Camera _camera;
	public float fixedZRail;
	[SerializeField]
	private Plane hPlane = new Plane(Vector3.back, Vector3.zero);
	[SerializeField]
	private Vector3 cameraShift;
	[SerializeField]
	private AnimationCurve cameraRail;
	[SerializeField]
	private float ySmothFactor = 0.12f;
	[SerializeField]
	private float minYSmothFactor = 0.12f;
	[SerializeField]
	private float yFolowTreshold = 2f;
	[SerializeField]
	private float dieHtresholdDst = 150f;
	[SerializeField]
	private float minFolowTime = 0.2f;
	private FallDownArea fallDownArea;
	private Vector3 cachedStartPos;
	private float folowDuration;
	public Transform finishClamper;
	private Keyframe linearKeyFrame;
	private MainCamera.Follower follower;
	public float cameraZoomFactor = 1f;
	private float currentZoomFactor = 1f;
	private bool isEnableFollow = true;
	private Vector3 disabledPos;
	private float lerp;
	private enum Follower
	{
		NONE,
		RAIL,
		CHARACTER
	}
}
