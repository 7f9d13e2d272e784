/*
 * Lets a UI panel be dragged vertically and decides, for each press, whether the gesture is a
 * vertical scroll, a horizontal screen swipe or a tap. OnPointerDown records the start positions
 * and arms detection. Update classifies the accumulated motion, then moves the panel with
 * smoothing while dragging. After release, Update eases the panel toward a fling target and
 * springs it back inside border limits. allowScreenSlide is the shared outcome and is false while
 * this panel owns the gesture. A click that barely moved the panel presses the nearest child
 * ShopCard.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CustomScroller : MonoBehaviour, IPointerDownHandler,  IPointerUpHandler, IPointerClickHandler {
	
	private bool isSliding;
	private bool isSlidingEnd;
	private bool isPressed;	
	private Vector2 startPos;
	private Vector2 startMenuPos;
	private Vector2 touch;
	private Vector2 lastTouch;
	private Vector2 slidingEndShift;
	private float pressTime;
	private float slidingTime;
	/// <summary>
	/// True when the gesture is not claimed as a vertical scroll. OnPointerUp copies it into
	/// wasSwiping so that a click ending a swipe is ignored.
	/// </summary>
	public bool allowScreenSlide{ get; protected set;}
	private RectTransform recttransform;
	
	bool wasSwiping = false;
	/// <summary>
	/// Each pressed frame adds the absolute offset from startPos on each axis, so this keeps
	/// growing while the pointer is held away from the start.
	/// </summary>
	Vector2 totalChange = Vector2.zero;
	
	[SerializeField]
	float yPreferFactor = 0.8f;
	[SerializeField]
	float maxCheckTime = 0.15f;
	[SerializeField]
	float allowingTapShift = 0.1f;
	
	float lerping = 0.4f;
	float quickStartFactor = 1.5f;
	
	[SerializeField]
	float upBorederLim = 8f;
	[SerializeField]
	float downBorederLim = 6.5f;
	
	
	void Awake () 
	{
		recttransform = GetComponent<RectTransform>();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (isPressed) 
		{
			Vector2 newPos = (Vector2)Singleton<GUIController>.Instance.guiCamera.ScreenToWorldPoint(Input.mousePosition);
			
			totalChange += new Vector2(Mathf.Abs(newPos.x - startPos.x), Mathf.Abs(newPos.y - startPos.y));
			
			pressTime += Time.deltaTime;
			
			// At least 0.3 world units of accumulated offset are needed before any decision; below
			// that the press may still be a tap.
			if (totalChange.magnitude > 0.3f) 
			{
				bool checkHor = false;
				bool checkVert = false;
				
				if (pressTime > this.maxCheckTime) {
					if (Mathf.Abs(totalChange.y) > Mathf.Abs(totalChange.x) * yPreferFactor) {
						checkVert = true;
					} else {
						checkHor = true;
					}
				}
				
				// Before maxCheckTime a quick decision is made: vertical wins if y exceeds x /
				// 1.5, horizontal if x exceeds y × 1.5. For example, totals x = 0.3 and y = 0.25
				// give vertical, since 0.25 > 0.2. After maxCheckTime, y above 0.8 × x forces
				// vertical.
				if (checkVert || Mathf.Abs(totalChange.y) > Mathf.Abs(totalChange.x) / quickStartFactor) {
					this.isPressed = false;
					
					this.isSliding = true;
					
					this.allowScreenSlide = !isSliding;
					
					// Re-anchoring when scrolling starts keeps the panel from jumping by the
					// distance travelled during detection.
					this.startPos = (Vector2)Singleton<GUIController>.Instance.guiCamera.ScreenToWorldPoint(Input.mousePosition);
					this.startMenuPos = transform.position;
				} else if (checkHor || Mathf.Abs(totalChange.x) > Mathf.Abs(totalChange.y) * quickStartFactor) {
					this.isPressed = false;
					
					this.isSliding = false;
					
					this.allowScreenSlide = !isSliding;
				}
			}
		}
		
		if (isSliding) 
		{
			pressTime += Time.deltaTime;
			if (totalChange.magnitude >= 0.3f) {
				slidingTime += Time.deltaTime;
				
				touch = (Vector2)Singleton<GUIController>.Instance.guiCamera.ScreenToWorldPoint(Input.mousePosition);
				
				// The per-frame vertical pointer delta, clamped to ±1 and doubled, is added to the
				// release target as momentum.
				float flingSpeed = 2f * Mathf.Clamp(touch.y - lastTouch.y, -1f, 1f);
				
				lastTouch = touch;
				
				Vector3 newPos = this.transform.position;
				// Each frame closes 40% of the gap toward the start position plus the pointer
				// offset, which smooths the drag.
				newPos.y = Mathf.Lerp(newPos.y, startMenuPos.y + (touch.y - startPos.y), lerping);
				transform.position = newPos;
				// Stores where the drag would place the panel plus the fling offset; only y is
				// used after release.
				slidingEndShift = startMenuPos - startPos + touch + new Vector2(0f, flingSpeed);
			}
		} else if(isSlidingEnd) {
			pressTime += Time.deltaTime;
			
			Vector3 topLeft = transform.TransformPoint(Vector3.zero);
			Vector3 bottomRight = transform.TransformPoint(recttransform.sizeDelta);
			Vector3 parentTopLeft = transform.parent.TransformPoint(Vector3.zero);
			Vector2 globalSize = bottomRight - topLeft;
			
			// The allowed vertical range comes from the panel's world-space height, the parent's
			// origin and the serialized limits. The End values allow 2.5 units of overshoot, which
			// drops to 1.25 once the panel is outside the range.
			float upBorder = globalSize.y + parentTopLeft.y - upBorederLim;
			float downBorder = parentTopLeft.y + downBorederLim;
			float upBorderEnd = upBorder + 2.5f;
			float downBorderEnd = downBorder - 2.5f;
			
			Vector3 newPos = this.transform.position;
			newPos.y = Mathf.Lerp(newPos.y, slidingEndShift.y, lerping / 1.375f);
			if (newPos.y < downBorder || newPos.y > upBorder) 
			{
				upBorderEnd = upBorder + 1.25f;
				downBorderEnd = downBorder - 1.25f;
			}
			
			// Pulls back only after 0.15 s from release or once the overshoot allowance is
			// exceeded. The clamped value also replaces the fling target, so later frames head for
			// the border.
			if (pressTime > 0.15f || (newPos.y < downBorderEnd || newPos.y > upBorderEnd)) 
			{
				if (newPos.y < downBorder || newPos.y > upBorder) {
					float neededY = Mathf.Clamp(newPos.y, downBorder, upBorder);
					this.slidingEndShift.y = neededY;
					newPos.y = Mathf.Lerp(newPos.y, neededY, lerping / 3f);
				}
			}
			transform.position = newPos;
			
		}
		else if (isPressed == false)
		{
			// With no press and no motion in progress, screen swiping is allowed again.
			this.allowScreenSlide = true;
		}
	}
	
	public virtual void OnPointerClick(PointerEventData eventData) 
	{
		Vector3 newPos = this.transform.position;
		if (wasSwiping || AbstractMenu.GetMainMenu().isForceSwipe)
			return;
		
        // Counts as a tap only if the panel moved less than allowingTapShift since pointer down.
        if (Mathf.Abs(startMenuPos.y - newPos.y) < this.allowingTapShift) {
			float minDistanceSq = int.MaxValue;
			Vector2 touchPos = (Vector2)this.transform.InverseTransformPoint(Singleton<GUIController>.Instance.guiCamera.ScreenToWorldPoint(Input.mousePosition));
			Transform childClosestTo = null;
			foreach(RectTransform child in recttransform) {
				// Distance is measured to each child's local position shifted down by half its
				// height. If the nearest child has no ShopCard, the tap does nothing.
				Vector2 refPos = (Vector2)child.transform.localPosition;
				refPos.y -= child.sizeDelta.y / 2;
                float dSq = (touchPos - refPos).sqrMagnitude;
				if (dSq < minDistanceSq) {
					minDistanceSq = dSq;
					childClosestTo = child;
				}
			}
			if (childClosestTo != null) {
				ShopCard scTouched = childClosestTo.GetComponent<ShopCard>();
				if (scTouched != null) {
					scTouched.OnPress();
				}
			}
		}
	}
	
	public void OnPointerDown(PointerEventData eventData)
	{
		this.isSliding = false;
		this.isSlidingEnd = false;
		this.totalChange = Vector2.zero;
		this.pressTime = 0f;
		this.slidingTime = 0f;
		
		this.isPressed = true;
		
		this.startPos = (Vector2)Singleton<GUIController>.Instance.guiCamera.ScreenToWorldPoint(Input.mousePosition);
		this.startMenuPos = transform.position;
		
		this.allowScreenSlide = false;
		
		wasSwiping = false;
	}
	
	public void OnPointerUp(PointerEventData eventData)
	{
		isPressed = false;
		// Captures whether the gesture ended as a screen swipe before allowScreenSlide is reset.
		wasSwiping = this.allowScreenSlide;
		this.allowScreenSlide = true;
		
		// Releasing during a scroll starts the ease-out, and pressTime restarts to time it.
		isSlidingEnd = isSliding;
		pressTime = 0f;
		isSliding = false;
		
	}
	
	public void OnPointerEnter(PointerEventData eventData)
	{
		
	}
	
	public void OnPointerExit(PointerEventData eventData)
	{
	}
}
