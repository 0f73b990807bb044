using System;
using System.Collections.Generic;
using System.Linq;
using Classes;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UIElements;

public class InventoryUIControl : MonoBehaviour
{
    // Reference to document
    private UIDocument uiDocument;

    // Reference to inventory
    private VisualElement inventoryPanel;

    private void OnEnable()
    {
        // get reference to Doc
        uiDocument = GetComponent<UIDocument>();

        if (!uiDocument) return;

        // find and create reference to the container
        inventoryPanel = uiDocument.rootVisualElement.Q<VisualElement>("inventory-panel");
    }

    private void UpdateInventoryUI(List<Item> inventoryList)
    {
        if (inventoryPanel is null || inventoryList is null) return;

        // Clear the existing UI list of inventory items
        inventoryPanel.Clear();

        // One slot is made per distinct ID. The first item with that ID supplies the icon.
        foreach (var item in inventoryList.DistinctBy(i => i.ID))
        {
            VisualElement itemContainer = InventoryUtilities.ItemContainer(item.ID);

            var itemPicture = itemContainer.Q<VisualElement>("item");
            var itemCount = itemContainer.Q<Label>("item-count");

            // Counting is quadratic in the list size.
            int count = inventoryList.FindAll(i => i.ID == item.ID).Count();

            // set the item image from items icon
            itemPicture.style.backgroundImage = new StyleBackground(item.ItemIcon.texture);

            // set the item count if more than one of same item
            itemCount.text = count > 1 ? count.ToString() : string.Empty;

            inventoryPanel.Add(itemContainer);
        }
    }
}
