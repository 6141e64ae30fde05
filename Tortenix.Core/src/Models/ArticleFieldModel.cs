/*
 * Describes one article field: its column index, table field name, label, content and whether it
 * can be edited.
 */
namespace Tortenix.Core.Models
{
    public class ArticleFieldModel
    {
        public int ColIndex { get; set; }
        public string TableField { get; set; }
        public bool Editable { get; set; }
        public string Label { get; set; }
        public string Content { get; set; }
    }
}
