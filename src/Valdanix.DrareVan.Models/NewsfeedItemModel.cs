/*
 * Carries one newsfeed entry, with property names used unchanged as the JSON keys.
 */
namespace Valdanix.DrareVan.Models
{
    public class NewsfeedItemModel
    {
        public string id { get; set; }
        public string date { get; set; }
        public string content { get; set; }
        public string title { get; set; }
        public string category { get; set; }
        public string url { get; set; }
    }
}
