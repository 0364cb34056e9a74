/*
 * Bundles four services for parameter values, filtering, compatible elements and resolved
 * equipment parameters into one object, so consumers can take a single dependency. It only holds
 * what the container injects and does no work itself.
 */
using EquipmentSelectionCore.Services.Filter.Interfaces;
using EquipmentSelectionCore.Services;
using RevitPluginCore.Interfaces;

namespace EquipmentSelectionCore.Services
{
    /// <summary>
    /// Registered as transient over singleton dependencies, so every instance in one container
    /// exposes the same shared services.
    /// </summary>
    internal class EquipmentDataService : IEquipmentDataService
    {
        /// <summary>
        /// The parameter markBuilder becomes MarkService and filterBuilder becomes FilterService.
        /// </summary>
        public EquipmentDataService(IGeneralParameterValueBuilderService markBuilder, IFilterService filterBuilder, ICompatibleElementService compatibleService, IResolvedEquipmentParameterService resolvedService)
        {
            this.MarkService = markBuilder;
            this.FilterService = filterBuilder;
            this.CompatibleService = compatibleService;
            this.ResolvedService = resolvedService;
        }

        public IGeneralParameterValueBuilderService MarkService { get; }

        public IFilterService FilterService { get; }

        public ICompatibleElementService CompatibleService { get; }

        public IResolvedEquipmentParameterService ResolvedService { get; }
    }
}
