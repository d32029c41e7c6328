using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Runtime;

namespace VallaTor
{
	// TypeConverter to filter the font's properties using the FontConverter class
	public class FilteredFontConverter : FontConverter
	{
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			// Copied, since the collection FontConverter returns may be read-only (it is under Mono).
			PropertyDescriptorCollection given = base.GetProperties(context, value, attributes);
			PropertyDescriptor[] all = new PropertyDescriptor[given.Count];
			given.CopyTo(all, 0);
			PropertyDescriptorCollection props = new PropertyDescriptorCollection(all);

			// Remove these properties
			PropertyDescriptor prop = props.Find("GdiCharSet", true);
			// Find ignores case and returns null when the name is absent, so removal is then
			// skipped.
			if (prop != null)
			{
				props.Remove(prop);
			}
			prop = props.Find("GdiVerticalFont", true);
			if (prop != null)
			{
				props.Remove(prop);
			}

			return props;
		}

		/// <summary>
		/// Returning true makes a property grid call GetProperties to list the font's
		/// sub-properties.
		/// </summary>
		public override bool GetPropertiesSupported(
			System.ComponentModel.ITypeDescriptorContext context)
		{
			return true;
		}
	}
}
