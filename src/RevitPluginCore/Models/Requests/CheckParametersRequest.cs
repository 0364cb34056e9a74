/*
 * Pairs an equipment id with the parameter names to check; the sequence is stored as passed,
 * without being copied or enumerated.
 */
using System.Collections.Generic;

namespace RevitPluginCore.Models.Requests
{
    internal class CheckParametersRequest
    {
        public int EquipmentId { get; set; }
        public IEnumerable<string> Parameters { get; set; }

        public CheckParametersRequest(int equipmentId, IEnumerable<string> parameters)
        {
            EquipmentId = equipmentId;
            Parameters = parameters;
        }
    }
}
