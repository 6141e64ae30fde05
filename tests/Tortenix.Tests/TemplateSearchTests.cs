using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using Tortenix.Core.Models;
using Tortenix.Core.Services;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.ViewModels;
using Xunit;

namespace Tortenix.Tests
{
    public class TemplateSearchTests
    {
        [Fact]
        public async Task Search_MatchesAnyKeyPart_IgnoringCase()
        {
            Mvx.IoCProvider.RegisterSingleton<ISearchService>(new SearchService());
            // Rows and keys built as DataService.CreateChecklistTemplateListModel builds them.
            var rows = new[] { (1, "Hygiene", "Frische", "Audit"), (2, "Kasse", "Markt", "Kontrolle") }
                .Select(t => new ChecklistTemplateViewModel { Model = new ChecklistTemplateModel { ID = t.Item1, Description = t.Item2, Department = t.Item3, TestType = t.Item4 } })
                .ToList();
            var keys = rows.Select(r => r.GetSearchKey()).ToList();
            var search = Mvx.IoCProvider.Resolve<ISearchService>();

            var found = await search.GetItems("FRISCHE", rows, keys, rows.ToDictionary(r => r.GetSearchKey()));

            Assert.Equal("frische#hygiene#1#audit#", keys[0]);
            Assert.Same(rows[0], Assert.Single(found));
        }
    }
}
