using Autodesk.Revit.DB;
using RevitPluginCore.Models.Dto;

namespace RevitPluginCore.Services.Revit.Extensions
{
    /// <summary>
    /// Чтение сведений о проекте Revit для отправки на сервер.
    /// </summary>
    internal static class ProjectInfoReader
    {
        /// <summary>
        /// Собирает сведения о проекте и документе; для отсутствующего документа возвращает null.
        /// </summary>
        public static ProjectInfoDto GetAllProjectInformation(Document document)
        {
            if (document == null)
                return null;

            ProjectInfo info = document.ProjectInformation;

            return new ProjectInfoDto
            {
                ProjectName = info?.Name,
                ProjectNumber = info?.Number,
                ClientName = info?.ClientName,
                Address = info?.Address,
                BuildingName = info?.BuildingName,
                Author = info?.Author,
                OrganizationName = info?.OrganizationName,
                DocumentTitle = document.Title,
                DocumentPath = document.PathName
            };
        }
    }
}
