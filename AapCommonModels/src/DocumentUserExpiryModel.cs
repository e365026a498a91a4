/*
 * Ties one document, device and email address to an expiry held as a long.
 */
namespace AapCommonModels
{
    public class DocumentUserExpiryModel
    {
        public string documentId { get; set; }
        public string deviceId { get; set; }
        public string emailAddress { get; set; }
        public long expiryDate { get; set; }
    }
}
