/*
 * Document record whose payload is kept as a JSON string; Owner starts empty rather than null.
 */
namespace AapCommonModels
{
    public class DocumentModel
    {

        public string DocumentId { get; set; }
        public long DateCreated { get; set; }
        public string PayloadJson { get; set; }
        public long DateModified { get; set; }
        public string Owner { get; set; } = "";
       
    }
}
