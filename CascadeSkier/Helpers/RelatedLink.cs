using System.Runtime.Serialization;

namespace CascadeSkier.Helpers
{
    /// <summary>
    /// A titled link of a resort. Serialized with ResortDisplay in page state.
    /// </summary>
    [DataContract]
    public class RelatedLink
    {
        public RelatedLink(string title, string url)
        {
            Title = title;
            URL = url;
        }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string URL { get; set; }
    }
}
