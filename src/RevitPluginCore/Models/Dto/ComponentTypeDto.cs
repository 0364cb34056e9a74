using RevitPluginCore.Models.Common;

namespace RevitPluginCore.Models.Dto
{
    public class ComponentTypeDto : BaseModel
    {
        /// <summary>
        /// ID модели из базы данных
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Название модели
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Starts enabled; filters can switch it off to grey out a component type.
        /// </summary>
        private bool _isEnabled = true;
        /// <summary>
        /// Параметр является доступным (активным)
        /// </summary>
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    OnPropertyChanged(nameof(IsEnabled));
                }
            }
        }


        public ComponentTypeDto()
        {
        }
    }
}
