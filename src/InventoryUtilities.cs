/*
 * Builds the UI Toolkit element for one inventory slot: a container named after the item ID,
 * holding picture, border and count children. Callers later query these children by name and style
 * them through their classes.
 */
using UnityEngine;
using UnityEngine.UIElements;

public static class InventoryUtilities
{
    public static VisualElement ItemContainer(string id)
    {
        // Create visual element and setup styles
        var itemContainer = new VisualElement
        {
            name = id,
            pickingMode = PickingMode.Position
        };

        itemContainer.SetEnabled(true);
        itemContainer.AddToClassList("inventory-container");

        var itemPicture = new VisualElement { name = "item" };

        itemPicture.AddToClassList("inventory-item");

        var itemBorder = new VisualElement { name = "item-border" };

        itemBorder.AddToClassList("inventory-border");

        // The count label starts empty. The inventory UI fills it only when a stack holds more
        // than one item.
        var itemCount = new Label {
            name = "item-count",
            text = ""
        };

        itemCount.AddToClassList("inventory-item-label");

        // append all to the container
        itemContainer.Add(itemPicture);
        itemContainer.Add(itemBorder);
        itemContainer.Add(itemCount);

        return itemContainer;
    }
}
