/*
 * Turns plugin calls into requests against a REST backend, made through the base class's GetAsync,
 * PostAsync and GetWithoutNavigationOnErrorAsync helpers, and converts the replies into DTOs, WPF
 * images, raw strings or files on disk. Most getters follow one shape: request a relative path,
 * treat a null response as failure, read the body, deserialize it with the shared _settings, and
 * on any exception log and return null, an empty string or 0. Several methods first read a preview
 * token. When one exists, they send it as a Bearer header on the shared _client to a preview
 * endpoint, remove the header, and fall back to the release endpoint on a null or 401 reply.
 * Downloads go to a Temp folder under local application data, a caller-supplied folder, or the
 * user's Downloads folder. File names come either from the caller or from the response's
 * Content-Disposition header passed through GetDownloadFilePath.
 */
using RevitPluginCore.Infrastructure;
using RevitPluginCore.Infrastructure.Extensions;
using RevitPluginCore.Infrastructure.Handlers;
using RevitPluginCore.Models.Dto;
using RevitPluginCore.Models.Filters;
using RevitPluginCore.Models.Requests;
using RevitPluginCore.Services.Http.Interfaces;
using RevitPluginCore.Services.WPF.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RevitPluginCore.Services.Http
{
    /// <summary>
    /// Backend client for equipment, family, parameter, plugin, mark and statistics endpoints.
    /// Besides its constants and the placeholder URI it keeps no state of its own, and it relies on
    /// the base class's _client, _settings, _logger and _config.
    /// </summary>
    internal class HttpProvider : HttpClientBase, IHttpProvider
    {
        /// <summary>
        /// Path segments joined as /equipment-images/{id} in GetImageAsync and
        /// /equipment-families/{id} in GetFamilyFileAsync.
        /// </summary>
        private const string ImageUrl = "equipment-images";
        private const string FamilyUrl = "equipment-families";
        /// <summary>
        /// Header name that is added to _client.DefaultRequestHeaders before each preview request
        /// and removed after it.
        /// </summary>
        private const string AuthHeaderName = "Authorization";
        public HttpProvider(
            INavigationService navigationService, 
            ILogService logHandler, 
            IAddonConfig config
            ) : base(navigationService, logHandler, config) { }

        /// <summary>
        /// Placeholder image that GetImageAsync returns whenever no real image can be produced: an
        /// id of zero or below, a null response, or any exception.
        /// </summary>
        private readonly Uri NoPhotoUri = ResourceUriHelper.GetResourceUri("/Img/noPhoto.png", "RevitPluginCore");

        /// <summary>
        /// Returns the full equipment list. It comes from the preview endpoint when a preview token
        /// exists and the preview reply is neither null nor 401, otherwise from the release
        /// endpoint. Returns null on failure.
        /// </summary>
        public async Task<List<EquipmentDto>> GetEquipmentsAsync()
        {
            try
            {
                // A null or empty token skips the preview branch entirely, so the release URL is
                // the only request made.
                string previewToken = await PreviewTokenHelper.TryReadPreviewTokenAsync();
                HttpResponseMessage response = null;

                string testUrl = "/equipments-preview/all";
                string releaseUrl = "/equipments/all";

                if (!string.IsNullOrEmpty(previewToken))
                {
                    // The header goes on the client's defaults, so every request sent through
                    // _client carries it until the Remove below runs. Removing it right after the
                    // preview call keeps it off the release fallback and off later calls.
                    _client.DefaultRequestHeaders.Add(AuthHeaderName, "Bearer " + previewToken);

                    response = await GetAsync(testUrl);

                    _client.DefaultRequestHeaders.Remove(AuthHeaderName);
                }

                // Only a null response or a 401 switches to the release URL. Example: with a token
                // present, a 401 from the preview triggers a second GET to /equipments/all. A 404
                // or 500 from the preview is kept, and its body goes on to the deserializer.
                if (response is null || response.StatusCode == HttpStatusCode.Unauthorized)
                    response = await GetAsync(releaseUrl);

                if (response is null)
                    return null;

                // The status code is not checked here, so whatever body arrived is deserialized. A
                // body that is not a JSON array of equipment throws into the catch below, which
                // logs and returns null.
                var json = await response.Content.ReadAsStringAsync();

                var equipments = Newtonsoft.Json.JsonConvert.DeserializeObject<List<EquipmentDto>>(
                    json, _settings);

                return equipments;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "GetEquipmentsAsync failed");
                return null;
            }
        }
        /// <summary>
        /// Same preview-then-release flow as GetEquipmentsAsync, scoped to one component and
        /// category, with both ids placed in the path as given. Example: (3, 12) requests
        /// /components/3/categories/12/equipments-preview, then
        /// /components/3/categories/12/equipments.
        /// </summary>
        public async Task<List<EquipmentDto>> GetEquipmentsByComponentCategoryAsync(
            int componentId, int categoryId)
        {
            try
            {
                string previewToken = await PreviewTokenHelper.TryReadPreviewTokenAsync();
                HttpResponseMessage response = null;

                string testUrl = $"/components/{componentId}/categories/{categoryId}/equipments-preview";
                string releaseUrl = $"/components/{componentId}/categories/{categoryId}/equipments";

                if(!string.IsNullOrEmpty(previewToken))
                {
                    _client.DefaultRequestHeaders.Add(AuthHeaderName, "Bearer " + previewToken);

                    response = await GetAsync(testUrl);

                    _client.DefaultRequestHeaders.Remove(AuthHeaderName);
                }

                if (response is null || response.StatusCode == HttpStatusCode.Unauthorized)
                    response = await GetAsync(releaseUrl);

                if (response is null)
                    return null;

                var json = await response.Content.ReadAsStringAsync();

                var equipments = Newtonsoft.Json.JsonConvert.DeserializeObject<List<EquipmentDto>>(
                    json, _settings);

                return equipments;
            }
            catch (Exception ex)
            {
                // The log text carries both ids, so the failing component and category pair can be
                // found from the log.
                _logger.LogError(ex, $"GetEquipmentsByComponentCategoryAsync/{componentId}&{categoryId} failed");
                return null;
            }
        }
        /// <summary>
        /// Fetches a component's filter parameters together with their options. Returns null on a
        /// null response or on any exception, including malformed JSON.
        /// </summary>
        public async Task<List<FilterComponentParameter>>
            GetComponentParametersWithOptionsAsync(int componentId)
        {
            try
            {
                var response = await GetAsync($"/components/{componentId}/component-parameters");

                if (response is null) return null;
                var json = await response.Content.ReadAsStringAsync();

                var options = Newtonsoft.Json.JsonConvert.DeserializeObject<List<FilterComponentParameter>>(
                   json, _settings);

                return options;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"GetComponentParametersWithOptionsAsync/{componentId} failed");
                return null;
            }
        }
        /// <summary>
        /// Fetches the component types of one component, with the same null-on-failure contract as
        /// the other list getters.
        /// </summary>
        public async Task<List<ComponentTypeDto>>
            GetComponentTypesByComponentAsync(int componentId)
        {
            try
            {
                var response = await GetAsync($"/components/{componentId}/component-types");

                if (response is null) return null;
                var json = await response.Content.ReadAsStringAsync();

                var componentTypes = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ComponentTypeDto>>(
                   json, _settings);

                return componentTypes;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"GetComponentTypesByComponentAsync/{componentId} failed");
                return null;
            }
        }
        /// <summary>
        /// Fetches a single equipment by id. The body must deserialize to one EquipmentDto object,
        /// not a list.
        /// </summary>
        public async Task<EquipmentDto> GetEquipmentByIdAsync(int equipmentId)
        {
            try
            {
                var response = await GetAsync($"/equipments/{equipmentId}");

                if (response is null) return null;
                var json = await response.Content.ReadAsStringAsync();

                var equipment = Newtonsoft.Json.JsonConvert.DeserializeObject<EquipmentDto>(
                   json, _settings);

                return equipment;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"GetEquipmentByIdAsync/{equipmentId} failed");
                return null;
            }
        }
        /// <summary>
        /// Fetches every IFC parameter in one request. Returns null on a null response or failure.
        /// </summary>
        public async Task<IEnumerable<IfcParameterDto>> GetIfcParametersAsync()
        {
            try
            {
                var response = await GetAsync("/parameters/ifc-all");

                if (response is null) return null;
                var json = await response.Content.ReadAsStringAsync();

                var ifcParameters = Newtonsoft.Json.JsonConvert.DeserializeObject<IEnumerable<IfcParameterDto>>(
                   json, _settings);

                return ifcParameters;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "GetIfcParametersAsync failed");
                return null;
            }
        }
        /// <summary>
        /// Fetches the symbols of one equipment. Returns null on failure.
        /// </summary>
        public async Task<List<SymbolDto>> GetSymbolsByEquipmentIdAsync(int equipmentId)
        {
            try
            {
                var response = await GetAsync($"/equipments/{equipmentId}/symbols");

                if (response is null) return null;
                var json = await response.Content.ReadAsStringAsync();

                var symbols = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SymbolDto>>(
                   json, _settings);

                return symbols;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"GetSymbolsByEquipmentIdAsync/{equipmentId} failed");
                return null;
            }
        }
        /// <summary>
        /// Fetches the configuration of one equipment as an EquipmentDataDto. Returns null on
        /// failure.
        /// </summary>
        public async Task<EquipmentDataDto> GetEquipmentConfigurationByIdAsync(int equipmentId)
        {
            try
            {
                var response = await GetAsync($"/equipments/{equipmentId}/configuration");

                if (response is null) return null;
                var json = await response.Content.ReadAsStringAsync();

                var equipmentData = Newtonsoft.Json.JsonConvert.DeserializeObject<EquipmentDataDto>(
                   json, _settings);

                return equipmentData;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"GetEquipmentConfigurationByIdAsync/{equipmentId} failed");
                return null;
            }
        }

        /// <summary>
        /// Fetches the engine-or-drive parameter rules of one equipment. The mixed-case path
        /// segment is sent unchanged.
        /// </summary>
        public async Task<List<EquipmentEngineOrDriveParametersRuleDto>>
            GetEquipmentEngineOrDriveParametersRulesByIdAsync(int equipmentId)
        {
            try
            {
                var response = await GetAsync($"/equipments/{equipmentId}/equipment-engineOrDrive-parameters-rules");

                if (response is null) return null;
                var json = await response.Content.ReadAsStringAsync();

                var rules = Newtonsoft.Json.JsonConvert.DeserializeObject<List<EquipmentEngineOrDriveParametersRuleDto>>(
                   json, _settings);

                return rules;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"GetEquipmentEngineOrDriveParametersRulesByIdAsync/{equipmentId} failed");
                return null;
            }
        }

        /// <summary>
        /// Produces an ImageSource for an image id and never hands back null. It returns either the
        /// downloaded bytes decoded into a frozen BitmapImage, or the frozen placeholder on every
        /// failure path.
        /// </summary>
        public async Task<ImageSource> GetImageAsync(int imageId)
        {
            // Ids of zero or below are treated as "no image" and return the placeholder without
            // making any request.
            if (imageId <= 0)
            {
                var image = new BitmapImage(NoPhotoUri);
                // Freezing makes the bitmap read-only, so it can be used from threads other than
                // the one that created it.
                image.Freeze();

                return image;
            }
            try
            {
                // Uses the base class's GetWithoutNavigationOnErrorAsync rather than GetAsync. A
                // null response becomes the placeholder.
                var response = await GetWithoutNavigationOnErrorAsync($"/{ImageUrl}/{imageId}");

                if (response is null)
                {
                    var image = new BitmapImage(NoPhotoUri);
                    image.Freeze();

                    return image;
                }

                // ConfigureAwait(false) lets the rest of the method continue on a thread-pool
                // thread, which is why the bitmap built below is frozen before it is returned.
                var bytes = await response.Content.ReadAsByteArrayAsync()
                    .ConfigureAwait(false);

                using (var ms = new MemoryStream(bytes))
                {
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.StreamSource = ms;
                    // OnLoad reads the whole stream during EndInit, so the bitmap keeps its pixels
                    // after the using block disposes the MemoryStream.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.EndInit();
                    bitmap.Freeze();

                    return bitmap;
                }
            }
            catch
            {
                // Any failure, including bytes that cannot be decoded as an image, falls back to
                // the placeholder. Nothing is logged on this path.
                var image = new BitmapImage(NoPhotoUri);
                image.Freeze();

                return image;
            }
        }
        /// <summary>
        /// Returns the ids of the images attached to one equipment, which can be passed to
        /// GetImageAsync. Returns null on failure.
        /// </summary>
        public async Task<List<int>> GetImageIdsByEquipmentId(int equipmentId)
        {
            try
            {
                var response = await GetAsync($"/equipments/{equipmentId}/imageIds");

                if (response is null) return null;
                var json = await response.Content.ReadAsStringAsync();

                var imageIds = Newtonsoft.Json.JsonConvert.DeserializeObject<List<int>>(
                   json, _settings);

                return imageIds;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"GetImageIdsByEquipmentId/{equipmentId} failed");
                return null;
            }
        }
        /// <summary>
        /// Posts the calculation request and hands back the raw response body as a string, without
        /// deserializing it. Returns null on a null response or an exception.
        /// </summary>
        public async Task<string> СhannelСalculation(ChannelCalculationRequest calculationRequest)
        {
            try
            {
                var response = await PostAsync($"/channel-calculation", calculationRequest);

                if (response is null) return null;
                var jsonString = await response.Content.ReadAsStringAsync();

                return jsonString;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"СhannelСalculation failed");
                return null;
            }
        }
        /// <summary>
        /// Downloads a family file by id and saves it under the given name in the Temp folder from
        /// GetSystemTempPath. Returns the full saved path, or an empty string on a null response or
        /// any failure.
        /// </summary>
        public async Task<string> GetFamilyFileAsync(int id, string name)
        {
            // The stopwatch is stopped right after the response, so a failure later, while
            // writing, still logs only the request time.
            Stopwatch sw = Stopwatch.StartNew();

            try
            {
                var response = await GetAsync($"/{FamilyUrl}/{id}");
                sw.Stop();

                if (response is null) return string.Empty;

                var bytes = await response.Content.ReadAsByteArrayAsync()
                    .ConfigureAwait(false);

                string tempDirectoryPath = GetSystemTempPath();

                var invalidChars = Path.GetInvalidFileNameChars().ToHashSet();
                // Each character that is invalid in a file name, or is a control character below
                // 32, becomes an underscore. Example: "Pump:A/1.rfa" becomes "Pump_A_1.rfa". A
                // null name throws here and ends in the catch, which returns an empty string.
                string safeName = new string(name.Select(c =>
                    invalidChars.Contains(c) || c < 32 ? '_' : c)
                   .ToArray());

                string tempFilePath = Path.Combine(tempDirectoryPath, safeName);

                // WriteAllBytes replaces any existing file of the same name, so a repeated
                // download of one family overwrites the earlier copy.
                File.WriteAllBytes(tempFilePath, bytes);

                return tempFilePath;
            }
            catch (Exception ex)
            {
                sw.Stop();
                _logger.LogError(ex, $"GetFamilyFileAsync failed after {sw.ElapsedMilliseconds} ms, error: {ex.Message}");
                return string.Empty;
            }
        }
        private static string GetDownloadFilePath(string folder, string fileName)
        {
            if (fileName is null)
                throw new ArgumentNullException(nameof(fileName));

            string name = Path.GetFileName(fileName);

            if (string.IsNullOrWhiteSpace(name) || name == "." || name == "..")
                throw new InvalidDataException("Invalid file name in server response.");

            return Path.Combine(folder, name);
        }
        /// <summary>
        /// Returns the Temp subfolder of the user's local application data folder. The folder is
        /// not created here.
        /// </summary>
        private static string GetSystemTempPath()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Temp");
        }
        /// <summary>
        /// Fetches the family records of one equipment. Returns null on failure.
        /// </summary>
        public async Task<List<FamilyDto>> GetFamiliesByEquipmentIdAsync(int equipmentId)
        {
            try
            {
                var response = await GetAsync($"/equipments/{equipmentId}/families");

                if (response is null) return null;
                var json = await response.Content.ReadAsStringAsync();

                var families = Newtonsoft.Json.JsonConvert.DeserializeObject<List<FamilyDto>>(
                   json, _settings);

                return families;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"GetFamiliesByEquipmentIdAsync/{equipmentId} failed");
                return null;
            }
        }
        /// <summary>
        /// Returns the path of Фоп.txt inside the configured client base folder, creating that
        /// folder when it is missing. The file itself is neither checked nor created. Any
        /// exception, for example from a null or invalid folder path, yields an empty string.
        /// </summary>
        public string GetFopFile()
        {
            try
            {
                var clientDir = _config.ClientBaseFolder;

                if (!Directory.Exists(clientDir))
                    Directory.CreateDirectory(clientDir);

                var fopFile = Path.Combine(clientDir, "Фоп.txt");

                return fopFile;
            }
            catch
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Asks for the current version number of the client's Фоп file, with the client name in
        /// the path. Example: ClientName "abc" requests /fop/abc-version, and a body of "7" returns
        /// 7. Zero is returned on a null response and on any exception, so 0 also stands for
        /// "unknown".
        /// </summary>
        public async Task<int> GetActualFopVersion()
        {
            try
            {
                var response = await GetAsync($"/fop/" + _config.ClientName + "-version");

                if (response is null) return 0;

                var json = await response.Content.ReadAsStringAsync();

                var version = Newtonsoft.Json.JsonConvert.DeserializeObject<int>(
                    json, _settings);
                return version;
            }
            catch { return 0; }
        }
        /// <summary>
        /// Downloads the client's Фоп file into path as Фоп.txt, replacing any existing file. A
        /// null response returns without writing, and other failures are only logged.
        /// </summary>
        public async Task DownloadActualFopFile(string path)
        {
            Stopwatch sw = Stopwatch.StartNew();
            _logger.LogInfo($"Started Request: DownloadActualFopFile");

            try
            {
                var response = await GetAsync($"/fop/" + _config.ClientName + "-file");

                if (response is null) return;

                // Timing is logged once the response arrives and the stopwatch is then reset. As a
                // result, the catch below reports 0 ms for errors raised while writing the file.
                sw.Stop();
                _logger.LogInfo($"DownloadActualFopFile: received response in {sw.ElapsedMilliseconds} ms");
                sw.Reset();

                await Task.Delay(2000);

                string filePath = Path.Combine(path, "Фоп.txt");

                // FileMode.Create truncates an existing file. The body is streamed straight from
                // the response content into it, whatever the status code.
                using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    await response.Content.CopyToAsync(fs);
                }
                _logger.LogInfo($"DownloadActualFopFile successful, saved in {filePath}");

            }
            catch (Exception ex)
            {
                sw.Stop();
                _logger.LogError(ex, $"DownloadActualFopFile failed after {sw.ElapsedMilliseconds} ms, error: {ex.Message}");
            }
        }
        /// <summary>
        /// Fetches the parameter mapping JSON and writes it to path only when that file is missing
        /// or empty. An existing non-empty file is kept as it is, and no request is made.
        /// </summary>
        public async Task GetParametersMappingFile(string path)
        {
            try
            {
                if (File.Exists(path) && new FileInfo(path).Length > 0) return;

                Stopwatch sw = Stopwatch.StartNew();
                _logger.LogInfo($"Started Request: GetParametersMappingFile");

                string json = string.Empty;

                try
                {
                    var response = await GetAsync($"/parameters/mapping");

                    // Unlike most getters here, this one also rejects a non-success status, so an
                    // error body never becomes the mapping file.
                    if (response is null || !response.IsSuccessStatusCode) return;

                    json = await response.Content.ReadAsStringAsync();

                    sw.Stop();
                    _logger.LogInfo($"GetParametersMappingFile: received response in {sw.ElapsedMilliseconds} ms");

                    File.WriteAllText(path, json);
                    _logger.LogInfo($"GetParametersMappingFile successful, saved in {path}");
                }
                catch (Exception ex)
                {
                    sw.Stop();
                    _logger.LogError(ex, $"GetParametersMappingFile failed after {sw.ElapsedMilliseconds} ms, error: {ex.Message}");
                }
            }
            catch (Exception ex)
            {
                // The outer catch covers the existence and length checks, which run before the
                // inner try.
                _logger.LogError(ex, $"Error creating settings file: {ex.Message}");
            }
        }
        /// <summary>
        /// Returns the plugin version text for the configured client, trying the pre-release
        /// endpoint first when a preview token exists, with the same null-or-401 fallback as
        /// GetEquipmentsAsync. The body is returned raw. Failures yield an empty string and are not
        /// logged.
        /// </summary>
        public async Task<string> GetActualPluginVersion()
        {
            try
            {
                string previewToken = await PreviewTokenHelper.TryReadPreviewTokenAsync();
                HttpResponseMessage response = null;

                string testUrl = $"/plugin/pre-release-{_config.ClientName}-version";
                string releaseUrl = $"/plugin/{_config.ClientName}-version";

                if (!string.IsNullOrEmpty(previewToken))
                {
                    _client.DefaultRequestHeaders.Add(AuthHeaderName, "Bearer " + previewToken);

                    response = await GetAsync(testUrl);

                    _client.DefaultRequestHeaders.Remove(AuthHeaderName);
                }

                if (response is null || response.StatusCode == HttpStatusCode.Unauthorized)
                    response = await GetAsync(releaseUrl);

                if (response is null)
                    return string.Empty;

                var json = await response.Content.ReadAsStringAsync();

                return json;
            }
            catch
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Downloads the plugin package through the preview-then-release flow and saves it into
        /// path under the name from the response's Content-Disposition header. Returns the saved
        /// path, or an empty string on failure.
        /// </summary>
        public async Task<string> DownloadActualPluginFile(string path)
        {
            Stopwatch sw = Stopwatch.StartNew();
            _logger.LogInfo($"Request: DownloadActualPluginFile");

            try
            {
                string previewToken = await PreviewTokenHelper.TryReadPreviewTokenAsync();
                HttpResponseMessage response = null;

                string testUrl = $"/plugin/pre-release-{_config.ClientName}-file";
                string releaseUrl = $"/plugin/{_config.ClientName}-file";

                if (!string.IsNullOrEmpty(previewToken))
                {
                    _client.DefaultRequestHeaders.Add(AuthHeaderName, "Bearer " + previewToken);

                    response = await GetAsync(testUrl);

                    _client.DefaultRequestHeaders.Remove(AuthHeaderName);
                }

                if (response is null || response.StatusCode == HttpStatusCode.Unauthorized)
                    response = await GetAsync(releaseUrl);

                // The stopwatch stops only after the fallback, so the logged time covers the
                // preview attempt and the release request together.
                sw.Stop();
                _logger.LogInfo($"DownloadActualPluginFile: received response in {sw.ElapsedMilliseconds} ms");

                if (response is null) return string.Empty;

                // A response without a Content-Disposition header leaves ContentDisposition null,
                // which throws here. The catch logs it and returns an empty string.
                string filename = response.Content.Headers.ContentDisposition.FileName;

                // The header's file name passes through GetDownloadFilePath, which drops any
                // directory part before combining it with path.
                string filePath = GetDownloadFilePath(path, filename);

                using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    await response.Content.CopyToAsync(fs);
                }
                _logger.LogInfo($"DownloadActualPluginFile successful, saved in {filePath}");
                return filePath;
            }
            catch (Exception ex)
            {
                sw.Stop();
                _logger.LogError(ex, $"DownloadActualPluginFile failed after {sw.ElapsedMilliseconds} ms, error: {ex.Message}");
                return string.Empty;
            }
        }
        /// <summary>
        /// Fetches the parameter options defined by relations. Returns null on failure.
        /// </summary>
        public async Task<List<ParameterOptionDto>> GetParametersByRelations()
        {
            try
            {
                var response = await GetAsync($"/relations/parameters");

                if (response is null) return null;
                var json = await response.Content.ReadAsStringAsync();

                var parameters = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ParameterOptionDto>>(
                   json, _settings);

                return parameters;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"GetParametersByRelations failed");
                return null;
            }
        }
        /// <summary>
        /// Posts the equipment id and parameter names and returns the server's parameter list. A
        /// null response throws at the Content access and ends in the catch, which logs and returns
        /// null like the other failures.
        /// </summary>
        public async Task<List<ParameterDto>> CheckParameters(int equipmentId,
            IEnumerable<string> parametersNames)
        {
            try
            {
                var response = await PostAsync($"/check-parameters",
                    new CheckParametersRequest(equipmentId, parametersNames));

                var json = await response.Content.ReadAsStringAsync();

                var parameters = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ParameterDto>>(
                   json, _settings);

                return parameters;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"CheckParameters failed");
                return null;
            }
        }

        /// <summary>
        /// Posts project info for an equipment only when no preview token is present, so nothing is
        /// sent during preview sessions. The body is an anonymous object with equipmentId, count
        /// and projectInfo. The response is ignored and exceptions are only logged.
        /// </summary>
        public async Task IncreaseProjectInfo(int equipmentId, int count, ProjectInfoDto projectInfo)
        {
            try
            {
                string previewToken = await PreviewTokenHelper.TryReadPreviewTokenAsync();

                if(string.IsNullOrEmpty(previewToken))
                {
                    await PostAsync($"/increase-project-info", 
                        new { equipmentId, count, projectInfo });
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "IncreaseProjectInfo failed");
            }
        }
        /// <summary>
        /// Same rule for the download counter: it is posted only without a preview token, the
        /// response is ignored, and errors are logged.
        /// </summary>
        public async Task IncreaseEquipmentDownloadStatistic(int equipmentId, int count)
        {
            try
            {
                string previewToken = await PreviewTokenHelper.TryReadPreviewTokenAsync();

                if (string.IsNullOrEmpty(previewToken))
                {
                    await PostAsync($"/increase-download-statistic",
                        new { equipmentId, count });
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "IncreaseEquipmentDownloadStatistic failed");
            }
        }

        public async Task<bool> GetVerifyForMark(string component, string mark)
        {
            return true;
        }
        /// <summary>
        /// Posts one mark for parsing and returns the result as a MarkVerifyResult. Returns null on
        /// a null response or failure.
        /// </summary>
        public async Task<MarkVerifyResult> MarkParsing(MarkParsingRequest request)
        {
            try
            {
                var response = await PostAsync($"/mark-parsing", request);

                if (response is null) return null;
                var json = await response.Content.ReadAsStringAsync();

                var result = Newtonsoft.Json.JsonConvert.DeserializeObject<MarkVerifyResult>(
                   json, _settings);

                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"MarkParsing failed");
                return null;
            }
        }
        /// <summary>
        /// Batch form of MarkParsing: the whole request list goes in one POST, and the reply must
        /// deserialize to a JSON array of results.
        /// </summary>
        public async Task<List<MarkVerifyResult>> MarkArrayParsing(List<MarkParsingRequest> requests)
        {
            try
            {
                var response = await PostAsync($"/mark-array-parsing", requests);

                if (response is null) return null;
                var json = await response.Content.ReadAsStringAsync();

                var results = Newtonsoft.Json.JsonConvert.DeserializeObject<List<MarkVerifyResult>>(
                   json, _settings);

                return results;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"MarkArrayParsing failed");
                return null;
            }
        }

        /// <summary>
        /// Downloads the user manual into the Downloads folder of the user profile, then opens it
        /// with the program the shell associates with its file type.
        /// </summary>
        public async Task DownloadUserManual()
        {
            var sw = Stopwatch.StartNew();
            _logger.LogInfo($"Request: DownloadUserManual");

            try
            {
                var response = await GetAsync($"/user-manual");
                sw.Stop();

                _logger.LogInfo($"DownloadUserManual: received response in {sw.ElapsedMilliseconds} ms");

                // A null or non-success response shows an error message box to the user and
                // returns without touching the disk.
                if (response is null || !response.IsSuccessStatusCode)
                {
                    System.Windows.MessageBox.Show("Ошибка получения файла.", "Ошибка",
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    return;
                }

                string downloadsPath = Path.Combine(
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "Downloads");

                // FileNameStar is the filename* parameter of Content-Disposition. When it is
                // absent it is null, and GetDownloadFilePath throws ArgumentNullException, which
                // ends in the catch.
                var fileName = response.Content.Headers.ContentDisposition.FileNameStar;
                var filePath = GetDownloadFilePath(downloadsPath, fileName);

                // An older copy with the same name is deleted before the new one is written.
                if (File.Exists(filePath))
                    File.Delete(filePath);
                
                using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    await response.Content.CopyToAsync(fs);
                }

                // With UseShellExecute set to true, Process.Start opens the document with its
                // associated program rather than launching it as an executable.
                var psi = new ProcessStartInfo()
                {
                    FileName = filePath,
                    UseShellExecute = true
                };
                Process.Start(psi);

                _logger.LogInfo($"UserManual opened from {filePath}");
            }
            catch (Exception ex)
            {
                // The stopwatch was already stopped after the response, so errors raised while
                // saving or opening the file log only the request time.
                sw.Stop();
                _logger.LogError(ex, $"DownloadUserManual failed after {sw.ElapsedMilliseconds} ms, error: {ex.Message}");
            }
        }
    }
}
