namespace SynoTix.Core.Model
{
    /// <summary>
    /// A feedback draft. Plain get/set properties only: FeedbackDataService copies them by reflection
    /// and PersistentDataService stores them as XML.
    /// </summary>
    public class Feedback
    {
        public string Id { get; set; }
        public long ServiceId { get; set; }
        public string ServiceName { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public double? Lat { get; set; }
        public double? Lon { get; set; }
        public double? Accuracy { get; set; }
        public string Base64Image { get; set; }
        public bool IsSent { get; set; }
    }
}
