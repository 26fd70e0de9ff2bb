/*
 * A single-choice dropdown that shows the chosen label in a value box and builds a scrolling list
 * of item instances from its option data. Setup hooks up the value-box click and then assigns
 * data, which calls PopulateList. PopulateList destroys the old items, sizes the scroll area and
 * backgrounds, creates one item per option and reselects the earlier choice by value. Opening or
 * closing the list also rebuilds it. Each selection updates the truncated value text and fires
 * OnChangeCallback.
 */
using UnityEngine;

public class Dropdown : MonoBehaviour {

	public delegate void ChangeCallback(Dropdown dropdown);
	public ChangeCallback OnChangeCallback { get; set; }
	
	public tk2dUIItem valueBox;
	
	public tk2dTextMesh valueText;

	public GameObject list;

	public tk2dUIScrollableArea scrollableArea;
	
	public ListItem listItemPrefab;
	
	protected ListItem selectedListItem;
	
	ListItem[] listItems;
	
	int selectedIndex;
	
	ColorSet _colorSet;

	bool isListSetup = false;

	int _width;

	OptionData[] _data;

	/// <summary>
	/// selectedData returns this when there are no options. It is created in Setup, so it is null
	/// until Setup has run.
	/// </summary>
	OptionData emptyOption;
	
	public OptionData[] data {
		get {
			return _data;
		}
		// Setting data clears the shown text and rebuilds every list item, so valueText, _width
		// and _colorSet must already be set.
		set {
			_data = value;
			valueText.text = string.Empty;
			PopulateList();
		}
	}
	
	public OptionData selectedData {
		get {
			// selectedIndex stays in range here because PopulateList resets it to 0 whenever it
			// passes the last index.
			if (_data.Length > 0) {
				return _data[selectedIndex];
			}
			else {
				return emptyOption;
			}
		}
	}
	
	public void Setup(OptionData[] optionData, int width, ColorSet colorSet) {

		emptyOption = new OptionData();
		emptyOption.label = string.Empty;
		emptyOption.value = string.Empty;

		_colorSet = colorSet;

		_width = width;
		
		valueText.text = string.Empty;
		
		list.SetActive(false);

		valueBox.OnClick += HandleValueClick;

		// This assignment comes last because PopulateList reads the width, color set and cleared
		// text set above.
		data = optionData;

	}

