/*
 * Request to parse a mark string for one equipment id.
 */
namespace RevitPluginCore.Models.Requests
{
    public class MarkParsingRequest
    {
        public int EquipmentId { get; set; }
        public string Mark { get; set; }
    }
}
