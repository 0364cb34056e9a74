/*
 * Declares the plugin's asynchronous server calls: equipment lookups by id, component and
 * category, families, symbols, images, parameter checks, mark parsing, statistics counters and
 * downloads of plugin, FOP, manual and family files.
 */
using RevitPluginCore.Models;
using RevitPluginCore.Models.Dto;
using RevitPluginCore.Models.Filters;
using RevitPluginCore.Models.Requests;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Media;

namespace RevitPluginCore.Services.Http.Interfaces
{
    public interface IHttpProvider
    {
        Task<List<EquipmentDto>> GetEquipmentsAsync();
        Task<List<FilterComponentParameter>> GetComponentParametersWithOptionsAsync(int componentId);
        Task<List<ComponentTypeDto>> GetComponentTypesByComponentAsync(int componentId);
        Task<List<EquipmentDto>> GetEquipmentsByComponentCategoryAsync(int componentId, int categoryId);
        Task<EquipmentDto> GetEquipmentByIdAsync(int equipmentId);
        Task<EquipmentDataDto> GetEquipmentConfigurationByIdAsync(int equipmentId);
        Task<List<EquipmentEngineOrDriveParametersRuleDto>> GetEquipmentEngineOrDriveParametersRulesByIdAsync(int equipmentId);
        Task<List<FamilyDto>> GetFamiliesByEquipmentIdAsync(int equipmentId);
        Task<List<SymbolDto>> GetSymbolsByEquipmentIdAsync(int equipmentId);
        Task<ImageSource> GetImageAsync(int imageId);
        Task<List<int>> GetImageIdsByEquipmentId(int equipmentId);
        Task<IEnumerable<IfcParameterDto>> GetIfcParametersAsync();
        Task<List<ParameterOptionDto>> GetParametersByRelations();

        /// <summary>
        /// Получает имена параметров, которые уже заданы для переданного оборудования.
        /// </summary>
        /// <param name="equipmentId">Идентификатор оборудования</param>
        /// <param name="parametersNames">Имена параметров для проверки.</param>
        /// <returns>Набор имен параметров, которые не заполнены.</returns>
        Task<List<ParameterDto>> CheckParameters(int equipmentId, IEnumerable<string> parametersNames);
        /// <summary>
        /// Takes a destination path and returns a plain Task, so the caller gets only completion
        /// and no content back.
        /// </summary>
        Task GetParametersMappingFile(string path);
        /// <summary>
        /// The only synchronous member of this interface: the string comes back without awaiting.
        /// </summary>
        string GetFopFile();
        Task<string> GetActualPluginVersion();
        /// <summary>
        /// Unlike DownloadActualFopFile, this download gives the caller a string result.
        /// </summary>
        Task<string> DownloadActualPluginFile(string path);
        Task<int> GetActualFopVersion();
        Task DownloadActualFopFile(string path);
        Task DownloadUserManual();
        Task<string> GetFamilyFileAsync(int id, string name);
        Task<bool> GetVerifyForMark(string component, string mark);
        Task<MarkVerifyResult> MarkParsing(MarkParsingRequest request);
        /// <summary>
        /// Batch form of MarkParsing: a list of requests yields a list of MarkVerifyResult.
        /// </summary>
        Task<List<MarkVerifyResult>> MarkArrayParsing(List<MarkParsingRequest> requests);
        /// <summary>
        /// Both counters take an equipment id and a count, and neither returns a value.
        /// </summary>
        Task IncreaseProjectInfo(int equipmentId, int count, ProjectInfoDto projectInfo);
        Task IncreaseEquipmentDownloadStatistic(int equipmentId, int count);
        /// <summary>
        /// Returns the calculation result as a string rather than a typed object.
        /// </summary>
        Task<string> СhannelСalculation(ChannelCalculationRequest calculationRequest);
    }
}
