/// <summary>
/// Hands out default names from three separate static counters. The first call returns the bare
/// prefix and later calls add the count, so procedures go PROC, PROC1, PROC2. Reset restarts all
/// three sequences.
/// </summary>
public class SettingDefaults {
	private static int procedureIndex = 0;
	private static int globalVarIndex = 0;
	private static int localVarIndex = 0;

	public static void Reset() {
		procedureIndex = 0;
		globalVarIndex = 0;
		localVarIndex = 0;
	}

	public static string NextProcedureName() {
		string defaultString = "PROC";
		if (procedureIndex > 0) {
			defaultString += procedureIndex.ToString();
		}
		procedureIndex++;
		return defaultString;
	}
	
	public static string NextGlobalVarName() {
		string defaultString = "GLOBALVAR";
		if (globalVarIndex > 0) {
			defaultString += globalVarIndex.ToString();
		}
		globalVarIndex++;
		return defaultString;
	}
	
	public static string NextLocalVarName() {
		string defaultString = "LOCALVAR";
		if (localVarIndex > 0) {
			defaultString += localVarIndex.ToString();
		}
		localVarIndex++;
		return defaultString;
	}

}
