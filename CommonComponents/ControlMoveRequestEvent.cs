/*
 * Handler signature for a move request, passing sender and main object.
 */
namespace VallaTor
{
    public delegate void ControlMoveRequestEvent(object sender, object mainObject);
}
