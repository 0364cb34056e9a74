using Newtonsoft.Json;
using RevitPluginCore.Infrastructure;
using RevitPluginCore.Infrastructure.Extensions;
using RevitPluginCore.Models;
using RevitPluginCore.Services.Http.Interfaces;
using RevitPluginCore.Services.Revit.Interfaces;
using RevitPluginCore.Services.WPF.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace RevitPluginCore.Services.Revit
{
    /// <summary>
    /// Сопоставление параметров каталога с параметрами ФОП пользователя.
    /// Сопоставления хранятся в папке клиента в JSON-файле.
    /// </summary>
    internal class FopMapperService : IFopMapperService
    {
        private const string MappingsFileName = "ParametersMapping.json";
        private const string AppFopFileName = "Фоп.txt";

        private readonly IAddonConfig _config;
        private readonly IHttpProvider _httpProvider;
        private readonly ILogService _logger;

        private List<ParameterMapping> _mappings = new List<ParameterMapping>();
        private string _userFopFilePath;
        private bool _isUseMapping;

        public FopMapperService(IAddonConfig config, IHttpProvider httpProvider, ILogService logger)
        {
            _config = config;
            _httpProvider = httpProvider;
            _logger = logger;
        }

        /// <summary>
        /// Запоминает ФОП пользователя и читает сопоставления, скачивая файл при его отсутствии.
        /// </summary>
        public void LoadMappings(string revitFopFilePath)
        {
            _userFopFilePath = revitFopFilePath;

            try
            {
                Task.Run(CheckUpSettings).GetAwaiter().GetResult();

                var path = GetSettingsFilePath();
                if (File.Exists(path))
                    _mappings = JsonConvert.DeserializeObject<List<ParameterMapping>>(File.ReadAllText(path)) ?? new List<ParameterMapping>();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Не удалось загрузить сопоставления параметров.");
            }
        }

        public List<ParameterMapping> GetAllMappings() => _mappings;

        public bool UpdateMappings(List<ParameterMapping> updatedMappings)
        {
            if (updatedMappings == null)
                return false;

            _mappings = updatedMappings;
            return true;
        }

        public bool UpdateMapping(Guid sourceGuid, Guid? newTargetGuid)
        {
            var mapping = _mappings.FirstOrDefault(m => m.SourceParameterFopGuid == sourceGuid);
            if (mapping == null)
                return false;

            mapping.TargetFopParameterGuid = newTargetGuid;
            return true;
        }

        public bool GetIsUseMapping() => _isUseMapping;

        public void SetIsUseMapping(bool useMapping) => _isUseMapping = useMapping;

        public bool SaveCurrentMappings()
        {
            try
            {
                File.WriteAllText(GetSettingsFilePath(), JsonConvert.SerializeObject(_mappings, Formatting.Indented));
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Не удалось сохранить сопоставления параметров.");
                return false;
            }
        }

        public string GetSettingsFilePath() => Path.Combine(_config.ClientBaseFolder, MappingsFileName);

        public string GetUserFopFilePath() => _userFopFilePath;

        public string GetAppFopFilePath() => Path.Combine(_config.ClientBaseFolder, AppFopFileName);

        public ParameterMapping GetMap(string sourceName) =>
            _mappings.FirstOrDefault(m => m.SourceParameterName == sourceName);

        /// <summary>
        /// Читает строки PARAM файла общих параметров (поля через табуляцию: PARAM, GUID, NAME, ...).
        /// Отсутствующий файл даёт пустой словарь.
        /// </summary>
        public Dictionary<Guid, string> ReadRevitSharedParametersFromFile(string filePath)
        {
            var result = new Dictionary<Guid, string>();

            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                return result;

            foreach (var line in File.ReadAllLines(filePath))
            {
                var parts = line.Split('\t');
                if (parts.Length > 2 && parts[0] == "PARAM" && Guid.TryParse(parts[1], out var guid))
                    result[guid] = parts[2];
            }

            return result;
        }

        /// <summary>
        /// Скачивает файл сопоставлений в папку клиента, если его там нет.
        /// </summary>
        public async Task CheckUpSettings()
        {
            Directory.CreateDirectory(_config.ClientBaseFolder);

            var path = GetSettingsFilePath();
            if (!File.Exists(path))
                await _httpProvider.GetParametersMappingFile(path);
        }
    }
}
