using System.Runtime.Serialization;

namespace CascadeSkier.Helpers
{
    /// <summary>
    /// Holds the Pivot's selected index as a class, so that it can be kept in page state and read
    /// back through LoadState.
    /// </summary>
    [DataContract]
    public class IndexWrapper
    {
        public IndexWrapper(int index)
        {
            Index = index;
        }

        [DataMember]
        public int Index { get; set; }
    }
}
