using System.Collections.Generic;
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
		private const string CANVAS_NAME = "Canvas";

		private class ScreenEntry
		{
			public string name;
			public GameObject screen;
			public GameObject hiddenBelow;
		}

		private Canvas m_canvas;
		private List<ScreenEntry> m_screens = new List<ScreenEntry>();

		protected override void Init()
		{
			FindOrCreateCanvas();
		}

		/// <summary>
		/// The scene's canvas when there is one, else the one this manager made.
		/// </summary>
		public Canvas GetCanvas()
		{
			if (m_canvas == null)
			{
				FindOrCreateCanvas();
			}
			return m_canvas;
		}

		/// <summary>
		/// Puts the screen prefab of that name on the canvas, over the current screen, and makes it the
		/// current screen. With hideCurrent the screen below is hidden until this one is popped.
		/// </summary>
		public void PushScreen(string screenName, bool hideCurrent)
		{
			GameObject prefab = Resources.Load(SCREENS_PATH + screenName) as GameObject;
			if (prefab == null)
			{
				Debug.LogError("ScreenManager: no screen prefab at " + SCREENS_PATH + screenName);
				return;
			}

			RemoveDestroyedScreens();

			ScreenEntry entry = new ScreenEntry();
			entry.name = screenName;

			if (hideCurrent && m_screens.Count > 0)
			{
				entry.hiddenBelow = m_screens[m_screens.Count - 1].screen;
				entry.hiddenBelow.SetActive(false);
			}

			entry.screen = Instantiate(prefab, GetCanvas().transform);
			entry.screen.transform.SetAsLastSibling();
			m_screens.Add(entry);

			MenuObserver.Instance.SetCurrentScreen(MenuObserver.GetScreenFromString(screenName));
		}

		/// <summary>
		/// Removes the top screen; the one below (or none) becomes the current screen.
		/// </summary>
		public void PopScreen()
		{
			RemoveDestroyedScreens();
			if (m_screens.Count == 0)
			{
				return;
			}

			ScreenEntry top = m_screens[m_screens.Count - 1];
			m_screens.RemoveAt(m_screens.Count - 1);
			Destroy(top.screen);

			if (top.hiddenBelow != null)
			{
				top.hiddenBelow.SetActive(true);
			}

			ScreenID current = m_screens.Count > 0 ? MenuObserver.GetScreenFromString(m_screens[m_screens.Count - 1].name) : ScreenID.NONE;
			MenuObserver.Instance.SetCurrentScreen(current);
		}

		private void Update()
		{
			// An open popup takes the back key itself.
			if (Input.GetKeyDown(KeyCode.Escape) && GetCanvas().GetComponentInChildren<Core.Utils.PopupBase>() == null)
			{
				Core.Events.GeneralEvents.SendSystemBackPressed();
			}
		}

		private void RemoveDestroyedScreens()
		{
			m_screens.RemoveAll(entry => entry.screen == null);
		}

		private void FindOrCreateCanvas()
		{
			m_canvas = FindObjectOfType<Canvas>();
			if (m_canvas == null)
			{
				GameObject canvasObject = new GameObject(CANVAS_NAME);
				m_canvas = canvasObject.AddComponent<Canvas>();
				DontDestroyOnLoad(canvasObject);
			}
		}
	}
}
