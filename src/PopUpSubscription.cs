/*
 * A subscription offer popup: it fills its price and small print from settings and the
 * subscription product, reorders its list rows by a configured permutation, and starts a purchase
 * or opens the terms link when buttons are pressed. CheckShouldShow is the entry point from
 * outside. CheckCanShowRequirement tests the session, purchase, boot-count and install-age rules.
 * ShowSubPopup then opens the prefab and records the showing, both in saved data and in a static
 * per-session flag.
 */
using System;
using System.Collections.Generic;
using Core;
using Core.Analytics;
using Core.Audio;
using Core.Localisation;
using Core.Utils;
using Kanga;
using KangaObjects;
using Kanga.Market;
using UnityEngine;
using UnityEngine.UI;

public class PopUpSubscription : PopupBase
{
	private const string BUTTON_POSITIVE = "BUTTON_POSITIVE";

	public const string PREFAB_NAME = "Prefabs/PopUps/PopUpSubscription";

	[SerializeField]
	private Text m_priceString;

	[SerializeField]
	private Text m_smallPrint;

	[SerializeField]
	private VerticalLayoutGroup m_listItems;

	[SerializeField]
	private Text m_termsAndPrivacyLink;

	/// <summary>
	/// Static, so it lasts for the whole run of the app across popup instances; once ShowSubPopup
	/// sets it, CheckCanShowRequirement returns false for the rest of the run.
	/// </summary>
	protected static bool s_shownThisSession;

	protected override void Awake()
	{
		base.Awake();
		GameSettings gameSettings = GameSettingsManager.Instance.GetGameSettings();
		Product productWithClientID = ProductManager.Instance.GetProductWithClientID(ProductManager.Instance.GetSubscriptionProductID());
		// The localised text is used as a format string: the trial length fills the first
		// placeholder and the product's localised price the second. The subscription product must
		// be known to ProductManager here, since its price is read without a null check.
		m_priceString.text = string.Format(TextManager.Get("SubscriptionPopup.SmallButtonText"), gameSettings.subscriptionSettings.trialPeriodLength, productWithClientID.localizedPrice);
		m_smallPrint.text = TextManager.Get("SubscriptionPopup.SmallPrintAndroid");
	}

	protected override void Start()
	{
		base.Start();
		GameSettings gameSettings = GameSettingsManager.Instance.GetGameSettings();
		List<int> indices = new List<int>();
		for (int i = 0; i < m_listItems.transform.childCount; i++)
		{
			indices.Add(i);
		}
		Combinations combinations = new Combinations();
		int[] order = indices.ToArray();
		List<int[]> permutations = combinations.GetPer(indices.ToArray());
		// listOrder picks one of the arrangements returned by GetPer; an index at or past the end
		// keeps the identity order, leaving the rows as placed in the prefab. For three rows and a
		// chosen order {2,0,1}, row 0 moves to place 2, row 1 to place 0 and row 2 to place 1.
		if (gameSettings.subscriptionSettings.listOrder < permutations.Count)
		{
			order = permutations[gameSettings.subscriptionSettings.listOrder];
		}
		Transform[] children = new Transform[m_listItems.transform.childCount];
		for (int i = 0; i < m_listItems.transform.childCount; i++)
		{
			children[i] = m_listItems.transform.GetChild(i);
		}
		// All children are read into the array first, because SetSiblingIndex moves a child and
		// would shift GetChild results if it ran inside the same loop. Child j goes to place order[j];
		// places are filled from the top so each move leaves the places above it as set.
		for (int j = 0; j < m_listItems.transform.childCount; j++)
		{
			children[System.Array.IndexOf(order, j)].SetSiblingIndex(j);
		}
		if (m_termsAndPrivacyLink != null)
		{
			m_termsAndPrivacyLink.text = TextManager.Get("SubscriptionPopup.PrivacyPolicy") + ", " + TextManager.Get("SubscriptionPopup.TermsOfUse") + " >";
		}
	}

