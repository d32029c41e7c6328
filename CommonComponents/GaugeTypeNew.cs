/*
 * Two gauge shapes to choose between: a round dial or a slider.
 */
namespace VallaTor
{
    public enum GaugeTypeNew
    {
        Round,
        Slider
    }
}
