/*
 * JSON model of one block in a channel calculation request. Display-only fields are skipped on
 * serialization, and instance parameters are exposed as editable entries that write back into
 * BlockData.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using RevitPluginCore.Infrastructure;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace RevitPluginCore.Models.Requests
{
    public class Block
    {
        public int BlockId { get; set; }

        public string SystemType { get; set; }

        public string BlockType { get; set; }

        [JsonIgnore] public string BlockTypeDisplay { get; set; }

        public string Position { get; set; } = "leftTop";

        [JsonIgnore]
        public string Description { get; set; }

        [JsonConverter(typeof(BlockDataJsonConverter))]
        public Dictionary<string, BlockParameter> BlockData { get; set; } = new();

        /// <summary>
        /// Only entries whose IsInstance is true are included; null counts as false. The sequence
        /// is lazy and builds new wrappers on each enumeration, sorted by display name under ru-RU
        /// rules and ignoring case.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<EditableParameter> EditableParameters =>
            BlockData
                .Where(a => a.Value.IsInstance == true)
                .Select(kvp =>
                {
                    // Captured per entry, so each setter closes over its own BlockParameter and UI
                    // edits land directly in BlockData.
                    var blockParam = kvp.Value;
                    return EditableParameter.FromEntry(

                        kvp.Key,
                        blockParam.Value,
                        blockParam.DisplayName,
                        val => blockParam.Value = val
                    );
                })
                .OrderBy(p => p.DisplayName, StringComparer.Create(CultureInfo.GetCultureInfo("ru-RU"), ignoreCase: true));
    }
}
