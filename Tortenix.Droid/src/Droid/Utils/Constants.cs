/*
 * Holds lookup tables that map each question type to the Android layouts used to show it.
 * QuestionLayoutIds gives the cell layout and QuestionContainerLayoutIds gives its container. Both
 * tables cover the same five FragenTyp values, and reading any other value through the indexer
 * throws KeyNotFoundException.
 */
using System.Collections.Generic;
using static Tortenix.Core.Utils.Enums;

namespace Tortenix.Droid.Utils
{
    public static class Constants
    {
        public static Dictionary<FragenTyp, int> QuestionLayoutIds = new Dictionary<FragenTyp, int>()
        {
            { FragenTyp.Bewertung, Resource.Layout.QACell_Evaluation},
            { FragenTyp.Zaehlung, Resource.Layout.QACell_Numeric },
            { FragenTyp.Entscheidung, Resource.Layout.QACell_YesNo },
            { FragenTyp.TWM, Resource.Layout.QACell_TouchTable },
            { FragenTyp.Kommentar, Resource.Layout.QACell_Text }
        };

        public static Dictionary<FragenTyp, int> QuestionContainerLayoutIds = new Dictionary<FragenTyp, int>()
        {
            { FragenTyp.Bewertung, Resource.Layout.CellContainer_Evaluation },
            { FragenTyp.Zaehlung, Resource.Layout.CellContainer_Numeric},
            { FragenTyp.Entscheidung, Resource.Layout.CellContainer_YesNo},
            { FragenTyp.TWM, Resource.Layout.CellContainer_TouchTable},
            { FragenTyp.Kommentar, Resource.Layout.CellContainer_Text}
        };
    }
}
