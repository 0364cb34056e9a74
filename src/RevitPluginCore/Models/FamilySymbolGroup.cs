/*
 * Groups complete symbol builds under one family file id and name. The properties are read-only,
 * but the list passed in is kept by reference.
 */
using System.Collections.Generic;

namespace RevitPluginCore.Models
{
    /// <summary>
    /// Вспомогательный класс для группировки по семейству
    /// </summary>
    internal class FamilySymbolGroup
    {
        public int FamilyFileId { get; }
        public string FamilyFileName { get; }
        public List<CompleteSymbolBuild> Symbols { get; }

        public FamilySymbolGroup(int familyFileId, string familyFileName, List<CompleteSymbolBuild> symbols)
        {
            FamilyFileId = familyFileId;
            FamilyFileName = familyFileName;
            Symbols = symbols;
        }
    }
}
