using System.Collections.Generic;

/// <summary>
/// Orders options alphabetically by label.
/// </summary>
public class OptionDataSorter : IComparer<OptionData> {
	public int Compare(OptionData a, OptionData b) {
		return string.Compare(a.label, b.label);
	}
}
