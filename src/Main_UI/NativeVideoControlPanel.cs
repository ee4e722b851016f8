// The control panel's native video panel (ExtralDatas[2] of ControlPanel), shown and hidden by ControlPanel.
namespace Main_UI
{
    /// <summary>
    /// Declares no members; all behaviour is inherited from HFGenerateBaseMsg.
    /// </summary>
    public class NativeVideoControlPanel : HFGenerateBaseMsg
    {
    }
}
