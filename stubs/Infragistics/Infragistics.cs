// Stand-in for the Infragistics Windows Forms controls (outside code that cannot be had here).
// It holds only the three types that 001 and 025 name: the text alignments and two bare manager
// classes. It draws nothing and manages nothing.
namespace Infragistics.Win
{
    /// <summary>Horizontal alignment of a text.</summary>
    public enum HAlign
    {
        Default,
        Left,
        Center,
        Right
    }
}

namespace Infragistics.Win.UltraWinDock
{
    /// <summary>Bare stand-in of the docking manager.</summary>
    public class UltraDockManager
    {
    }
}

namespace Infragistics.Win.UltraWinTabbedMdi
{
    /// <summary>Bare stand-in of the tabbed MDI manager.</summary>
    public class UltraTabbedMdiManager
    {
    }
}
