/*
 * Holds device and document ids, a maximum device count, and an email that starts empty rather
 * than null.
 */
namespace AapCommonModels
{
    public class DocumentValidationModel
    {        
        public string DeviceId { get; set; }
        public string DocumentId { get; set; }
        public int MaxDevices { get; set; }
        public string EmailAddress { get; set; } = "";
    }
}