	public void OnClosePressed()
	{
		MonoSingleton<AudioManager>.Instance.PlayOneShot(BUTTON_POSITIVE, 2);
		Close();
	}

	public void OnSubscribePressed()
	{
		MonoSingleton<AudioManager>.Instance.PlayOneShot(BUTTON_POSITIVE, 2);
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			ShowPopup<PopupNoConnection>("Prefabs/PopUps/PopUpNoConnection");
		}
		else
		{
			// The popup stays open while the purchase runs; OnPurchasedSubscription receives the
			// outcome.
			MonoSingleton<ProductManager>.Instance.BuyProduct(ProductManager.Instance.GetSubscriptionProductID(), OnPurchasedSubscription);
		}
	}

	private void OnPurchasedSubscription(Product product, ProductManager.PurchaseResult result)
	{
		// Only a successful purchase closes the popup; any other result leaves it open so the
		// player can retry or close it.
		if (result == ProductManager.PurchaseResult.SUCCESS)
		{
			Close();
		}
	}

	public void OnPrivacyAndTermsPressed()
	{
		GameSettings gameSettings = GameSettingsManager.Instance.GetGameSettings();
		Application.OpenURL(gameSettings.subscriptionSettings.privacyAndTermsLink);
	}

	protected static bool CheckCanShowRequirement()
	{
		GameSettings gameSettings = GameSettingsManager.Instance.GetGameSettings();
		if (!s_shownThisSession)
		{
			if (MonoSingleton<SubscriptionManager>.Instance.GetSubscriptionEnabled())
			{
				int numberOfSessions = MonoSingleton<UseStatsManager>.Instance.GetNumberOfSessions();
				bool shownOnBoot = SaveDataManager.GetBool("shown_on_boot", false);
				bool hasSubscription = MonoSingleton<ProductManager>.Instance.HasPurchasedSubscription();
				bool enoughSessions = numberOfSessions >= gameSettings.subscriptionSettings.bootsUntilShow;
				bool loopReached = true;
				// With bootsUntilShow at zero or below, the modulo is skipped and the loop test
				// reduces to the loopBootsUntilShow flag. For example, bootsUntilShow 3 with
				// looping on gives a repeat showing on sessions 3, 6, 9 and so on.
				if (gameSettings.subscriptionSettings.bootsUntilShow > 0)
				{
					loopReached = numberOfSessions % gameSettings.subscriptionSettings.bootsUntilShow == 0;
				}
				loopReached = loopReached && gameSettings.subscriptionSettings.loopBootsUntilShow;
				bool enoughDays = MonoSingleton<UseStatsManager>.Instance.NumberOfDaysSinceInstallIgnoringTime() >= gameSettings.subscriptionSettings.showSubscriptionButtonAfterXDays;
				// The first automatic showing needs the saved shown_on_boot flag to be unset;
				// after that only loop sessions qualify. A bought subscription, too few sessions
				// or too few days since install block it in every case.
				if ((!shownOnBoot || loopReached) && !hasSubscription && enoughSessions && enoughDays)
				{
					return true;
				}
			}
			return false;
		}
		return false;
	}

	protected static void ShowSubPopup()
	{
		Dispatcher.SendEvent("vip_shown");
		ShowPopup<PopUpSubscription>(PREFAB_NAME);
		// The flag and the times-shown counter go to saved data, so they outlast the session,
		// unlike s_shownThisSession.
		SaveDataManager.SetBool("shown_on_boot", true);
		int timesShown = SaveDataManager.GetInt(BucketSubscriptions.TIMES_SHOWN_AUTO, 0);
		SaveDataManager.SetInt(BucketSubscriptions.TIMES_SHOWN_AUTO, ++timesShown);
		s_shownThisSession = true;
	}

	public static bool CheckShouldShow()
	{
		if (CheckCanShowRequirement())
		{
			ShowSubPopup();
			return true;
		}
		return false;
	}
}
