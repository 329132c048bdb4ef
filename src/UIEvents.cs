/*
 * Static hub that lets UI code broadcast events to any subscriber without holding a reference to
 * it. Each Send method raises its matching static event, passes any argument straight through, and
 * does nothing when no handler is attached. Handlers run synchronously on the caller's thread in
 * subscription order.
 */
using System.Diagnostics.CodeAnalysis;


// Class for passing static events from UI
public class UIEvents 
{
	public delegate void GameEvent();
	public delegate void ItemEquipEvent(InventoryItemAccessor itemInfo);
	public delegate void XPRewardEquipEvent(string category);

	public static event ItemEquipEvent ItemEquipped;
	/// <summary>
	/// Called with no argument, subscribers receive a null itemInfo, so handlers must allow for it.
	/// </summary>
	public static void SendItemEquipped( InventoryItemAccessor itemInfo = null ) 
	{ 
		// Invoking an event with no subscribers would throw NullReferenceException, so each Send
		// method checks for null first.
		if( ItemEquipped != null ) { 
			ItemEquipped( itemInfo ); 
		} 
	}

	public static event ItemEquipEvent ItemUnEquipped;
	public static void SendItemUnEquipped( InventoryItemAccessor itemInfo = null ) 
	{ 
		if( ItemUnEquipped != null ) { 
			ItemUnEquipped( itemInfo ); 
		} 
	}
	
	public static event GameEvent XPRewardClosed;
	public static void SendXPRewardClosed() 
	{ 
		if( XPRewardClosed != null ) { 
			XPRewardClosed(); 
		} 
	}

	public static event XPRewardEquipEvent XPRewardEquip;
	/// <summary>
	/// The category string is forwarded unchanged, with no validation here.
	/// </summary>
	public static void SendXPRewardEquip( string category ) 
	{ 
		if( XPRewardEquip != null ) { 
			XPRewardEquip( category ); 
		} 
	}
	
	public static event GameEvent XPRewardOpened;
	public static void SendXPRewardOpened() 
	{ 
		if( XPRewardOpened != null ) { 
			XPRewardOpened(); 
		} 
	}

	public static event GameEvent GDPRPopupDisplayed;
	public static void SendGDPRPopupDisplayed() 
	{ 
		if( GDPRPopupDisplayed != null ) { 
			GDPRPopupDisplayed(); 
		} 
	}
	
	[SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
	public static event GameEvent GDPRPopupClosed;
	public static void SendGDPRPopupClosed() 
	{ 
		if( GDPRPopupClosed != null ) { 
			GDPRPopupClosed(); 
		} 
	}

	public static event GameEvent MissionWidgetCreated;
	public static void SendMissionWidgetCreatedEvent() 
	{ 
		if( MissionWidgetCreated != null ) { 
			MissionWidgetCreated(); 
		} 
	}

	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
	public static event GameEvent PopUpOpening;
	/// <summary>
	/// Same pattern as the rest: a no-op when no handler has subscribed.
	/// </summary>
	public static void SendPopUpOpening()
	{ 
		if( PopUpOpening != null ) { 
			PopUpOpening(); 
		} 
	}

}
