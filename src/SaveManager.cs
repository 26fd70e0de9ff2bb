/*
 * Keeps player slot data in a static list and mirrors it into CryptoPlayerPrefs under keys such as
 * Name-Slot-0. Start creates a fresh game in the editor, or when no GameSaved key exists, and
 * otherwise loads the stored slot; both paths save and then load the Splash scene. The static Save
 * overloads use a key constant to change one field of the slot whose Slot matches, then call
 * SaveGame. NewGame and LoadGame each build exactly one slot, and one of them must fill
 * PlayerSlots before any Save or SaveGame call.
 */
using UnityEngine;
using System.Collections.Generic;

public class SaveManager : MonoBehaviour
{
	/// <summary>
	/// Key prefixes; each stored key is the prefix plus "-Slot-" plus the slot number.
	/// </summary>
	public const string SAVE_NAME = "Name";
	public const string SAVE_TUTORIAL = "Tutorial";
	public const string SAVE_ACTIVATED = "Activated";
	public const string SAVE_MUID = "MUID";
    public const string SAVE_SUBBED = "Subbed";
    public const string SAVE_CLASSID = "CLASSID";

    public static bool OnlineEnabled = true;
    
    public static bool DebugBuild = true;

	/// <summary>
	/// An index into PlayerSlots, not a Slot value; SaveGame writes only this entry.
	/// </summary>
	public static int CurrentSlot = 0;
	public static List<PlayerSlot> PlayerSlots;

