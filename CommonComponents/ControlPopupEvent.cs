/*
 * Handler signature for a popup request, carrying mouse arguments and main object.
 */
namespace VallaTor
{
    public delegate void ControlPopupEvent(object sender, System.Windows.Forms.MouseEventArgs e, object mainObject);
}
