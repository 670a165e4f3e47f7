/// <summary>
/// Older name of UIPositionHelpUtil's screen width.
/// </summary>
public static class UIRelatedHelper {

	public static float GetScreenWidth() {
		return UIPositionHelpUtil.GetScreenWidth();
	}
}
