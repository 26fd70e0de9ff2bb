/*
 * Reads swipes across an area as one of eight directions coded 1 to 8, with 0 meaning none. A
 * press records the pointer start and clears didTrigger. While the press is held in Interactive
 * mode, Update quantises the direction of travel and, once the pointer is more than 50 units from
 * the start, stores the code through SetAmount and restarts measuring from the current point, so
 * one long drag can fire repeatedly. Releasing without any trigger resets the value to 0.
 */
using UnityEngine;

public class UserControlSwipe : UserControlComponent
{
	private TitleUIManager manager;
	private Vector2 windowStart = Vector2.zero;
	
	private bool swipeDrag;
	
	private tk2dUIItem swipe;
	private tk2dTextMesh amount;
	private tk2dSprite arrow;
	private tk2dTextMesh title;
	
	/// <summary>
	/// Set once a swipe has fired during the current press; decides whether release clears the
	/// value.
	/// </summary>
	private bool didTrigger = false;
	
	public UserControlSwipe()
	{
		
	}
	
	public override void SetupForMap(ControlMap map)
	{
		if (_setup)
		{
			manager = FindObjectOfType(typeof(TitleUIManager)) as TitleUIManager;
			
			title = transform.FindChild("Title").GetComponent<tk2dTextMesh>();
			amount = transform.FindChild("Amount").GetComponent<tk2dTextMesh>();
			arrow = transform.FindChild("Arrow").GetComponent<tk2dSprite>();
			swipe = transform.FindChild("Area").GetComponent<tk2dUIItem>();
			
			swipe.OnDownUIItem += HandleDown;
			swipe.OnReleaseUIItem += HandleUp;
			
			// Starts with the title shown and no arrow, the same display as direction 0.
			title.gameObject.SetActive(true);
			arrow.gameObject.SetActive(false);
			
			_enabled = true;
			AdjustForMode();
		}
		
		base.SetupForMap(map);
	}
	
	protected override void UpdateValue()
	{
		controlData[0].name = nameTextEntry.textValue;
		base.UpdateValue();
	}
	
	void HandleDown(tk2dUIItem clickedItem)
	{
		windowStart = manager.currWindowMove;
		swipeDrag = true;
		didTrigger = false;
	}
	
	void HandleUp(tk2dUIItem clickedItem)
	{
		swipeDrag = false;
		
		if (!didTrigger)
		{
			// Cancel this if conditions were never met.
			SetAmount(0);
		}
	}
	
	void Update()
	{
		if (swipeDrag && _mode == ControlsMode.Interactive)
		{
			Vector2 diff = manager.currWindowMove - windowStart;
			// Zero travel normalises to (0,0) and gives direction 0, but the distance check then
			// keeps it from being stored.
			Vector2 diffNorm = diff.normalized;
			
			// Each normalised component is rounded to the nearest 0.5: travel (1,1) normalises to
			// about (0.707, 0.707), doubles to 1.414, rounds to 1 and halves to 0.5, which the
			// rules below code as 2. Codes run clockwise from 1 = up, with 3 right, 5 down, 7 left
			// and even codes between.
			float tempXNorm = Mathf.Round(diffNorm.x * 2.0f) / 2.0f;
			float tempYNorm = Mathf.Round(diffNorm.y * 2.0f) / 2.0f;
			
			int direction = 0;
			
			if (tempXNorm == 0.0f && tempYNorm == 1.0f) { direction = 1; }
			if (tempXNorm > 0.0f && tempYNorm == 0.5f) { direction = 2; }
			if (tempXNorm == 0.5f && tempYNorm > 0.0f) { direction = 2; }
			if (tempXNorm == 1.0f && tempYNorm == 0.0f) { direction = 3; }
			if (tempXNorm > 0.0f && tempYNorm == -0.5f) { direction = 4; }
			if (tempXNorm == 0.5f && tempYNorm < 0.0f) { direction = 4; }
			if (tempXNorm == 0.0f && tempYNorm == -1.0f) { direction = 5; }
			if (tempXNorm < 0.0f && tempYNorm == -0.5f) { direction = 6; }
			if (tempXNorm == -0.5f && tempYNorm < 0.0f) { direction = 6; }
			if (tempXNorm == -1.0f && tempYNorm == 0.0f) { direction = 7; }
			if (tempXNorm < 0.0f && tempYNorm == 0.5f) { direction = 8; }
			if (tempXNorm == -0.5f && tempYNorm > 0.0f) { direction = 8; }
			
			float distance = Vector2.Distance(manager.currWindowMove, windowStart);
			
			// The 50-unit threshold is in the same units as manager.currWindowMove.
			if (distance > 50.0f)
			{
				SetAmount(direction);
				
				// Restarting from the current point means the next trigger needs another 50 units
				// of travel.
				windowStart = manager.currWindowMove;
				swipeDrag = true;
				didTrigger = true;
			}
		}
	}
	
	private void SetAmount(int direction)
	{
		if (direction == 0)
		{
			title.gameObject.SetActive(true);
			arrow.gameObject.SetActive(false);
		}
		
		else
		{
			title.gameObject.SetActive(false);
			arrow.gameObject.SetActive(true);
			
			// The arrow turns 45° clockwise per step from code 1: code 1 gives 0°, 3 gives -90°, 8
			// gives -315°.
			arrow.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -45 * (direction - 1)));
		}
		
		// The label and the stored value both hold the raw direction code.
		amount.text = direction.ToString();
		controlData[0].value = direction;
	}
	
	public void InteractiveMode()
	{
		collider.enabled = false;
		swipe.collider.enabled = true;
	}
	
	public void EditMode()
	{
		collider.enabled = true;
		swipe.collider.enabled = false;
	}
	
	protected override void AdjustForMode()
	{
		if (_enabled)
		{
			switch (_mode)
			{
				case ControlsMode.Interactive:
					InteractiveMode();
					break;
				
				case ControlsMode.Edit:
					EditMode();
					break;
			}
		}
	}
}
