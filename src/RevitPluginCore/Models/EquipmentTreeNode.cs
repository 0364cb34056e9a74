using RevitPluginCore.Models.Common;
using System.Collections.Generic;

namespace RevitPluginCore.Models
{
    /// <summary>
    /// Модель узла дерева оборудования для TreeView
    /// </summary>
    internal class EquipmentTreeNode: BaseModel
    {
        // ===== ИДЕНТИФИКАЦИЯ =====
        /// <summary>
        /// ID узла из базы данных
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// ID родительского узла (-1 если корневой)
        /// </summary>
        public int ParentId { get; set; }

        /// <summary>
        /// Родительский узел (для навигации вверх по дереву)
        /// </summary>
        public EquipmentTreeNode Parent { get; set; }

        // ===== ОТОБРАЖЕНИЕ =====
        /// <summary>
        /// Название узла (отображается в дереве)
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Дочерние узлы (для построения полного дерева в памяти)
        /// </summary>
        public List<EquipmentTreeNode> Children { get; set; } = new List<EquipmentTreeNode>();
        /// <summary>
        /// Tag and ToolTip are plain properties with no change notification, so edits after binding
        /// will not refresh the UI.
        /// </summary>
        public string Tag { get; set; }

        private bool _isHighlighted;
        public bool IsHighlighted
        {
            get => _isHighlighted;
            set
            {
                // Notifies only on a real change, so setting the same value again does not redraw
                // the tree.
                if (_isHighlighted != value)
                {
                    _isHighlighted = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Описание для ToolTip
        /// </summary>
        public string ToolTip { get; set; }
    }
}
