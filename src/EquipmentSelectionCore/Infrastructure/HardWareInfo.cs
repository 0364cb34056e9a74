using System;

namespace EquipmentSelectionCore.Infrastructure
{
    /// <summary>
    /// Сведения о компьютере пользователя для статистики проекта
    /// </summary>
    internal static class HardWareInfo
    {
        public static string Get()
        {
            return $"ОС: {Environment.OSVersion}; 64 бит: {Environment.Is64BitOperatingSystem}; " +
                   $"процессоров: {Environment.ProcessorCount}; .NET: {Environment.Version}";
        }
    }
}
