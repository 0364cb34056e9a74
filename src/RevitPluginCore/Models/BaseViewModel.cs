/*
 * Base for view models; adds nothing to BaseModel and only marks the type as an IViewModel.
 */
using RevitPluginCore.Interfaces;
using RevitPluginCore.Models.Common;

namespace RevitPluginCore.Models
{
    public class BaseViewModel : BaseModel, IViewModel
    {
        /// <summary>
        /// Конструктор класса
        /// </summary>
        public BaseViewModel() { }
    }
}