	// Use this for initialization
	void Start ()
	{	
		// Survives the Splash load that Start triggers through Continue.
		DontDestroyOnLoad(gameObject);

        // DebugBuild is overwritten here by platform, so its initial true value only holds until
        // Start runs. In the editor every run starts a new game and overwrites the stored slot.
        if(Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
        {
            DebugBuild = true;
        }
        else
        {
            DebugBuild = false;
        }

        if(DebugBuild)
        {
            createNewGame();
        }
        else
        {
            // GameSaved is written by NewGame and DeleteGame, so it exists once either has run on
            // this device.
            if (CryptoPlayerPrefs.HasKey("GameSaved"))
            {
                createLoadGame();
            }
            else
            {
                createNewGame();
            }
        }
	}

    public void createNewGame()
    {
        NewGame();
        SaveGame();
        Continue();
    }


    public void createLoadGame()
    {
        LoadGame();
        SaveGame();
        Continue();
    }

    void Continue()
    {
        Application.LoadLevel("Splash");
    }

	public static void Save(int slotNum, string key, string val)
	{
		// Slots are matched by their Slot field; if none matches, nothing changes but SaveGame
		// still runs.
		for(int i=0;i<PlayerSlots.Count;i++)
		{
			PlayerSlot slot = PlayerSlots[i];
			if(slot.Slot==slotNum)
			{
                // Keys other than these four, including SAVE_MUID, fall through and leave the slot
                // unchanged.
                switch(key)
                {
                    case SAVE_NAME:
                        slot.Name=val;
                        break;
                    case SAVE_TUTORIAL:
                        slot.Tutorial=val;
                        break;
                    case SAVE_ACTIVATED:
                        slot.Activated=val;
                        break;
                    case SAVE_SUBBED:
                        slot.Subbed=val;
                        break;
                }
                // Stores the updated slot back at index i.
                PlayerSlots[i]=slot;
                break;
			}
		}
		SaveGame();
	}

	public static void Save(int slotNum, string key, float val)
	{
		for(int i=0;i<PlayerSlots.Count;i++)
		{
			PlayerSlot slot = PlayerSlots[i];
			if(slot.Slot==slotNum)
			{
                switch(key)
                {
                   
                }
                PlayerSlots[i]=slot;
                break;
			}
		}
		SaveGame();
	}

    public static void Save(int slotNum, string key, int val, bool added = false)
	{
		for(int i=0;i<PlayerSlots.Count;i++)
		{
			PlayerSlot slot = PlayerSlots[i];
			if(slot.Slot==slotNum)
			{
                switch(key)
                {
                    // The int overload applies only MUID and CLASSID.
                    case SAVE_MUID:
                        slot.MUID=val;
                        break;
                    case SAVE_CLASSID:
                        slot.CLASSID=val;
                        break;
                }
                PlayerSlots[i]=slot;
                break;
			}
		}
		SaveGame();
    }

    public static void Save(int slotNum, string key, int val, int arrayNum, bool added = false)
    {
        for (int i = 0; i < PlayerSlots.Count; i++)
        {
            PlayerSlot slot = PlayerSlots[i];
            if (slot.Slot == slotNum)
            {
                switch (key)
                {
                    
                }
                PlayerSlots[i] = slot;
                break;
            }
        }
        SaveGame();
    }
	
	public static void SaveGame()
	{
        // Writes PlayerSlots[CurrentSlot] whatever slotNum a Save call targeted; with CurrentSlot
        // 0 and Slot 0, the name goes to Name-Slot-0.
        PlayerSlot slot = PlayerSlots[CurrentSlot];
        
        CryptoPlayerPrefs.SetString(SAVE_NAME +"-Slot-"+slot.Slot, slot.Name);
        CryptoPlayerPrefs.SetString(SAVE_TUTORIAL + "-Slot-" + slot.Slot, slot.Tutorial);
        CryptoPlayerPrefs.SetString(SAVE_ACTIVATED + "-Slot-" + slot.Slot, slot.Activated);
        CryptoPlayerPrefs.SetInt(SAVE_MUID + "-Slot-" + slot.Slot, slot.MUID);
        CryptoPlayerPrefs.SetString(SAVE_SUBBED + "-Slot-" + slot.Slot, slot.Subbed);
        CryptoPlayerPrefs.SetInt(SAVE_CLASSID + "-Slot-" + slot.Slot, slot.CLASSID);
        CryptoPlayerPrefs.Save();
	}

	public void LoadGame()
	{
		PlayerSlots = new List<PlayerSlot>();

		// Only slot 0 is read back.
		for(int i=0;i<1;i++)
		{
			PlayerSlot slot;
			slot = new PlayerSlot();
			
			slot.Slot = i;

			slot.Name = CryptoPlayerPrefs.GetString(SAVE_NAME + "-Slot-" + i);
			slot.Tutorial = CryptoPlayerPrefs.GetString(SAVE_TUTORIAL + "-Slot-" + i);
			slot.Activated = CryptoPlayerPrefs.GetString(SAVE_ACTIVATED + "-Slot-" + i);
			slot.MUID = CryptoPlayerPrefs.GetInt(SAVE_MUID + "-Slot-" + i);
			slot.Subbed = CryptoPlayerPrefs.GetString(SAVE_SUBBED + "-Slot-" + i);
            slot.CLASSID = CryptoPlayerPrefs.GetInt(SAVE_CLASSID + "-Slot-" + i);

			PlayerSlots.Add(slot);
		}
	}
	
	public void DeleteGame(int i)
    {
        PlayerSlot slot;
        slot = new PlayerSlot();

        slot.Slot = i;
        slot.Name = "Not Logged In";
        slot.Tutorial = "false";
        slot.Activated = "false";
        slot.MUID = 0;
        slot.Subbed = "false";
        slot.CLASSID = 0;

        // Index i must already exist in PlayerSlots, or this assignment throws
        // ArgumentOutOfRangeException.
        PlayerSlots[i] = slot;
        
        CryptoPlayerPrefs.SetString(SAVE_NAME + "-Slot-"+i, slot.Name);
        CryptoPlayerPrefs.SetString(SAVE_TUTORIAL + "-Slot-" + i, slot.Tutorial);
        CryptoPlayerPrefs.SetString(SAVE_ACTIVATED + "-Slot-" + i, slot.Activated);
        CryptoPlayerPrefs.SetInt(SAVE_MUID + "-Slot-" + i, slot.MUID);
        CryptoPlayerPrefs.SetString(SAVE_SUBBED + "-Slot-" + i, slot.Subbed);
        CryptoPlayerPrefs.SetInt(SAVE_CLASSID + "-Slot-" + i, slot.CLASSID);
        
        // Marks saved data as present, so the next Start outside the editor loads it.
        CryptoPlayerPrefs.SetInt("GameSaved", 1);
        CryptoPlayerPrefs.Save();

	}
	
	public void NewGame()
	{
		PlayerSlots = new List<PlayerSlot>();

		//initialize
        for (int i = 0; i < 1; i++)
		{
			PlayerSlot slot;
			slot = new PlayerSlot();
			
			//pseudo ID: added incrementally, integer, starts at 0, add 1 to get player number, -1 is not a slot
			slot.Slot = i;

			slot.Name = "Not Logged In";
			//tutorial status
            slot.Tutorial = "false";
            slot.Activated = "false";
            slot.MUID = 0;
            slot.Subbed = "false";
			
			PlayerSlots.Add(slot);
        }
        // Persists the defaults immediately, so a new game overwrites any stored values for slot
        // 0.
        for (int i = 0; i < 1; i++)
        {
            PlayerSlot slot = PlayerSlots[i];
            CryptoPlayerPrefs.SetString(SAVE_NAME + "-Slot-" + i, slot.Name);
            CryptoPlayerPrefs.SetString(SAVE_TUTORIAL + "-Slot-" + i, slot.Tutorial);
            CryptoPlayerPrefs.SetString(SAVE_ACTIVATED + "-Slot-" + i, slot.Activated);
            CryptoPlayerPrefs.SetInt(SAVE_MUID + "-Slot-" + i, slot.MUID);
            CryptoPlayerPrefs.SetString(SAVE_SUBBED + "-Slot-" + i, slot.Subbed);
            CryptoPlayerPrefs.SetInt(SAVE_CLASSID + "-Slot-" + i, slot.CLASSID);
        }
        CryptoPlayerPrefs.SetInt("GameSaved", 1);
        CryptoPlayerPrefs.Save();
    }
}
