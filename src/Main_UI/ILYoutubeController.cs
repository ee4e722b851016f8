// The control panel's YouTube panel (ExtralDatas[4] of ControlPanel); ControlPanel hands it itself.
namespace Main_UI
{
    public class ILYoutubeController : HFGenerateBase
    {
        /// <summary>
        /// Assigned in ControlPanel.Init; null until then.
        /// </summary>
        public ControlPanel controlPanel;
    }
}
