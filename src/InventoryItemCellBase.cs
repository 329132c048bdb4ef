/*
 * Shows one inventory item as a cell in one of four looks (locked, unlocked, equipped or reward)
 * and equips the item when an unlocked cell is pressed. Config looks up the item's display
 * information, derives the state from ownership and equip status, and hooks up the notification
 * badge. Equipping may first require a rewarded ad unless no-ads was bought. After equipping, the
 * cell broadcasts ItemEquipped so the customise screen can refresh every cell. Subclasses override
 * the Set* methods to change how each look is drawn.
 */
using Kanga.Market;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base class for Customisation Item cells
/// </summary>
/// <seealso cref="UnityEngine.MonoBehaviour" />
public partial class InventoryItemCellBase : Core.Utils.BaseBehaviour
{
	// ENUMS
	public enum CellState
	{
		LOCKED,
		UNLOCKED,
		EQUIPPED,
		REWARD,

		NUM
	}

	private const string INVENTORY = "inventory";
	private const string CUSTOMISE_SCREEN_EQUIP_REWARD_AD = "customise_screen_equip_reward_ad";

	// variables
	[SerializeField] private GameObject m_unlockedOverlay;
	[SerializeField] private GameObject m_equippedOverlay;
	[SerializeField] protected GameObject m_titleLockedImage;
	[SerializeField] private GameObject m_equipButtonVideoIcon;
	[SerializeField] protected GameObject m_equipButton;
	[SerializeField] protected Text m_title;
	[SerializeField] protected Image m_image;

	/// <summary>
	/// Written only through SetState(CellState); OnCellPressed reads it to decide what a press
	/// does.
	/// </summary>
	private CellState m_state;

	private KangaObjects.InventoryItem m_item;
	private InventoryItemAccessor m_itemInfo;
	/// <summary>
	/// When true and no-ads has not been bought, equipping goes through an ad, and the unlocked
	/// look shows a video icon on the equip button.
	/// </summary>
	private bool m_watchVideoToEquip;

	/// <summary>
	/// Call to set-up the cell
	/// </summary>
	/// <param name="item">Item to use to configure cell</param>
	public virtual void Config(KangaObjects.InventoryItem item, bool watchVideoToEquip=false)
	{
		m_item = item;
		m_watchVideoToEquip = watchVideoToEquip;
		// A cell configured again with no item keeps no info of its last item.
		m_itemInfo = null;
		if(item != null)
		{
			m_itemInfo = Core.Utils.MonoSingleton<InventoryItemThemeManager>.Instance.GetItemInformation(item);

			if(m_itemInfo != null)
			{
				m_title.text = Core.Localisation.TextManager.Get(m_itemInfo.localisationKey);
				m_image.sprite = m_itemInfo.displayImage;
			}
		}
		// SetState() runs even with a null item, but then changes nothing.
		SetState();

		SetNotificationWidget();
	}

	protected override void Start()
	{
		base.Start();
	}

	private void SetNotificationWidget()
	{
		Core.Notifications.NotificationWidget notifWidget = GetComponentInChildren<Core.Notifications.NotificationWidget>();
		// The badge is keyed on the item's clientID under the inventory channel.
		if(notifWidget != null && m_item != null)
		{
			notifWidget.Configure(new Core.Notifications.Notification[]
			{
				new Core.Notifications.Notification(m_item.clientID, INVENTORY)
			});
		}
	}

	private bool IsItemUnlocked(KangaObjects.InventoryItem item)
	{
		return InventoryItemManager.Instance.GetPlayerOwnsInventoryItem(item);
	}

	/// <summary>
	/// Handls what to do when owner's item is pressed - depending on cell state
	/// </summary>
	public void OnCellPressed()
	{
		// Only an UNLOCKED cell acts here; REWARD has no case, so pressing it does nothing.
		switch(m_state)
		{
			case CellState.LOCKED:
				// Open a locked PopUp - handled by children
				break;
			case CellState.UNLOCKED:
				CheckRewardVideoToEquip();

				break;
			case CellState.EQUIPPED:
				// Do nothing
				break;
		}
	}

	protected virtual void SetLocked()
	{
		SetState(CellState.LOCKED);
		m_unlockedOverlay.SetActive(true);
		m_equippedOverlay.SetActive(false);
		m_titleLockedImage.SetActive(true);
		m_title.gameObject.SetActive(false);

		if(m_equipButton != null)
		{
			m_equipButton.SetActive(false);
		}

		// Keeps the sprite's colour but drops its alpha to 0.3 to dim locked items.
		m_image.color = new Color(m_image.color.r, m_image.color.g, m_image.color.b, 0.3f);
	}

