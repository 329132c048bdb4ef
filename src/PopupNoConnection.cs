using Core.Utils;

/// <summary>
/// Tells the player there is no internet connection; its button closes it.
/// </summary>
public class PopupNoConnection : PopupBase
{
	public void PressedClose()
	{
		if (m_callback != null)
		{
			m_callback(PopupCloseStatus.CLOSE);
		}
		Close();
	}
}
