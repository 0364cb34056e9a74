/*
 * Plain record that maps a source parameter, given by an optional FOP GUID, a name and a
 * classificator, onto a target GUID and name.
 */
using System;

namespace RevitPluginCore.Models
{
    internal class ParameterMapping
    {
        public Guid? SourceParameterFopGuid { get; set; }
        public string SourceParameterName { get; set; }
        public string SourceParameterClassificator { get; set; }
        public Guid? TargetFopParameterGuid { get; set; }
        public string TargetFopParameterName { get; set; }
    }
}
