using System.Collections.Generic;
using Core.Events;
using Core.Utils;
using UnityEngine;

namespace UI
{
	/// <summary>
	/// Owns the canvas that screens, popups and widgets are put on, and a stack of screens loaded from
	/// Resources/Prefabs/Screens. It tells MenuObserver which screen is current and turns the device's
	/// back key into GeneralEvents.SystemBackPressed.
	/// </summary>
	public class ScreenManager : MonoSingleton<ScreenManager>
	{
		private const string SCREENS_PATH = "Prefabs/Screens/";

		private Canvas m_canvas;
		private List<string> m_screenNames = new List<string>();
		private List<GameObject> m_screens = new List<GameObject>();

		/// <summary>
		/// The scene's canvas when there is one, else a new one.
		/// </summary>
		protected override void Init()
		{
			m_canvas = FindObjectOfType<Canvas>();
			if (m_canvas == null)
			{
				GameObject canvasObject = new GameObject("Canvas");
				m_canvas = canvasObject.AddComponent<Canvas>();
				DontDestroyOnLoad(canvasObject);
			}
		}

		public Canvas GetCanvas()
		{
			return m_canvas;
		}

		/// <summary>
		/// Puts the screen prefab of that name on the canvas, over the current screen, and makes it the
		/// current screen. Every caller passes hideCurrent false: the screen below stays shown.
		/// </summary>
		public void PushScreen(string screenName, bool hideCurrent)
		{
			m_screens.Add(Instantiate(Resources.Load(SCREENS_PATH + screenName) as GameObject, m_canvas.transform));
			m_screenNames.Add(screenName);

			MenuObserver.Instance.SetCurrentScreen(MenuObserver.GetScreenFromString(screenName));
		}

		/// <summary>
		/// Removes the top screen; the one below (or none) becomes the current screen.
		/// </summary>
		public void PopScreen()
		{
			if (m_screens.Count == 0)
			{
				return;
			}

			Destroy(m_screens[m_screens.Count - 1]);
			m_screens.RemoveAt(m_screens.Count - 1);
			m_screenNames.RemoveAt(m_screenNames.Count - 1);

			ScreenID current = m_screenNames.Count > 0 ? MenuObserver.GetScreenFromString(m_screenNames[m_screenNames.Count - 1]) : ScreenID.NONE;
			MenuObserver.Instance.SetCurrentScreen(current);
		}

		private void Update()
		{
			// An open popup takes the back key itself.
			if (Input.GetKeyDown(KeyCode.Escape) && m_canvas.GetComponentInChildren<PopupBase>() == null)
			{
				GeneralEvents.SendSystemBackPressed();
			}
		}
	}
}
