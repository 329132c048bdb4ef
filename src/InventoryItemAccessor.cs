using UnityEngine;

/// <summary>
/// What the customise screen shows for an inventory item: its localised name key, its picture and
/// whether it is the default item of its category.
/// </summary>
public class InventoryItemAccessor
{
	public string localisationKey;
	public Sprite displayImage;
	public bool isDefault;
}
