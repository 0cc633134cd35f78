using System;
using System.Collections.Generic;
using System.Linq;
using DataFlex;

namespace DataFlexSouceExplorer.ViewModels
{
    /// <summary>
    /// What the find dialog asks for: the text, the kind of code item to search and how to match.
    /// </summary>
    public class FindViewModel
    {
        public FindViewModel()
        {
            CodeItemTypes = Enum.GetValues(typeof(DataFlexCodeItemType)).Cast<DataFlexCodeItemType>().Select(t => new FindCodeItemType { CodeItemType = t }).ToList();
            SelectedCodeItemType = CodeItemTypes.First(t => t.CodeItemType == DataFlexCodeItemType.Class);
            FindText = "";
        }

        public List<FindCodeItemType> CodeItemTypes { get; set; }
        public FindCodeItemType SelectedCodeItemType { get; set; }
        public string FindText { get; set; }
        public bool MatchCase { get; set; }
        public bool UseRegExp { get; set; }
        public bool SearchFullLine { get; set; }
    }

    /// <summary>
    /// One choice in the find dialog's list of code item types.
    /// </summary>
    public class FindCodeItemType
    {
        public DataFlexCodeItemType CodeItemType { get; set; }
    }

    /// <summary>
    /// One code item found, as listed in the Find Results tab.
    /// </summary>
    public class FindResult
    {
        public string Title { get; set; }
        public DataFlexCodeItemType CodeItemType { get; set; }
        public DataFlexCodeItem CodeItem { get; set; }
    }
}
