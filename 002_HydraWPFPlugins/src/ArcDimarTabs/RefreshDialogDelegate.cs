namespace ArcDimarTabs
{
    /// <summary>
    /// Called after a dialog changed the unit, so that the unit dialog reloads its tabs.
    /// </summary>
    public delegate void RefreshDialogDelegate();
}
