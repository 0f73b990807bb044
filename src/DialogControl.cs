using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Shows the dialog panel. On an NPC it receives "ProcessDialog" from NpcControl.TalkTo and shows
/// that NPC's line.
/// </summary>
public class DialogControl : MonoBehaviour
{
    [SerializeField]
    private string dialogText;
    [SerializeField]
    private string buttonText = "Fechar";

    public static void ShowDialog(string text, string buttonText)
    {
        VisualElement dialogPanel = Utils.GetUIElement(PanelType.Dialog);

        dialogPanel.Q<Label>("dialog-text").text = text;

        Button dialogButton = dialogPanel.Q<Button>("dialog-button");
        dialogButton.text = buttonText;
        // Removed first so showing the dialog again does not add a second handler.
        dialogButton.clicked -= HideDialog;
        dialogButton.clicked += HideDialog;

        Utils.ShowPanel(PanelType.Dialog);
    }

    private static void HideDialog()
    {
        Utils.HidePanel(PanelType.Dialog);
    }

    private void ProcessDialog()
    {
        ShowDialog(dialogText, buttonText);
    }
}
