/*
 * Fills a dropdown with the BLE devices in BrainManager.Instance.foundBLEDevices, one entry per
 * ID, labelled "name : id" with the ID as its value. When none are found, a single "No Brains
 * Found" entry with an empty value is used, which StatusTray's yes handler ignores. Start builds
 * the dropdown with that placeholder and then refreshes; Reset only refreshes.
 */
using UnityEngine;

public class SelectBrainDialog : MonoBehaviour {

    public Dropdown brainDropdown;

    public tk2dUIItem yesButton;
    public tk2dUIItem noButton;

    void Start ()
    {
        OptionData[] data = new OptionData[1];
        data[0].label = "No Brains Found";
        data[0].value = string.Empty;

        brainDropdown.Setup(data, 460, ColorSet.Grey);

        RefreshList();
    }

    public void RefreshList ()
    {
        OptionData[] data;
        if (BrainManager.Instance.foundBLEDevices.Count > 0)
        {
            data = new OptionData[BrainManager.Instance.foundBLEDevices.Count];

            int i = 0;
            // Entries follow the dictionary's key enumeration order, with i counting up alongside.
            foreach (string bleID in BrainManager.Instance.foundBLEDevices.Keys)
            {
                data[i].label = BrainManager.Instance.foundBLEDevices[bleID] + " : " + bleID;
                data[i].value = bleID;
                Debug.Log(i + " : " + data[i].label);
                i++;
            }
        }
        else
        {
            data = new OptionData[1];
            data[0].label = "No Brains Found";
            data[0].value = string.Empty;
        }

        brainDropdown.data = data;
    }

    public void Reset ()
    {
        RefreshList();
    }
}
