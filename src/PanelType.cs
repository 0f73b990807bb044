/// <summary>
/// Keys passed to Utils to choose which UI panel to get, show or hide.
/// </summary>
public enum PanelType
{
    DEV,
    Inventory,
    Help,
    Quests,
    Dialog,
    Menu,
    LoveBar,
    LucyAvatar
}
