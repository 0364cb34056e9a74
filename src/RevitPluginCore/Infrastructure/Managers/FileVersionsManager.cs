using Autodesk.Revit.UI;
using RevitPluginCore.Infrastructure.Extensions;
using RevitPluginCore.Services.Http.Interfaces;
using RevitPluginCore.Services.WPF.Interfaces;
using System;
using System.IO;
using System.Threading.Tasks;

namespace RevitPluginCore.Infrastructure.Managers
{
    /// <summary>
    /// Сверяет версии файла общих параметров (ФОП) и плагина с версиями на сервере.
    /// </summary>
    public static class FileVersionsManager
    {
        /// <summary>
        /// Версия скачанного ФОП хранится рядом с ним в папке клиента.
        /// </summary>
        private const string FopVersionFileName = "FopVersion.txt";

        /// <summary>
        /// Скачивает ФОП в папку клиента, если его там нет или на сервере он новее.
        /// </summary>
        /// <returns>true, если в папке клиента лежит актуальный ФОП.</returns>
        public static async Task<bool> CheckFopVersion(IHttpProvider httpProvider, IAddonConfig config, ILogService logger)
        {
            try
            {
                string fopPath = httpProvider.GetFopFile();
                string versionPath = Path.Combine(config.ClientBaseFolder, FopVersionFileName);

                int.TryParse(File.Exists(versionPath) ? File.ReadAllText(versionPath).Trim() : null, out int localVersion);
                int actualVersion = await httpProvider.GetActualFopVersion();

                if (actualVersion > 0 && (actualVersion > localVersion || !File.Exists(fopPath)))
                {
                    logger.LogInfo($"FOP version {localVersion} => {actualVersion}");
                    await httpProvider.DownloadActualFopFile(config.ClientBaseFolder);

                    if (File.Exists(fopPath))
                    {
                        File.WriteAllText(versionPath, actualVersion.ToString());
                        localVersion = actualVersion;
                    }
                }

                // Without an answer from the server (version 0) the FOP already in place is kept.
                return File.Exists(fopPath) && localVersion >= actualVersion;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "CheckFopVersion failed");
                return false;
            }
        }

        /// <summary>
        /// Если на сервере плагин новее, скачивает его в папку загрузок и сообщает пользователю, где файл.
        /// </summary>
        public static async Task CheckPluginVersion(IHttpProvider httpProvider, string version)
        {
            string actual = (await httpProvider.GetActualPluginVersion())?.Trim().Trim('"');

            if (!Version.TryParse(actual, out var actualVersion) || !Version.TryParse(version, out var currentVersion)
                || actualVersion <= currentVersion)
                return;

            string downloadsPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            Directory.CreateDirectory(downloadsPath);

            string filePath = await httpProvider.DownloadActualPluginFile(downloadsPath);

            if (!string.IsNullOrEmpty(filePath))
                TaskDialog.Show("Обновление плагина",
                    $"Доступна новая версия плагина {actualVersion} (установлена {currentVersion}).\nФайл сохранён: {filePath}");
        }
    }
}
