using Core.Utils;
using KangaObjects;

/// <summary>
/// The game's side of the inventory items: how each is shown, and which item is equipped in each
/// category (its clientID kept in save data).
/// </summary>
public class InventoryItemThemeManager : MonoSingleton<InventoryItemThemeManager>
{
	private const string LOCALISATION_PREFIX = "Item.";
	private const string KEY_EQUIPPED = "equipped_item_";

	/// <summary>
	/// The item's name key and default flag; no picture (the art is a placeholder).
	/// </summary>
	public InventoryItemAccessor GetItemInformation(InventoryItem item)
	{
		InventoryItemAccessor accessor = new InventoryItemAccessor();
		accessor.localisationKey = LOCALISATION_PREFIX + item.clientID;
		accessor.isDefault = item.isDefault;
		return accessor;
	}

	/// <summary>
	/// Makes the item the equipped one of its category, replacing any other.
	/// </summary>
	public void EquipItem(InventoryItem item)
	{
		SaveDataManager.SetString(KEY_EQUIPPED + item.categoryID, item.clientID);
	}

	public bool IsItemEquipped(InventoryItem item)
	{
		return GetEquippedClientID(item) == item.clientID;
	}

	/// <summary>
	/// Whether any item has been equipped in the item's category.
	/// </summary>
	public bool IsDataForCategory(InventoryItem item)
	{
		return !string.IsNullOrEmpty(GetEquippedClientID(item));
	}

	private string GetEquippedClientID(InventoryItem item)
	{
		return SaveDataManager.GetString(KEY_EQUIPPED + item.categoryID, string.Empty);
	}
}
