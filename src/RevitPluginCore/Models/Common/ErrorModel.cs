namespace RevitPluginCore.Models.Common
{
    /// <summary>
    /// Описание ошибки запроса для страницы ошибки
    /// </summary>
    public class ErrorModel
    {
        /// <summary>
        /// Код ответа сервера (пусто, если ответа нет)
        /// </summary>
        public string StatusCode { get; set; }

        /// <summary>
        /// Текст ошибки
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Адрес запроса
        /// </summary>
        public string RequestUri { get; set; }
    }
}
