/*
 * Hides the two GDI-specific sub-properties of a font by fetching the base converter's list,
 * removing those entries when found, and always reporting property support.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace VallaTor
{
    public class FilteredFontConverter : FontConverter
    {
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, System.Attribute[] attributes)
        {
            PropertyDescriptorCollection originalCollection = base.GetProperties(context, value, attributes);

            // The lookup ignores case, and a name that isn't present yields null and is skipped.
            PropertyDescriptor prop = originalCollection.Find("GdiCharSet", true);
            if (prop != null)
                originalCollection.Remove(prop);

            prop = originalCollection.Find("GdiVerticalFont", true);
            if (prop != null)
                originalCollection.Remove(prop);

            return originalCollection;
        }

        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            // Returns true for any context, so the filtered list is what gets requested.
            return true;
        }
    }

}