	protected virtual void PopulateList() {
		// The click handler is removed before each old item is destroyed, so a destroyed item no
		// longer calls into this dropdown.
		if (listItems != null) {
			foreach (ListItem item in listItems) {
				item.OnClickUIItem -= HandleOnClickUIItem;
				Destroy(item.gameObject);
			}
		}
		
		int itemCount = _data.Length;
		// At most 8 rows are visible and each row is 70 units tall. For example, 12 options give a
		// visible height of 560 and a content length of 840.
		int itemsToShow = itemCount < 8 ? itemCount : 8;
		
		float scrollHeight = itemsToShow * 70f;
		scrollableArea.VisibleAreaLength = scrollHeight;
		scrollableArea.ContentLength = itemCount * 70f;
		
		BoxCollider scrollCollider = scrollableArea.collider as BoxCollider;
		scrollCollider.size = new Vector3(scrollCollider.size.x, scrollHeight, scrollCollider.size.z);
		// The collider is centred half its height below the origin, so it covers the visible rows
		// as they grow downward.
		scrollCollider.center = new Vector3(scrollCollider.center.x, -scrollHeight / 2f, scrollCollider.center.z);
		
		tk2dSlicedSprite valueBoxBackground = valueBox.transform.Find("Background").GetComponent<tk2dSlicedSprite>();
		valueBoxBackground.dimensions = new Vector2(_width, valueBoxBackground.dimensions.y);
		
		tk2dSlicedSprite listBackground = scrollableArea.transform.Find("ListBackground").GetComponent<tk2dSlicedSprite>(); 
		listBackground.dimensions = new Vector2(_width, 4f + scrollHeight);


		Vector3 localPos = scrollableArea.scrollBar.transform.localPosition;
		localPos.x = _width - 25;
		scrollableArea.scrollBar.transform.localPosition = localPos;


		if (scrollableArea.scrollBar.gameObject.activeSelf) {
			// The thumb shrinks toward a 65-unit minimum as more rows are hidden. With 12 items
			// and 8 shown, the ratio is 4/8, so the thumb is 65 + 0.5 × (560 − 85) = 302.5. With
			// 16 or more items the ratio clamps to 1 and the thumb is 65.
			scrollableArea.scrollBar.thumbLength = 65f + (1f - Mathf.Clamp01((itemCount - itemsToShow) / (float)itemsToShow)) * (scrollHeight - 20f - 65f);
			
			tk2dSlicedSprite scrollBarThumb = scrollableArea.scrollBar.thumbTransform.GetComponent<tk2dSlicedSprite>();
			scrollBarThumb.dimensions = new Vector2(scrollBarThumb.dimensions.x, scrollableArea.scrollBar.thumbLength);
		}
		
		tk2dUIMask[] masks = list.GetComponentsInChildren<tk2dUIMask>(true);
		foreach (tk2dUIMask mask in masks) {
		
			// Each mask gets a fixed height of 2000, whatever the item count.
			mask.size = new Vector2(mask.size.x, 2000f);
			mask.Build();
		}
		
		listItems = new ListItem[itemCount];
		for (int i = 0; i < itemCount; i++) {
			OptionData optionData = _data[i];
			
			ListItem item = Instantiate(listItemPrefab) as ListItem;
			item.Setup(optionData, _width - 4, _colorSet);
			
			item.transform.parent = scrollableArea.contentContainer.transform;
			item.transform.localPosition = new Vector2(0, i * -70f);
			
			item.OnClickUIItem += HandleOnClickUIItem;
			
			listItems[i] = item;
			
			// The match is made by value, not by reference, because the old item objects were
			// destroyed above. This lets the selection survive the rebuild.
			if (selectedListItem != null) {
				if (optionData.value.Equals(selectedListItem.data.value)) {
					selectedIndex = i;
				}
			}
		}
		
		// This handles a shorter data array: for example, index 5 falls back to 0 after data
		// shrinks to 3 items.
		if (selectedIndex > itemCount - 1) {
			selectedIndex = 0;
		}
		if (itemCount > 0) {
			SelectListItem(listItems[selectedIndex]);
		}
		
		// The newly instantiated items are given this dropdown's layer.
		Layering.SetLayerRecursive(gameObject, gameObject.layer);
	}

	void HandleValueClick() {
		// With one option or none there is nothing to choose, so a click only makes sure the list
		// is closed.
		if (_data.Length > 1) {
			if (list.activeSelf) {
				CloseList();
			}
			else {
				OpenList();
			}
		}
		else {
			CloseList();
		}
	}

	void HandleOnClickUIItem(tk2dUIItem obj) {
		ListItem listItem = obj as ListItem;
		if (listItem != null) {
			SelectListItem(listItem);
		}
		CloseList();
	}

	public void OpenList() {
		list.SetActive(true);
		PopulateList();
	}
	
	public void CloseList() {
		list.SetActive(false);
		PopulateList();
	}

	protected virtual void SelectListItem(ListItem listItem) {
		if (selectedListItem != null) {
			selectedListItem.selected = false;
		}
	
		selectedListItem = listItem;
		if (selectedListItem != null) {
			selectedListItem.selected = true;
			// IndexOf returns -1 if the item is not in listItems.
			selectedIndex = System.Array.IndexOf(listItems, selectedListItem);
		}
		else {
			selectedIndex = 0;	
		}
		
		// Truncate text that is too long
		// 2 * horizontal padding = width of valueText
		int maxTextWidth = _width - (int)valueText.transform.localPosition.x * 2;
		valueText.text = TextUtils.TruncateStringToFitWidth(valueText, selectedListItem.data.label, maxTextWidth, "...");


		// Invoke callback
		if (OnChangeCallback != null) {
			// PopulateList also calls SelectListItem, so every open, close or data change fires
			// this callback.
			OnChangeCallback(this);
		}
	}
	
	public void SelectItemWithValue(string value) {
		foreach (ListItem item in listItems) {
			// Values are compared as strings. If nothing matches, the selection stays the same and
			// no callback fires.
			if (item.data.value.ToString() == value) {
				SelectListItem(item);
				return;
			}	
		}
	}
	
}
