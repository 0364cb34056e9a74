using EquipmentSelectionCore.Services.Filter.Interfaces;
using RevitPluginCore.Interfaces;

namespace EquipmentSelectionCore.Services
{
    /// <summary>
    /// Набор сервисов подбора оборудования: маркировка, фильтры, совместимость, итоговые параметры
    /// </summary>
    public interface IEquipmentDataService
    {
        IGeneralParameterValueBuilderService MarkService { get; }
        IFilterService FilterService { get; }
        ICompatibleElementService CompatibleService { get; }
        IResolvedEquipmentParameterService ResolvedService { get; }
    }
}
