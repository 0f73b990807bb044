using UnityEngine;
using UnityEngine.UIElements;

public class LovebarUIControl : MonoBehaviour
{
    /// <summary>
    /// Receives "SetLovebarValue" from PlayerControl; the bar's width is the value in percent.
    /// </summary>
    private void SetLovebarValue(float value)
    {
        Utils.GetUIElement(PanelType.LoveBar).style.width = Length.Percent(value);
    }
}
