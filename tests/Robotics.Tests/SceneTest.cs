using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test: an empty scene, a persistentDataPath of its own, and the stand-in frame loop.
/// </summary>
public abstract class SceneTest : IDisposable
{
	protected readonly string dataPath;

	protected SceneTest()
	{
		FrameLoop.Reset();
		ULSInput.CaptureInputs = false;
		dataPath = Path.Combine(Path.GetTempPath(), "robotics-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dataPath);
		Environment.SetEnvironmentVariable(Application.PersistentDataPathVariable, dataPath);
	}

	public virtual void Dispose()
	{
		FrameLoop.Reset();
		Environment.SetEnvironmentVariable(Application.PersistentDataPathVariable, null);
		try
		{
			Directory.Delete(dataPath, true);
		}
		catch (IOException)
		{
		}
	}

	protected static bool RunUntil(Func<bool> done, float seconds)
	{
		return FrameLoop.RunUntil(done, seconds);
	}
}
