// The control panel's web page panel (ExtralDatas[1] of ControlPanel), shown and hidden by ControlPanel.
namespace Main_UI
{
    /// <summary>
    /// Declares no members of its own; everything comes from HFGenerateBaseMsg.
    /// </summary>
    public class WebControlPanel : HFGenerateBaseMsg
    {
    }
}
