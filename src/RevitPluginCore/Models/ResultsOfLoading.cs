/*
 * Pairs project information with family load results keyed by an integer id.
 */
using RevitPluginCore.Models.Dto;
using System.Collections.Generic;

namespace RevitPluginCore.Models
{
    public class ResultsOfLoading
    {
        public ProjectInfoDto ProjectInfo { get; set; }
        public Dictionary<int, FamilyLoadResult> Results { get; set; }
    }
}
