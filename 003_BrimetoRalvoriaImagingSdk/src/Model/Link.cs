/*
 * Holds one optional href; PageLinks uses it for each navigation entry.
 */
namespace Brimeto.Ralvoria.Imaging.Sdk.Model
{
    public class Link
    {
        public string? Href { get; set; }
    }
}