	protected virtual void SetUnlocked()
	{
		SetState(CellState.UNLOCKED);
		m_unlockedOverlay.SetActive(false);
		m_equippedOverlay.SetActive(false);
		m_titleLockedImage.SetActive(false);
		m_title.gameObject.SetActive(true);

		if(m_equipButton != null)
		{
			m_equipButton.SetActive(true);
		}

		m_image.color = new Color(m_image.color.r, m_image.color.g, m_image.color.b, 1f);

		bool purchasedRemoveAdsLicense = Core.Utils.MonoSingleton<ProductManager>.Instance.HasPurchasedNoAds();

		// Same condition as CheckRewardVideoToEquip, so the icon shows exactly when a press would
		// start an ad.
		if(m_watchVideoToEquip && !purchasedRemoveAdsLicense)
		{
			if(m_equipButtonVideoIcon != null)
			{
				m_equipButtonVideoIcon.SetActive(true);
			}
		}
		else
		{
			if(m_equipButtonVideoIcon != null)
			{
				m_equipButtonVideoIcon.SetActive(false);
			}
		}
	}

	protected virtual void SetEquipped()
	{
		SetState(CellState.EQUIPPED);
		m_unlockedOverlay.SetActive(false);
		m_equippedOverlay.SetActive(true);
		m_titleLockedImage.SetActive(false);
		m_title.gameObject.SetActive(true);

		if(m_equipButton != null)
		{
			m_equipButton.SetActive(false);
		}

		m_image.color = new Color(m_image.color.r, m_image.color.g, m_image.color.b, 1f);
	}

	protected virtual void SetRewardScreen()
	{
		SetState(CellState.REWARD);
		m_unlockedOverlay.SetActive(false);
		m_equippedOverlay.SetActive(false);
		m_titleLockedImage.SetActive(false);
		m_title.gameObject.SetActive(true);

		if(m_equipButton != null)
		{
			m_equipButton.SetActive(false);
		}
	}

	public CellState GetState()
	{
		return m_state;
	}

	public void SetState(CellState state)
	{
		m_state = state;
	}

	private void CheckRewardVideoToEquip()
	{
		if (m_watchVideoToEquip && !Core.Utils.MonoSingleton<ProductManager>.Instance.HasPurchasedNoAds())
		{
			// Equipping is deferred to the ad callback, so nothing changes until the ad reports
			// back.
			Core.Ads.AdsManager.Instance.ShowUserRequestedAd(OnVideoToEquipAdFinished, CUSTOMISE_SCREEN_EQUIP_REWARD_AD);
		}
		else
		{
			EquipItem();
		}
	}

	private void OnVideoToEquipAdFinished(Core.Ads.AdsManager.VideoResult result)
	{
		// Only a skipped ad withholds the item; Finished and every other result equip it.
		switch(result)
		{
			case Core.Ads.AdsManager.VideoResult.Finished:
				EquipItem();
				break;
			case Core.Ads.AdsManager.VideoResult.Skipped:
				break;
			default:
				EquipItem();
				// Failed ads should not prevent the ability to customise
				break;
		}
	}

	private void EquipItem()
	{
		// equip the items
		Core.Utils.MonoSingleton<InventoryItemThemeManager>.Instance.EquipItem(m_item);
		// Sets the stored state without calling SetEquipped, so the overlays update only when the
		// ItemEquipped handlers refresh the cells.
		SetState(CellState.EQUIPPED);
		UIEvents.SendItemEquipped(m_itemInfo);
	}

	public void Refresh()
	{
		// Re-derives the look from current ownership and equip data; the customise screen's
		// refresh after an equip relies on this.
		SetState();
	}

	/// <summary>
	/// With no item information, neither the state nor the overlays change, so the cell keeps its
	/// previous look.
	/// </summary>
	private void SetState()
	{
		// check if base skin
		if(m_itemInfo != null)
		{
			// Default items skip the ownership check: the player can always equip them.
			bool isBaseCategory = m_itemInfo.isDefault;

			if(!isBaseCategory)
			{
				// check if item is unlocked
				bool isItemUnlocked = IsItemUnlocked(m_item);

				// An item that is owned but not equipped shows as unlocked, so pressing it will
				// equip it.
				if(isItemUnlocked)
				{
					// check if item is equipped
					bool isItemEquipped = InventoryItemThemeManager.Instance.IsItemEquipped(m_item);

					if(isItemEquipped)
					{
						SetEquipped();
					}
					else
					{
						SetUnlocked();
					}
				}
				else
				{
					// show item as locked
					SetLocked();
				}
			}
			else
			{
				// check if item is equipped
				bool isItemEquipped = InventoryItemThemeManager.Instance.IsItemEquipped(m_item);

				if(isItemEquipped)
				{
					SetEquipped();
				}
				else
				{
					// A default item counts as equipped when IsDataForCategory reports false for
					// its category; otherwise it shows as unlocked so it can be equipped again.
					bool isDirty = InventoryItemThemeManager.Instance.IsDataForCategory(m_item);
					if(!isDirty)
					{
						SetEquipped();
					}
					else // No equipped item for that slot - Set item back to default
					{
						SetUnlocked();
					}
				}
			}
		}
	}
}
