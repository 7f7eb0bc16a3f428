/*
 * Plain data holder for one attachment record: every field is a public get/set property with no
 * logic, defaults or validation.
 */
namespace quaveTix.Core
{
    public class AttachmentMapping
    {
        public int id { get; set; }

        public int gaId { get; set; }

        public string title { get; set; }

        public string file { get; set; }

        public string hash { get; set; }

        public string extension { get; set; }

        public int relatedId { get; set; }

        public string relatedType { get; set; }

        public string relatedHash { get; set; }

        public int isTmp { get; set; }

        public string extensionImage { get; set; }
    }
}
