/*
 * Carries a document id, an email string and an owner password.
 */
namespace AapCommonModels
{
    public class DocumentEmailUpdateModel
    {
        public string DocumentId { get; set; }
        public string Emails { get; set; }
        public string OwnerPassword { get; set; }

    }
}
