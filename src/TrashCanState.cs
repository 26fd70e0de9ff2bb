/// <summary>
/// Which child of the trash can is shown; Confirm also pops its dialog.
/// </summary>
public enum TrashCanState {
	Closed,
	Open,
	Confirm
}
