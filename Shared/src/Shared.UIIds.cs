/*
 * Numbers the choices for the preset menu, the preset manager and name entry.
 */
namespace Shared
{
    public enum IDMenuPreset : int
    {
        Load,
        Save,
        /// <summary>
        /// SaveAs jumps to 3, leaving 2 unused, and Manager follows as 4.
        /// </summary>
        SaveAs = 3,
        Manager,
        LoadFromSelection,
        SaveAsFromWizard
    }

    public enum IDSpkPresetManagerUI : int
    {
        Create,
        Load,
        Edit,
        Combine
    }

    public enum IDEnterNameUI : int
    {
        Preset,
        DeviceModel
    }
}
