/*
 * Pairs a handle string with a numeric filter, set through the two-argument constructor or the
 * properties.
 */
namespace PeakAdapter
{
    class MsgFilter
    {
        public string handle { get; set; }
        public uint filter { get; set; }

        public MsgFilter() {  }

        public MsgFilter(string Handle, uint Filter)
        {
            this.handle = Handle;
            this.filter = Filter;
        }
    }
}
