/*
 * Describes a catalog equipment item read from JSON, plus a copy constructor that builds a display
 * instance. The copy takes each plain field from the source and then starts an image load without
 * waiting for it. When the load finishes, setting Image raises PropertyChanged through
 * SetProperty, so bound views show the picture once it arrives.
 */
using System;
using RevitPluginCore.Infrastructure.Extensions;
using RevitPluginCore.Models.Common;
using RevitPluginCore.Services.Http.Interfaces;
using RevitPluginCore.Services.WPF.Interfaces;

namespace RevitPluginCore.Models.Dto
{
    /// <summary>
    /// Модель оборудования каталога
    /// </summary>
    public class EquipmentDto : BaseModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        public int CategoryId { get; set; }
        public string CategoryName { get; set; }
        public int CategoryPriority { get; set; }

        public int ComponentId { get; set; }
        public string ComponentName { get; set; }
        public string ComponentDescription { get; set; }
        public string ComponentTypeName { get; set; }

        public string IfcClassName { get; set; }
        public string IfcTypeName { get; set; }

        /// <summary>
        /// ID изображения (0 — нет изображения)
        /// </summary>
        public int ImageId { get; set; }

        private object _image;
        /// <summary>
        /// Изображение (ImageSource); загружается копирующим конструктором через кэш.
        /// Тип object, чтобы чтение JSON не требовало сборок WPF.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public object Image
        {
            get => _image;
            set => SetProperty(ref _image, value);
        }

        /// <summary>
        /// The parameterless constructor leaves Image null and loads nothing; this is the
        /// constructor JSON deserialization uses.
        /// </summary>
        public EquipmentDto()
        {
        }

        /// <summary>
        /// Копия оборудования с изображением, загружаемым из кэша
        /// </summary>
        public EquipmentDto(EquipmentDto source, IImageCacheService imageCacheService, ILogService logService)
        {
            Id = source.Id;
            Name = source.Name;
            Description = source.Description;
            CategoryId = source.CategoryId;
            CategoryName = source.CategoryName;
            CategoryPriority = source.CategoryPriority;
            ComponentId = source.ComponentId;
            ComponentName = source.ComponentName;
            ComponentDescription = source.ComponentDescription;
            ComponentTypeName = source.ComponentTypeName;
            IfcClassName = source.IfcClassName;
            IfcTypeName = source.IfcTypeName;
            ImageId = source.ImageId;

            // The call is not awaited, so the constructor returns before the image is loaded;
            // Image stays null until the cache answers.
            LoadImage(imageCacheService, logService);
        }

        /// <summary>
        /// Because the method is async void, this try/catch is the only place where a failed load
        /// is handled. Without it, the exception would escape to the synchronization context
        /// instead of being logged as a warning.
        /// </summary>
        private async void LoadImage(IImageCacheService imageCacheService, ILogService logService)
        {
            try
            {
                Image = await imageCacheService.GetImageAsync(ImageId);
            }
            catch (Exception ex)
            {
                logService.LogWarning(ex, $"Не удалось загрузить изображение {ImageId}");
            }
        }
    }
}
