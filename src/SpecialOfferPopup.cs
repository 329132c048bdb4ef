/*
 * A special offer popup: Initialise records that the offer was shown, sends an analytics event and
 * fills the text, prices and image. The call-to-action button buys the offer's product, and on
 * success the popup invokes its callback and closes.
 */
using UnityEngine;

using Kanga;
using Core;
using Core.Audio;
using Core.Utils;
using Core.Localisation;
using Kanga.Market;
using KangaObjects;
using UnityEngine.UI;
using Core.Analytics;

public class SpecialOfferPopup : PopupBase
{
	public const string PREFAB_NAME = "Prefabs/Popups/SpecialOfferPopup";

	[SerializeField]
	private Text m_titleText;

	[SerializeField]
	private Text m_subtitleText;

	[SerializeField]
	private Text m_bodyText;

	[SerializeField]
	private Text m_offerText;

	[SerializeField]
	private Text m_offerDescriptorText;

	[SerializeField]
	private Text m_cbaButtonText;

	[SerializeField]
	private RawImage m_mainImage;

	ProductSpecialOffer m_specialOffer;

	public void Initialise(ProductSpecialOffer specialOffer, Texture2D texture)
	{
		// Saved here are the global last offer time plus, for each offer objectID, the show count
		// and the time, boot count and session count of this showing. An offer shown twice before
		// has its count go from 2 to 3.
		SaveDataManager.SetLong ("last_offer_time", Date.GetEpochTimeMills ());
		int repeatCountShown = SaveDataManager.GetInt ("repeat_shown_count", specialOffer.objectID, 0);
		SaveDataManager.SetInt ("repeat_shown_count", specialOffer.objectID, repeatCountShown + 1);
		SaveDataManager.SetLong ("repeat_cooldown_last_shown_time", specialOffer.objectID, Date.GetEpochTimeMills ());
		SaveDataManager.SetInt ("repeat_cooldown_boots_at_last_shown", specialOffer.objectID, UseStatsManager.Instance.GetNumberOfBoots ());
		SaveDataManager.SetInt ("repeat_cooldown_sessions_at_last_shown", specialOffer.objectID, UseStatsManager.Instance.GetNumberOfSessions ());

		Dispatcher.SendEvent ("special_offer_popup", "product_id", specialOffer.productCode);

		m_specialOffer = specialOffer;
		m_titleText.text = specialOffer.title;
		m_subtitleText.text = specialOffer.subtitle;
		m_bodyText.text = specialOffer.body;

		// With no old product code, the previous price and its descriptor are hidden; if the code
		// is set but the product isn't found, both stay visible with the prefab's text.
		if (string.IsNullOrEmpty (specialOffer.oldProductCode)) {
			m_offerText.gameObject.SetActive (false);
			m_offerDescriptorText.gameObject.SetActive (false);
		} else {
			Product oldProduct = ProductManager.Instance.GetProductFromProductCode (specialOffer.oldProductCode);
			if (oldProduct != null) {
				m_offerText.text = oldProduct.localizedPrice;
				m_offerDescriptorText.text = specialOffer.previousPricingDescriptor;
			}
		}

		Product newProduct = ProductManager.Instance.GetProductFromProductCode (specialOffer.productCode);
		if (newProduct != null) {
			m_cbaButtonText.text = specialOffer.currentPricingDescriptor + " " + newProduct.localizedPrice;
		}

		if (texture != null) {
			m_mainImage.texture = texture;
		}
	}

	public void OnCTAPressed()
	{
		MonoSingleton<AudioManager>.Instance.PlayOneShot("AUDIO_SFX_CONFIRM", 2);

		bool hasConnection = Application.internetReachability != NetworkReachability.NotReachable;

		if (hasConnection == false) {
			ShowPopup<PopupNoConnection> ("Prefabs/PopUps/PopUpNoConnection");
			return;
		}

		// m_specialOffer comes from Initialise, which must run before this button is pressed.
		ProductManager.Instance.BuyProduct (m_specialOffer.productCode, ProductPurchased);
	}

	public void OnClosePressed()
	{
		MonoSingleton<AudioManager>.Instance.PlayOneShot("AUDIO_SFX_NOT_NOW", 2);
		Close ();
	}

	private void ProductPurchased(Product product, ProductManager.PurchaseResult result)
	{
		if (result == ProductManager.PurchaseResult.SUCCESS) {
			// The callback runs with INVOKE_BUTTON before Close, and only on success; the
			// purchased event is sent for every result, success or not.
			m_callback (PopupCloseStatus.INVOKE_BUTTON);
			Close ();
		}

		SpecialOfferEvents.SendSpecialOfferPurchased (product, result);
	}
}
