/*
 * Models a project by its Id, name, tenancy flag and connect region, all of which are settable.
 */
namespace FenraLor.ScandataServices.Sdk.Model
{
    public class Project
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public bool HasTenancy { get; set; }

        public string ConnectRegion { get; set; }
    }
}
