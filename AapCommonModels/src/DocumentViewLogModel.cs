/*
 * One view record for a document: who viewed it, when as a long, location and file title.
 */
namespace AapCommonModels
{
    public class DocumentViewLogModel
    {
        public string LogId { get; set; }
        public string DocumentId { get; set; }
        public long EntryDate { get; set; }
        public string ViewBy { get; set; }
        public string GeoLocation { get; set; }
        public string FileTitle { get; set; }
    }
}
