/*
 * Defines the two gauge kinds, round and slider, as enum values.
 */
namespace VallaTor
{
    public enum GaugeType
    {
        /// <summary>
        /// First member, so zero and the default for unset fields.
        /// </summary>
        Round,
        Slider
    }
}
