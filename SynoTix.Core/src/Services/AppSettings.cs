/*
 * Holds an optional location-services choice; HasAllowLocationServices reports whether it was set
 * and is excluded from XML.
 */
using System.Xml.Serialization;

namespace SynoTix.Core.Services
{
    public class AppSettings
    {
        [XmlIgnore]
        public bool HasAllowLocationServices { get { return AllowLocationServices != null; } }

        public bool? AllowLocationServices { get; set; }
    }
}
