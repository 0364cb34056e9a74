namespace RevitPluginCore.Models.Dto
{
    /// <summary>
    /// Сведения о проекте, в который загружено оборудование
    /// </summary>
    public class ProjectInfoDto
    {
        public string ProjectName { get; set; }
        public string ProjectNumber { get; set; }
        public string ClientName { get; set; }
        public string Address { get; set; }
        public string BuildingName { get; set; }
        public string Author { get; set; }
        public string OrganizationName { get; set; }
        public string DocumentTitle { get; set; }
        public string DocumentPath { get; set; }

        /// <summary>
        /// Пользователь плагина и его компьютер
        /// </summary>
        public string UserGuid { get; set; }
        public string SystemInfo { get; set; }
    }
}
