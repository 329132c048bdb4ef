using System.Collections.Generic;
using Core.Utils;
using KangaObjects;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	/// <summary>
	/// One row of the customise screen: a title and one item cell per inventory item of its category,
	/// made from a cell template.
	/// </summary>
	public class Category : BaseBehaviour
	{
		[SerializeField] private Text m_title;
		[SerializeField] private InventoryItemCellBase m_cellTemplate;
		[SerializeField] private Transform m_cellContainer;

		private List<InventoryItemCellBase> m_cells = new List<InventoryItemCellBase>();

		/// <summary>
		/// Sets the title and makes the cells; the scroll rect is the screen's, which the row does not move.
		/// </summary>
		public void Config(List<InventoryItem> items, string title, ScrollRect scrollRect)
		{
			m_title.text = title;

			// The template stays in the prefab only to be copied.
			m_cellTemplate.gameObject.SetActive(false);

			bool watchVideoToEquip = Kanga.GameSettingsManager.Instance.GetGameSettings().xpSystemSettings.watchVideoToEquip;
			foreach (InventoryItem item in items)
			{
				InventoryItemCellBase cell = Instantiate(m_cellTemplate, m_cellContainer);
				// Named after its item, so each cell has its own path.
				cell.gameObject.name = item.clientID;
				cell.gameObject.SetActive(true);
				cell.Config(item, watchVideoToEquip);
				m_cells.Add(cell);
			}
		}

		/// <summary>
		/// Sets every cell's state again, e.g. after an item was equipped.
		/// </summary>
		public void Refresh()
		{
			foreach (InventoryItemCellBase cell in m_cells)
			{
				cell.Refresh();
			}
		}
	}
}
