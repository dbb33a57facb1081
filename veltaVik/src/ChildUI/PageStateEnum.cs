/*
 * Lists eleven page states, from a disconnected device to the congratulation page.
 */
namespace veltaVik.ChildUI {
    public enum PageStateEnum { dev_disconnected, welcome, export, speakerSN, request_config, swap_board, new_connected, importdevice, manualimport, updatefw, congratulation }
}
