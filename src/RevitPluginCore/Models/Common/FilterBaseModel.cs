using System;
using System.Windows.Input;
using RevitPluginCore.Commands;

namespace RevitPluginCore.Models.Common
{
    /// <summary>
    /// Базовая модель фильтра: видимость, ошибка проверки, события изменения и сброса
    /// </summary>
    public abstract class FilterBaseModel : BaseModel
    {
        /// <summary>
        /// Выбор в фильтре изменился
        /// </summary>
        public event Action<FilterBaseModel> FilterChanged;

        /// <summary>
        /// Фильтр сброшен пользователем
        /// </summary>
        public event Action<FilterBaseModel> ResetRequested;

        /// <summary>
        /// Сброс фильтра из интерфейса
        /// </summary>
        public ICommand ResetCommand { get; }

        private bool _isVisible = true;
        /// <summary>
        /// Видимость фильтра
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        private bool _hasValidationError;
        public bool HasValidationError
        {
            get => _hasValidationError;
            set => SetProperty(ref _hasValidationError, value);
        }

        private string _validationErrorMessage = string.Empty;
        public string ValidationErrorMessage
        {
            get => _validationErrorMessage;
            set => SetProperty(ref _validationErrorMessage, value);
        }

        protected FilterBaseModel()
        {
            ResetCommand = new RelayCommand(_ => ResetCore());
        }

        /// <summary>
        /// Сбрасывает выбранное значение
        /// </summary>
        public abstract void ResetCore();

        protected void RaiseFilterChanged() => FilterChanged?.Invoke(this);

        protected void RaiseResetRequested() => ResetRequested?.Invoke(this);
    }
}
