namespace VallaTor
{
    /// <summary>
    /// The category of a command, stored in CommandStructure.Type.
    /// </summary>
    public enum CommandType
    {
        normal,
        config,
        data,
        can
    }
}
