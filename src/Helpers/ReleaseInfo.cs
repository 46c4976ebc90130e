/*
 * Shape of the update JSON; the lowercase names match its keys because default deserialization is
 * case-sensitive.
 */
namespace SierraStep.Helpers
{
    public class ReleaseInfo
    {
        public string version { get; set; }
        public string url { get; set; }
        public string changelog { get; set; }
    }
}
