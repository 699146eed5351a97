/*
 * A request type with no properties, so it serializes to an empty JSON object.
 */
namespace FenraLor.ScandataServices.Sdk.Model
{
    /// <summary>
    /// Properties of an ingestion that will be created
    /// </summary>
    public class IngestionCreationRequest
    {
        public IngestionCreationRequest()
        {
        }
    }
}
