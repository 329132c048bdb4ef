using Core.Utils;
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
	/// The game hands the popup its moment as it opens it: each cell shows it, with the share link.
	/// </summary>
	public void Init(Texture2D screenShotTexture, Texture2D characterImage, Texture2D unlockedCharacterImage, string characterName, string unlockedCharacterName, int score)
	{
		for (int i = 0; i < m_cells.Length; i++)
		{
			m_cells[i].Init(this, i, screenShotTexture, characterImage, unlockedCharacterImage, characterName, unlockedCharacterName, score, Kanga.GameSettingsManager.Instance.GetGameSettings().links.shareLink);
		}
	}

	public void PressedCell(int index)
	{
		RectTransform part = m_cells[index].PartOfCellToBeRendered();
		m_renderTextureRig.Init(part.gameObject, (int)part.sizeDelta.x, (int)part.sizeDelta.y);
		ShareSheet.Share(m_renderTextureRig.Render(), Kanga.GameSettingsManager.Instance.GetGameSettings().links.shareLink);
	}
}
