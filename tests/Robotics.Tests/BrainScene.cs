using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The brain side of the Title scene: BrainManager holding its brainControllerPrefab, a GameObject
/// with BrainBridgeController kept as a prefab (under an inactive holder). The board at the other end
/// is BluetoothPlugin.Board.
/// </summary>
public static class BrainScene
{
	/// <summary>Builds the scene and runs its first frame (BrainManager.Start makes the controller).</summary>
	public static BrainManager Build()
	{
		GameObject holder = new GameObject("Prefabs");
		holder.SetActive(false);
		GameObject prefab = new GameObject("BrainBridgeController");
		prefab.transform.parent = holder.transform;
		BrainBridgeController controller = prefab.AddComponent<BrainBridgeController>();
		// Inspector values a scene may set; short delays keep the tests quick.
		controller.reconnectDelay = 1f;
		controller.bluetoothDisconnectInterval = 0.2f;
		controller.enableDebugLog = false;
		BrainManager brain = new GameObject("BrainManager").AddComponent<BrainManager>();
		brain.brainControllerPrefab = controller;
		FrameLoop.RunFrame();
		return brain;
	}

	/// <summary>Builds the scene and links it as the app does: ReconnectBrain, then frames until LINKED.</summary>
	public static BrainManager Linked()
	{
		BrainManager brain = Build();
		Assert.True(brain.ReconnectBrain());
		Assert.True(WaitFor(brain, Stk500Helpers.ProtocolState.LINKED, 5f));
		return brain;
	}

	public static bool WaitFor(BrainManager brain, Stk500Helpers.ProtocolState state, float seconds)
	{
		return FrameLoop.RunUntil(delegate { return brain.GetBridgeState() == state; }, seconds);
	}

	/// <summary>The live copy of the prefab that BrainManager made.</summary>
	public static BrainBridgeController Controller
	{
		get { return UnityEngine.Object.FindObjectOfType<BrainBridgeController>(); }
	}
}
