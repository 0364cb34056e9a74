/*
 * Declares the FOP mapping contract: loading mappings from a Revit FOP file, reading them singly
 * by source name or all at once, updating them singly or in bulk, toggling whether mapping is
 * used, saving, and exposing the settings, user and app file paths.
 */
using RevitPluginCore.Models;
using RevitPluginCore.Services.Http.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RevitPluginCore.Services.Revit.Interfaces
{
    internal interface IFopMapperService
    {
        void LoadMappings(string revitFopFilePath);
        List<ParameterMapping> GetAllMappings();
        bool UpdateMappings(List<ParameterMapping> updatedMappings);
        /// <summary>
        /// The nullable type permits passing null for newTargetGuid.
        /// </summary>
        bool UpdateMapping(Guid sourceGuid, Guid? newTargetGuid);
        bool GetIsUseMapping();
        void SetIsUseMapping(bool useMapping);
        bool SaveCurrentMappings();
        string GetSettingsFilePath();
        string GetUserFopFilePath();
        string GetAppFopFilePath();
        ParameterMapping GetMap(string sourceName);

        /// <summary>
        /// Метод парсинга ФОП для результата будет являться словарь Guid - Имя параметра
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        Dictionary<Guid, string> ReadRevitSharedParametersFromFile(string filePath);
        Task CheckUpSettings();
    }
}
