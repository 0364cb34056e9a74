namespace RevitPluginCore.Infrastructure
{
    /// <summary>
    /// Настройки надстройки клиента
    /// </summary>
    public interface IAddonConfig
    {
        /// <summary>
        /// Адрес сервера каталога
        /// </summary>
        string ServerAddress { get; }

        /// <summary>
        /// Имя клиента в запросах к серверу (например, "symerel")
        /// </summary>
        string ClientName { get; }

        /// <summary>
        /// Владелец оформления ("Symerel" или "Callemex")
        /// </summary>
        string ClientOwner { get; }

        /// <summary>
        /// Папка клиента для ФОП и файла сопоставлений
        /// </summary>
        string ClientBaseFolder { get; }

        string PluginUserGuid { get; }

        /// <summary>
        /// Версия надстройки
        /// </summary>
        string Version { get; }
    }
}
