/*
 * Plain data record pairing one document with one device for an activation.
 */
namespace AapCommonModels
{
    public class DocumentActivationModel
    {
        public string DocumentId { get; set; }
        public string DeviceId { get; set; }
        public long DateActivated { get; set; }
        public string ActivationId { get; set; }

    }
}
