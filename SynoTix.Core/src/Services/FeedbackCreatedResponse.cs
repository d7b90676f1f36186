/*
 * Property-only classes with no logic that shape a created-feedback reply: one ApiFeedback holding
 * a single party plus sequences of locations and attachments.
 */
using System.Collections.Generic;

namespace SynoTix.Core.Services
{
    public class FeedbackCreatedResponse
    {
        public ApiFeedback feedback { get; set; }
    }

    public class ApiFeedback
    {
        public string id { get; set; }
        public string language { get; set; }
        public string description { get; set; }
        public string category { get; set; }
        /// <summary>
        /// Nullable, so a missing service id stays null instead of becoming 0.
        /// </summary>
        public long? service_id { get; set; }

        public ApiFeedbackParty party { get; set; }
        /// <summary>
        /// Neither sequence gets a default, so both locations and attachments stay null until
        /// assigned.
        /// </summary>
        public IEnumerable<ApiFeedbackLocation> locations { get; set; }
        public IEnumerable<ApiFeedbackAttachment> attachments { get; set; }
    }

    public class ApiFeedbackParty
    {
        public string firstname { get; set; }
        public string surname { get; set; }
        public string phonenumber { get; set; }
        public string email { get; set; }
    }

    public class ApiFeedbackLocation
    {
        public string description { get; set; }
        /// <summary>
        /// These coordinates are non-nullable, so an unset lat or lon reads as 0, unlike accuracy,
        /// which stays null.
        /// </summary>
        public double lat { get; set; }
        public double lon { get; set; }
        /// <summary>
        /// Null when no accuracy value is given.
        /// </summary>
        public double? accuracy { get; set; }
    }

    public class ApiFeedbackAttachment
    {
        public string name { get; set; }
        public string content_type { get; set; }
        public string content { get; set; }
    }
}
