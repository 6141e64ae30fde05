/*
 * Converts between Excel workbooks and app data: it reads default UI elements and article lists,
 * builds a label article model, and saves or appends articles. Each operation exists as a
 * synchronous member and a Task member with the same parameters. Every method ends with an
 * optional Stream that defaults to null, and most also take a file path.
 */
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Models;
using Tortenix.Core.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using Tortenix.Core.ApplicationObjects;

namespace Tortenix.Core.Services.Interfaces
{
    public interface IExcelParserService
    {
        Task<List<UIElement>> LoadDefaultUIElementsAsync(Stream stream = null);
        List<UIElement> LoadDefaultUIElements(Stream stream = null);

        /// <summary>
        /// Reading articles returns a TaskResult, while the label builder returns the model
        /// directly and the save and add members return a plain bool.
        /// </summary>
        Task<TaskResult<List<ArticleViewModel>>> CreateArticlesFromExcelAsync(string xlsPath, Pl pl, Stream stream = null);
        TaskResult<List<ArticleViewModel>> CreateArticlesFromExcel(string xlsPath, Pl pl, Stream stream = null);
        Task<bool> SaveArticlesToExcelAsync(ObservableCollection<ArticleViewModel> articles, string xlsPath, Stream stream = null);
        bool SaveArticlesToExcel(ObservableCollection<ArticleViewModel> articles, string xlsPath, Stream stream = null);

        ArticleModel CreateLabelArticleModelFromExcel(string xlsPath, Pl pl, Stream stream = null);
        Task<ArticleModel> CreateLabelArticleModelFromExcelAsync(string xlsPath, Pl pl, Stream stream = null);
        bool AddArticleToExcel(ArticleViewModel article, string xlsPath, Stream stream = null);
        Task<bool> AddArticleToExcelAsync(ArticleViewModel article, string xlsPath, Stream stream = null);

    }
}
