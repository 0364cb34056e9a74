using System;
using System.IO;
using System.Threading.Tasks;

namespace RevitPluginCore.Services.Http
{
    /// <summary>
    /// Хелпер для чтения preview-токена из файла
    /// </summary>
    internal static class PreviewTokenHelper
    {
        /// <summary>
        /// Looked up in the user's Personal (Documents) folder.
        /// </summary>
        private static readonly string TokenFileName = "preview.token";

        /// <summary>
        /// Прочитать preview-токен из текстового файла
        /// </summary>
        public static Task<string> TryReadPreviewTokenAsync()
        {
            // The work is synchronous; the Task wrapper only fits async callers.
            string dir = Environment.GetFolderPath(
                Environment.SpecialFolder.Personal);

            string tokenPath = Path.Combine(dir, TokenFileName);

            // A missing file is not an error; the caller gets null and decides what to do without
            // a token.
            if (!File.Exists(tokenPath))
                return Task.FromResult<string>(null);

            // Any read failure, such as a locked file or denied access, yields null instead of
            // throwing.
            try
            {
                string token = File.ReadAllText(tokenPath);
                token = token.Trim(); // Удаляем пробелы и переносы строк по краям

                // Если токена нет или он не похож на JWT - null
                if (string.IsNullOrEmpty(token) || token.Split('.').Length != 3)
                {
                    return Task.FromResult<string>(null);
                }


                return Task.FromResult(token);
            }
            catch
            {
                return Task.FromResult<string>(null);
            }
        }
    }
}
