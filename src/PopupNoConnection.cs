using Core.Utils;

/// <summary>
/// Tells the player there is no internet connection; its button closes it.
/// </summary>
public class PopupNoConnection : PopupBase
{
	public void PressedClose()
	{
		Close();
	}
}
