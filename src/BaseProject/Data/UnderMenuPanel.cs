// The under-menu panel AvatorPanel holds a reference to (a hot-fix panel nothing else calls).
namespace Main_UI
{
    public class UnderMenuPanel : HFGenerateBase
    {
    }
}
