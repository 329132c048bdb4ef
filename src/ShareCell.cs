/*
 * One cell of a share popup: Init fills its images, names and score from the given data and stores
 * the popup and the cell's index, so that a share press can be reported back to that popup by
 * index.
 */
using UnityEngine;
using UnityEngine.UI;
using Core.Utils;

public class ShareCell : BaseBehaviour
{
	[SerializeField]
	private RawImage m_screenshotRawImage;

	[SerializeField]
	private RawImage m_characterRawImage;

	[SerializeField]
	private RawImage m_unlockedCharacterRawImage;

	[SerializeField]
	private Text m_nameText;

	[SerializeField]
	private Text m_unlockedNameText;

	[SerializeField]
	private Text m_scoreText;

	[SerializeField]
	private RectTransform m_cellToGrabAndSend;

	PopupShareMoment m_popup;

	int m_index;

	public void Init(PopupShareMoment popup, int index, Texture2D screenShotTexture, Texture2D characterImage, Texture2D unlockedCharacterImage, string characterName, string unlockedCharacterName, int score, string shareLink)
	{
		m_popup = popup;

		// Each field is set only when both the UI reference and the value are non-null, so a
		// missing value leaves the prefab's default in place; the score skips the value check
		// because it is an int.
		if (m_screenshotRawImage != null && screenShotTexture != null)
		{
			m_screenshotRawImage.texture = screenShotTexture;
		}

		if (m_characterRawImage != null && characterImage != null)
		{
			m_characterRawImage.texture = characterImage;
		}

		if (m_unlockedCharacterRawImage != null && unlockedCharacterImage != null)
		{
			m_unlockedCharacterRawImage.texture = unlockedCharacterImage;
		}

		if (m_nameText != null && characterName != null)
		{
			m_nameText.text = characterName;
		}

		if (m_unlockedNameText != null && unlockedCharacterName != null)
		{
			m_unlockedNameText.text = unlockedCharacterName;
		}

		if (m_scoreText != null)
		{
			m_scoreText.text = score.ToString();
		}

		m_index = index;
	}

	public void PressedShare()
	{
		m_popup.PressedCell(m_index);
	}

	public RectTransform PartOfCellToBeRendered()
	{
		return m_cellToGrabAndSend;
	}
}
