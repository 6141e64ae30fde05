/*
 * Article screen data: its field view models, the Excel file path and whether the article can be
 * scanned.
 */
using System.Collections.Generic;
using Tortenix.Core.ViewModels;

namespace Tortenix.Core.Models
{
    public class ArticleModel
    {
        public List<ArticleFieldViewModel> Fields { get; set; }
        public string ExcelFielPath { get; set; }
        public bool Scanable { get; set; }
    }
}
