/*
 * Three choices for loading a configuration: nothing, pull or push.
 */
namespace VallaTor
{
    public enum ConfigLoadOptions
    {
        Nothing,
        Pull,
        Push
    }
}
