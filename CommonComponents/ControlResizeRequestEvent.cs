/*
 * Resize request handler; the size is passed by ref so handlers can change it.
 */
namespace VallaTor
{
    public delegate void ControlResizeRequestEvent(ref System.Drawing.Size obSize, object mainObject);
}
