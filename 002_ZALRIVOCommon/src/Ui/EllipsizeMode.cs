/*
 * Where text that does not fit gets cut and marked: nowhere, at the start, in the middle or at the
 * end.
 */
namespace ZALRIVO.Common.Ui {
	public enum EllipsizeMode {
		None,
		Start,
		Middle,
		End
	}
}
