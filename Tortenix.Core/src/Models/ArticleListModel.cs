/*
 * Searchable list of article view models, plus the Pl record they belong to and a path to an Excel
 * file.
 */
using Tortenix.Core.Database.Tables;
using Tortenix.Core.ViewModels;

namespace Tortenix.Core.Models
{
    public class ArticleListModel : SearchableModel<ArticleViewModel>
    {
        public Pl Pl { get; set; }
        public string XlsPath { get; set; }
    }
}
