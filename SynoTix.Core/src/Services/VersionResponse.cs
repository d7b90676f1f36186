/*
 * Plain holder for version, build, link and note strings.
 */
namespace SynoTix.Core.Services
{
    public class VersionResponse
    {
        public string version { get; set; }
        public string build { get; set; }
        public string link { get; set; }
        public string note { get; set; }
    }
}
