using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;
using Xunit;

namespace DataFlex.Tests
{
    public class FoldingTests
    {
        [Fact]
        public void FoldingsReportNoErrorOffsetSoTheManagerReplacesOldFolds()
        {
            int firstErrorOffset;
            new DataFlexFoldingStrategy().CreateNewFoldings(new TextDocument(), out firstErrorOffset);
            // With an offset of 0 or more, UpdateFoldings would keep old folds lying past it.
            Assert.Equal(-1, firstErrorOffset);
        }
    }
}
