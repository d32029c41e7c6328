/*
 * Highlight drawing styles: none, dots with lines, dots only, lines only.
 */
namespace VallaTor
{
    public enum HighlightStyle
    {
        None,
        DotsAndLines,
        DotsOnly,
        LinesOnly
    }
}
