using Core.Utils;
using KangaObjects;
using UnityEngine;

/// <summary>
/// The game's side of the inventory items: how each is shown, and which item is equipped in each
/// category (its clientID kept in save data).
/// </summary>
public class InventoryItemThemeManager : MonoSingleton<InventoryItemThemeManager>
{
	private const string LOCALISATION_PREFIX = "Item.";
	private const string KEY_EQUIPPED = "equipped_item_";

	/// <summary>
	/// Item pictures, each named after the clientID of its item.
	/// </summary>
	[SerializeField] private Sprite[] m_itemImages;

	public InventoryItemAccessor GetItemInformation(InventoryItem item)
	{
		if (item == null)
		{
			return null;
		}

		InventoryItemAccessor accessor = new InventoryItemAccessor();
		accessor.localisationKey = LOCALISATION_PREFIX + item.clientID;
		accessor.displayImage = FindImage(item.clientID);
		accessor.isDefault = item.isDefault;
		return accessor;
	}

	/// <summary>
	/// Makes the item the equipped one of its category, replacing any other.
	/// </summary>
	public void EquipItem(InventoryItem item)
	{
		if (item == null)
		{
			return;
		}

		SaveDataManager.SetString(GetEquippedKey(item), item.clientID);
	}

	public bool IsItemEquipped(InventoryItem item)
	{
		return item != null && GetEquippedClientID(item) == item.clientID;
	}

	/// <summary>
	/// Whether any item has been equipped in the item's category.
	/// </summary>
	public bool IsDataForCategory(InventoryItem item)
	{
		return item != null && !string.IsNullOrEmpty(GetEquippedClientID(item));
	}

	private string GetEquippedClientID(InventoryItem item)
	{
		return SaveDataManager.GetString(GetEquippedKey(item), string.Empty);
	}

	private static string GetEquippedKey(InventoryItem item)
	{
		return KEY_EQUIPPED + item.categoryID;
	}

	private Sprite FindImage(string clientID)
	{
		if (m_itemImages != null)
		{
			foreach (Sprite image in m_itemImages)
			{
				if (image != null && image.name == clientID)
				{
					return image;
				}
			}
		}
		return null;
	}
}
