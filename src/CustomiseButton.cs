/*
 * Drives a menu button that opens the customise screen and, once per save, shows a tutorial
 * overlay over it. On start, the overlay is scheduled only when a prefab is assigned, the saved
 * has_seen_ftue flag is false, the player level has reached the configured threshold and the
 * overridable ProjectCriteria hook agrees. The flag is saved as soon as the overlay is scheduled.
 * Pressing the button destroys any overlay before pushing the screen.
 */
using Kanga.Market;
using UnityEngine;
using UI;
using Core.XP;

public class CustomiseButton : Core.Utils.BaseBehaviour
{

	[SerializeField] private GameObject m_ftue;
	[SerializeField] private string m_customiseScreenName;

	private const string AUDIO_MENU_SELECT = "MENU_SELECT";

	private GameObject m_ftueObject;


	protected override void Start()
	{
		TryShow();
	}

	protected void TryShow()
	{
		bool seenFTUE = Core.Utils.SaveDataManager.GetBool("has_seen_ftue");
		if(m_ftue != null && !seenFTUE)
		{
			KangaObjects.GameSettings gameSettings = Kanga.GameSettingsManager.Instance.GetGameSettings();
			KangaObjects.GameSettings.XPSystemSettings levelSettings = gameSettings.xpSystemSettings;

			if(Core.XP.XPManager.Instance.GetLevel() >= levelSettings.forceFTUEAfterXLevels)
			{
				if(!seenFTUE && ProjectCriteria())
				{
					ShowFTUE();
					Core.Utils.SaveDataManager.SetBool("has_seen_ftue", true);
				}

			}
		}
	}

	protected virtual bool ProjectCriteria()
	{
		return true;
	}

	public void OnCustomisePressed()
	{
		Core.Audio.AudioManager.Instance.PlayOneShot(AUDIO_MENU_SELECT, 2);
		Core.Analytics.Dispatcher.SendEvent("cosmetics_pressed");

		if(m_ftueObject != null)
		{
			Destroy(m_ftueObject);
		}

		UI.ScreenManager.Instance.PushScreen(m_customiseScreenName, false);
	}

	// FTUE

	private void ShowFTUE()
	{
		// Invoke finds the method by its name string, so renaming ShowFTUEPart2 stops the overlay
		// from appearing without any compile error.
		Invoke("ShowFTUEPart2", 0.1f);
	}

	private void ShowFTUEPart2()
	{
		Canvas screenManagerCanvas = UI.ScreenManager.Instance.GetCanvas();
		Transform screenManagerCanvasTransform = screenManagerCanvas.transform;

		m_ftueObject = Instantiate(m_ftue, screenManagerCanvasTransform);
		CustomiseFTUE customiseFTUE = m_ftueObject.GetComponent<CustomiseFTUE>();
		customiseFTUE.Init(gameObject, m_ftueObject);
	}

	public void SetFTUEObject(GameObject ftue)
	{
		m_ftueObject = ftue;
	}

	/// <summary>
	/// Unity compares a destroyed object as null, so this turns false once the overlay is
	/// destroyed.
	/// </summary>
	public bool FTUEIsPlaying()
	{
		return m_ftueObject != null;
	}
}
