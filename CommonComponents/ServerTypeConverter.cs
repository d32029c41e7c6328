using System.Collections.Generic;
using System.ComponentModel;

namespace VallaTor
{
    /// <summary>
    /// Offers the names of the known servers (ServerList.UpdateList) as the choices of a Pipename
    /// in the property toolbox.
    /// </summary>
    public class ServerTypeConverter : StringConverter
    {
        private static List<string> _list = new List<string>();

        public static void SetList(List<string> list)
        {
            _list = list;
        }

        /// <summary>
        /// The first server of the list, or "" when there is none.
        /// </summary>
        public static string GetDefault()
        {
            return _list.Count > 0 ? _list[0] : "";
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(_list);
        }
    }
}
