/*
 * Static helpers for input and UI Toolkit panels. GetUIElement finds a UI GameObject by path and
 * queries a named element for each PanelType. ShowPanel, HidePanel, TogglePanel and PeakPanel all
 * go through it, opening or closing a panel by clearing or setting the "closed" style class. Each
 * call repeats the scene lookup, so nothing is cached between calls.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;

public static class Utils
{
    public static KeyCode GetCurrentKeyDown()
    {
        // Walks every KeyCode value in enum order and returns the first one pressed this frame, so
        // with several keys down the lowest-ordered one wins. None means nothing was pressed.
        foreach (KeyCode keyCode in System.Enum.GetValues(typeof(KeyCode)))
        {
            if (Input.GetKeyDown(keyCode))
                return keyCode; // first key pressed this frame
        }
        return KeyCode.None;
    }


    public static void DEVHUDLog(string text)
    {
        Label label = GetUIElement(PanelType.DEV).Q<Label>("infotext");
        label.text = text;
    }


    public static bool IsPointerOverUI(UIDocument uiDocument)
    {
        if (uiDocument == null) return false;

        var panel = uiDocument.rootVisualElement.panel;
        if (panel == null) return false;

        Vector2 mousePos = Input.mousePosition;
        // Input reports the mouse with a bottom-left origin, while the panel picks with y growing
        // downward, so y is flipped: at height 1080, mouse y 1000 becomes 80.
        mousePos.y = Screen.height - mousePos.y;

        // True when the panel has any pickable element at that point.
        return panel.Pick(mousePos) != null;
    }

    public static VisualElement GetUIElement(PanelType type)
    {
        UIDocument uiDocument = null;
        VisualElement uiElement = null;

        switch (type)
        {
            case PanelType.DEV:
                uiDocument = GameObject.Find("UI/DEV UI").GetComponent<UIDocument>();
                uiElement = uiDocument.rootVisualElement.Q<VisualElement>("devhud");
                break;

            case PanelType.Inventory:
                uiDocument = GameObject.Find("UI/Game UI").GetComponent<UIDocument>();
                uiElement = uiDocument.rootVisualElement.Q<VisualElement>("inventory-panel");
                break;

            case PanelType.Help:
                uiDocument = GameObject.Find("UI/Game UI").GetComponent<UIDocument>();
                uiElement = uiDocument.rootVisualElement.Q<VisualElement>("help-panel");
                break;

            case PanelType.Quests:
                uiDocument = GameObject.Find("UI/Game UI").GetComponent<UIDocument>();
                uiElement = uiDocument.rootVisualElement.Q<VisualElement>("quests-panel");
                break;

            case PanelType.Dialog:
                uiDocument = GameObject.Find("UI/Game UI").GetComponent<UIDocument>();
                uiElement = uiDocument.rootVisualElement.Q<VisualElement>("dialog-panel");
                break;

            case PanelType.Menu:
                uiDocument = GameObject.Find("UI/Game UI").GetComponent<UIDocument>();
                uiElement = uiDocument.rootVisualElement.Q<VisualElement>("menu-panel");
                break;


            case PanelType.LoveBar:
                uiDocument = GameObject.Find("UI/Game UI").GetComponent<UIDocument>();
                uiElement = uiDocument.rootVisualElement.Q<VisualElement>("bar-value");
                break;

            case PanelType.LucyAvatar:
                uiDocument = GameObject.Find("UI/Game UI").GetComponent<UIDocument>();
                uiElement = uiDocument.rootVisualElement.Q<VisualElement>("lucy-picture");
                break;
        }

        // PanelType values not listed in the switch leave both variables null, so they also end
        // here with a warning and a null result.
        if (uiDocument == null || uiElement == null)
        {
            Debug.LogWarning($"UI Element for {type} not found!");
            return null;
        }
        return uiElement;
    }


    public static void ShowPanel(PanelType type)
    {
        var panel = GetUIElement(type);
        panel.EnableInClassList("closed", false);
    }
    public static void HidePanel(PanelType type)
    {
        var panel = GetUIElement(type);
        panel.EnableInClassList("closed", true);
    }

    public static void TogglePanel(PanelType type)
    {
        var panel = GetUIElement(type);
        // The "closed" class marks a hidden panel, so its presence decides which way to toggle.
        // Each branch looks the panel up again.
        if (panel.ClassListContains("closed"))
        {
            ShowPanel(type);
        }
        else
        {
            HidePanel(type);
        }
    }



    // Task - async - so when awaited, does not block calling thread
    // Task<T> - with data request
    // Void - does not return T
    public static async Task PeakPanel(PanelType type, int seconds = 1)
    {
        // msec = sec * 1000
        if (seconds < 1) seconds = 1;

        // Seconds below 1 were raised to 1, so the panel stays shown for at least 1000 ms. For
        // example, seconds 3 waits 3000 ms before HidePanel runs.
        ShowPanel(type);
        await Task.Delay(seconds * 1000);
        HidePanel(type);
    }

}
