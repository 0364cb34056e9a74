using System;

namespace RevitPluginCore.Infrastructure.Handlers
{
    /// <summary>
    /// Адреса ресурсов сборок (pack URI)
    /// </summary>
    public static class ResourceUriHelper
    {
        /// <summary>
        /// Например, ("/Img/noPhoto.png", "RevitPluginCore") даёт
        /// pack://application:,,,/RevitPluginCore;component/Img/noPhoto.png
        /// </summary>
        public static Uri GetResourceUri(string path, string assemblyName)
        {
            // Схему pack регистрирует WPF при запуске приложения; внутри Revit до этого она может быть неизвестна.
            if (!UriParser.IsKnownScheme("pack"))
                UriParser.Register(new GenericUriParser(GenericUriParserOptions.GenericAuthority), "pack", -1);

            return new Uri($"pack://application:,,,/{assemblyName};component{path}", UriKind.Absolute);
        }
    }
}
