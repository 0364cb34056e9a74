using Autodesk.Revit.UI;
using RevitPluginCore.Models;
using RevitPluginCore.Services.Revit.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RevitPluginCore.Services.Revit
{
    /// <summary>
    /// Обработчик внешнего события: загружает сборки типоразмеров в проект в контексте Revit API.
    /// </summary>
    public class LoadSymbolsEventHandler : IExternalEventHandler
    {
        private readonly IRevitDataLoadingService _revitDataLoadingService;

        private int _equipmentId;
        private object _payload;
        private Action<ResultsOfLoading> _onComplete;
        private Action<Exception> _onError;

        public LoadSymbolsEventHandler(IRevitDataLoadingService revitDataLoadingService)
        {
            _revitDataLoadingService = revitDataLoadingService;
        }

        /// <summary>
        /// Задаёт данные для следующего запуска; payload - одна сборка или их набор.
        /// </summary>
        public void Configure(int equipmentId, object payload, Action<ResultsOfLoading> onComplete, Action<Exception> onError)
        {
            _equipmentId = equipmentId;
            _payload = payload;
            _onComplete = onComplete;
            _onError = onError;
        }

        public void Execute(UIApplication app)
        {
            try
            {
                var builds = _payload is IEnumerable<CompleteSymbolBuild> list
                    ? list.ToList()
                    : new List<CompleteSymbolBuild> { (CompleteSymbolBuild)_payload };

                var result = _revitDataLoadingService.LoadAndModifyFamilyAsync(_equipmentId, builds);
                _onComplete?.Invoke(result);
            }
            catch (Exception ex)
            {
                _onError?.Invoke(ex);
            }
        }

        public string GetName() => nameof(LoadSymbolsEventHandler);
    }
}
