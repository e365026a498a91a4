/*
 * Two result values: whether already activated, and a total activation count.
 */
namespace AapCommonModels
{
    public class DocumentValidationResultModel
    {
        public bool IsAlreadyActivated { get; set; }
        public int TotalActivations { get; set; }
    }
}
