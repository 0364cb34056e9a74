/*
 * Request body for a channel calculation: system type, shape, supply and exhaust air flow rates
 * with their pressure drops, and the blocks, which start as an empty list.
 */
using System.Collections.Generic;

namespace RevitPluginCore.Models.Requests
{
    public class ChannelCalculationRequest
    {
        public string SystemType { get; set; }
        public string Shape { get; set; }

        public double SyplyAirFlowRate { get; set; }
        public double SyplyAirPressureDrop { get; set; }
        public double ExhaustAirFlowRate { get; set; }
        public double ExhaustAirPressureDrop { get; set; }
        public List<Block> Blocks { get; set; } = new();
    }
}
