using Core.Utils;
using KangaObjects;
using UnityEngine;

/// <summary>
/// The share popup: a pressed cell's moment goes to the device's share sheet, as the picture of the
/// cell's shared part with the game's share link.
/// </summary>
public class PopupShareMoment : PopupBase
{
	[SerializeField] private ShareCell[] m_cells;
	[SerializeField] private RenderTextureRig m_renderTextureRig;

	/// <summary>
	/// Shares the moment of the cell at that index. Without a render rig the link is shared with no
	/// picture.
	/// </summary>
	public void PressedCell(int index)
	{
		if (m_cells == null || index < 0 || index >= m_cells.Length || m_cells[index] == null)
		{
			Debug.LogWarning("PopupShareMoment: no cell at index " + index);
			return;
		}

		Texture2D image = null;
		RectTransform part = m_cells[index].PartOfCellToBeRendered();
		if (m_renderTextureRig != null && part != null)
		{
			int width = System.Math.Max(1, (int)part.sizeDelta.x);
			int height = System.Math.Max(1, (int)part.sizeDelta.y);
			m_renderTextureRig.Init(part.gameObject, width, height);
			image = m_renderTextureRig.Render();
		}

		string shareLink = null;
		GameSettings gameSettings = Kanga.GameSettingsManager.Instance.GetGameSettings();
		if (gameSettings != null && gameSettings.links != null)
		{
			shareLink = gameSettings.links.shareLink;
		}

		ShareSheet.Share(image, shareLink);
	}
}
