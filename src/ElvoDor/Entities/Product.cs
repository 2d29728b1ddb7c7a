namespace ElvoDor.Entities
{
    /// <summary>An Informed Design product as the DC content service lists it, with the publisher it comes from.</summary>
    public class Product
    {
        /// <summary>
        /// Plain settable data. Every member stays null unless set.
        /// </summary>
        public string Id { get; set; }
        public string Name { get; set; }
        public string DefaultReleaseId { get; set; }
        public string PublisherName { get; set; }
        public string PublisherId { get; set; }
    }
}
