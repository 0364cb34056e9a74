/*
 * Bundles everything resolved for one equipment type variant: the equipment id, its mark string,
 * the resolved parameter values, the chosen symbol, the engine or drive, and the related families.
 */
using RevitPluginCore.Models.Common;
using RevitPluginCore.Models.Dto;
using System.Collections.Generic;

namespace RevitPluginCore.Models
{
    /// <summary>
    /// Полное построение типоисполнения с параметрами
    /// </summary>
    public class CompleteSymbolBuild : BaseModel
    {
        public int EquipmentId { get; set; }
        public string Mark { get; set; }
        public List<ResolvedParameter> Parameters { get; set; }
        public SymbolDto Symbol { get; set; }
        public EngineOrDriveDto EngineOrDrive { get; set; }
        public List<FamilyDto> Families { get; set; }
    }
}
