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
		/// Sets the title and makes the cells. The scroll rect is the screen's, which the row lies in;
		/// the row itself does not move it.
		/// </summary>
		public void Config(List<InventoryItem> items, string title, ScrollRect scrollRect)
		{
			if (m_title != null)
			{
				m_title.text = title;
			}

			foreach (InventoryItemCellBase oldCell in m_cells)
			{
				if (oldCell != null)
				{
					Destroy(oldCell.gameObject);
				}
			}
			m_cells.Clear();

			// The template stays in the prefab only to be copied.
			m_cellTemplate.gameObject.SetActive(false);

			bool watchVideoToEquip = false;
			GameSettings gameSettings = Kanga.GameSettingsManager.Instance.GetGameSettings();
			if (gameSettings != null && gameSettings.xpSystemSettings != null)
			{
				watchVideoToEquip = gameSettings.xpSystemSettings.watchVideoToEquip;
			}

			if (items == null)
			{
				return;
			}

			Transform parent = m_cellContainer != null ? m_cellContainer : transform;
			foreach (InventoryItem item in items)
			{
				InventoryItemCellBase cell = Instantiate(m_cellTemplate, parent);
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
				if (cell != null)
				{
					cell.Refresh();
				}
			}
		}
	}
}
