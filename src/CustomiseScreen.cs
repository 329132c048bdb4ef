/*
 * Builds the customise screen from the XP settings, with one Category row per customiseSettings
 * entry, each filled with that entry's inventory items. It then sizes the scroll content to fit
 * the rows. When an item is equipped, every row is refreshed and the screen remembers that the
 * player changed something. A back press plays the exit animation once; when it finishes, the
 * screen is popped and the close callback runs.
 */
using System;
using System.Collections.Generic;
using Core.Audio;
using Core.Localisation;
using Core.Utils;
using KangaObjects;
using UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Script to control the CustomiseScreen.
/// </summary>
public class CustomiseScreen : UI.XPBarScreen
{
	// Consts
	private const string ANIM_CUSTOMISESCREENENTRY = "CustomiseScreenEntry";
	private const string ANIM_CUSTOMISESCREENEXIT = "CustomiseScreenExit";

	private const string AUDIO_BACK = "AUDIO_XP_AUDIO_BACK";
	private const string AUDIO_ITEM_EQUIPPED = "AUDIO_XP_CUSTOMIZE_ITEM_EQUIPPED";
	// Variables
	[SerializeField] private GameObject m_catagoryGO;
	[SerializeField] private GridLayoutGroup m_horzontalScrollTransform;
	[SerializeField] private ScrollRect m_scrollview;
	[SerializeField] private float m_scrollviewOffset;

	private List<Category> m_categoryCells;
	private Action m_closeCallback;
	private bool m_hasUserChangedItems = false;
	private bool m_handledBackPressed = false;

	/// <summary>
	/// Is called when object's script starts
	/// </summary>
	protected override void Start()
	{
		// The handlers are attached through the type names, so they are static events; OnDestroy
		// must remove them or they would keep running on a destroyed screen.
		base.Start();

		HideXPBar(true);
		UIEvents.ItemEquipped += ItemEquipped;
		Core.Events.GeneralEvents.SystemBackPressed += OnBackButtonPressed;

		m_categoryCells = new List<Category>();

		GameSettings gameSettings = Kanga.GameSettingsManager.Instance.GetGameSettings();
		GameSettings.XPSystemSettings levelSettings = gameSettings.xpSystemSettings;

		// Content height is the row count times (cell height + spacing), minus one trailing
		// spacing; for example, 3 rows of 400 with spacing 20 give 3 × 420 − 20 = 1240, before
		// m_scrollviewOffset is added.
		float ySize = 0;
		if(levelSettings.customiseSettings != null)
		{
			for(int i = 0; i < levelSettings.customiseSettings.Length; i++)
			{
				List<InventoryItem> allItems = Core.XP.XPManager.Instance.GetAllInventoryItemsForCustomisation(levelSettings.customiseSettings[i].customiseCategories);
				string title = TextManager.Get(levelSettings.customiseSettings[i].customiseCategoriesLocalisationName);
				SpawnCategory(allItems, title);
				ySize += m_horzontalScrollTransform.cellSize.y + m_horzontalScrollTransform.spacing.y;
			}
			ySize -= m_horzontalScrollTransform.spacing.y;
		}

		ResizeRectTransform(0, ySize);
		ResetScrollView();
		// Opening this screen counts as seeing the tutorial, so CustomiseButton will not show its
		// overlay afterwards.
		Core.Utils.SaveDataManager.SetBool("has_seen_ftue", true);
	}

	/// <summary>
	/// Refreshing every row, not just one, lets the previously equipped item in another cell drop
	/// back to its unlocked look.
	/// </summary>
	private void ItemEquipped(InventoryItemAccessor itemInfo)
	{
		m_hasUserChangedItems = true;
		RefreshCategoryList();
		AudioManager.Instance.PlayOneShot(AUDIO_ITEM_EQUIPPED, 2);
	}

	/// <summary>
	/// Used to inject the info needed to configure the screen - should only be call once
	/// </summary>
	/// <param name="closeCallback"></param>
	public void Config(System.Action closeCallback)
	{
		m_closeCallback = closeCallback;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		UIEvents.ItemEquipped -= ItemEquipped;
		Core.Events.GeneralEvents.SystemBackPressed -= OnBackButtonPressed;
	}

	private void SpawnCategory(List<KangaObjects.InventoryItem> items, string title)
	{
		GameObject gameObject = Instantiate(m_catagoryGO, m_horzontalScrollTransform.transform);
		Category categoryBase = gameObject.GetComponent<Category>();
		categoryBase.Config(items, title, m_scrollview);

		m_categoryCells.Add(categoryBase);
	}

	private void ResizeRectTransform(float x, float y)
	{
		RectTransform rectTransform = m_horzontalScrollTransform.GetComponent<RectTransform>();

		// With no settings, y is 0 and the content height is just the offset.
		float YWithOffset = y + m_scrollviewOffset;
		rectTransform.sizeDelta = new Vector2(x, YWithOffset);
	}

	private void RefreshCategoryList()
	{
		for(int i = 0; i < m_categoryCells.Count; i++)
		{
			m_categoryCells[i].Refresh();
		}
	}

	private void ResetScrollView()
	{
		// A normalised position of 1 puts the scroll view at its top.
		m_scrollview.verticalNormalizedPosition = 1f;
	}

	public void OnBackButtonPressed()
	{
		// The flag is never reset, so repeated presses from the UI button and the system back
		// event start the exit only once.
		if(!m_handledBackPressed)
		{
			m_handledBackPressed = true;
			Core.Audio.AudioManager.Instance.PlayOneShot(AUDIO_BACK, 2);

			// Dispatch change - if necessary
			if(m_hasUserChangedItems)
			{
				// Sent only if an item was equipped while this screen was open.
				Core.Analytics.Dispatcher.SendEvent(Core.Analytics.Dispatcher.EventKey.COSTMETICS_CHANGED, "location", "menu");
			}

			m_uiAnimator.PlayAnimation(ANIM_CUSTOMISESCREENEXIT, OnExitAnimFinished, 0, false);
		}
	}

	private void OnExitAnimFinished()
	{
		ScreenManager.Instance.PopScreen();

		if(m_closeCallback != null)
		{
			m_closeCallback();
		}
	}
}
