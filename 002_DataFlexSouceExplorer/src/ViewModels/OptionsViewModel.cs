/*
 * Backs an options screen. The constructor fills the list of text encodings to choose from,
 * LoadOptions copies current values into the properties, and SaveOptions writes them back.
 * Editor-wide values (default encoding, snippet and folding switches, method-length warning) come
 * from and return to the main window's view model, reached through the static
 * MainWindow.thisWindow. Folder, prefix and variable-name values come straight from
 * Settings.Default. SaveOptions also copies the editor values into Settings.Default and then calls
 * the view model's SaveSettings. LoadOptions must run before SaveOptions, since SaveOptions reads
 * DefaultEncoding without a null check.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using DataFlexSouceExplorer.Properties;

namespace DataFlexSouceExplorer.ViewModels
{
    public class OptionsViewModel
    {
        /// <summary>
        /// Encoding for the current culture's OEM code page, built once here. LoadOptions compares
        /// against this same object to recognise the OEM choice, so replacing it after construction
        /// would stop that match.
        /// </summary>
        public Encoding OEMEncoding;

        /// <summary>
        /// The options are listed in a fixed order. Each display name doubles as the key that
        /// LoadOptions looks up and SaveOptions stores in Settings.Default.DefaultEncoding.
        /// </summary>
        public OptionsViewModel()
        {
            EncodingOptions = new ObservableCollection<EncodingOption>();

            // TextInfo.OEMCodePage gives a code-page number for the current culture, so the OEM
            // entry differs with the machine's locale.
            OEMEncoding = Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage);

            // Encoding.Default is listed first, and its label is also the name LoadOptions falls
            // back to when nothing else matches.
            EncodingOptions.Add(new EncodingOption("Default", Encoding.Default));
            EncodingOptions.Add(new EncodingOption("OEM", OEMEncoding));
            EncodingOptions.Add(new EncodingOption("UTF-8", Encoding.UTF8));
            EncodingOptions.Add(new EncodingOption("UTF-7", Encoding.UTF7));
            EncodingOptions.Add(new EncodingOption("UTF-32", Encoding.UTF32));
            EncodingOptions.Add(new EncodingOption("Unicode", Encoding.Unicode));
            EncodingOptions.Add(new EncodingOption("BigEndianUnicode", Encoding.BigEndianUnicode));
            EncodingOptions.Add(new EncodingOption("ASCII", Encoding.ASCII));
        }

        /// <summary>
        /// Source for the encoding picker. After LoadOptions, DefaultEncoding holds one of these
        /// same instances.
        /// </summary>
        public ObservableCollection<EncodingOption> EncodingOptions { get; set; }
        /// <summary>
        /// These editor switches are held here only between LoadOptions and SaveOptions; the view
        /// model keeps the values in use.
        /// </summary>
        public bool DataFlexSnippets { get; set; }
        public bool DataFlexFolding { get; set; }
        public string JSSubfolder { get; set; }
        public string CSSSubfolder { get; set; }
        public string DFJSNameSpace { get; set; }
        public string DFClassPrefix { get; set; }
        public string JSClassPrefix { get; set; }
        public string DFJSClassPrefix { get; set; }
        /// <summary>
        /// Each variable type has a plain name setting and a Global one. LoadOptions and
        /// SaveOptions copy every pair one-to-one with the Settings.Default property of the same
        /// name.
        /// </summary>
        public string VarName_String { get; set; }
        public string VarName_StringGlobal { get; set; }
        public string VarName_Integer { get; set; }
        public string VarName_IntegerGlobal { get; set; }
        public string VarName_Number { get; set; }
        public string VarName_NumberGlobal { get; set; }
        public string VarName_Date { get; set; }
        public string VarName_DateGlobal { get; set; }
        public string VarName_Real { get; set; }
        public string VarName_RealGlobal { get; set; }
        public string VarName_Address { get; set; }
        public string VarName_AddressGlobal { get; set; }
        public string VarName_RowId { get; set; }
        public string VarName_RowIdGlobal { get; set; }
        public string VarName_Variant { get; set; }
        public string VarName_VariantGlobal { get; set; }
        public string VarName_Handle { get; set; }
        public string VarName_HandleGlobal { get; set; }
        public string VarName_Boolean { get; set; }
        public string VarName_BooleanGlobal { get; set; }
        public string VarName_BigInt { get; set; }
        public string VarName_BigIntGlobal { get; set; }
        public string VarName_Pointer { get; set; }
        public string VarName_PointerGlobal { get; set; }
        public string VarName_LongPtr { get; set; }
        public string VarName_LongPtrGlobal { get; set; }
        public string VarName_DWord { get; set; }
        public string VarName_DWordGlobal { get; set; }
        public string VarName_UInteger { get; set; }
        public string VarName_UIntegerGlobal { get; set; }
        public string VarName_Short { get; set; }
        public string VarName_ShortGlobal { get; set; }
        public string VarName_DateTime { get; set; }
        public string VarName_DateTimeGlobal { get; set; }
        public string VarName_TimeSpan { get; set; }
        public string VarName_TimeSpanGlobal { get; set; }
        public string VarName_Float { get; set; }
        public string VarName_FloatGlobal { get; set; }
        public string VarName_UChar { get; set; }
        public string VarName_UCharGlobal { get; set; }
        public string VarName_UBigInt { get; set; }
        public string VarName_UBigIntGlobal { get; set; }
        public string VarName_UShort { get; set; }
        public string VarName_UShortGlobal { get; set; }
        public string VarName_Decimal { get; set; }
        public string VarName_DecimalGlobal { get; set; }
        public string VarName_Currency { get; set; }
        public string VarName_CurrencyGlobal { get; set; }
        public string VarName_Char { get; set; }
        public string VarName_CharGlobal { get; set; }
        public string VarName_Time { get; set; }
        public string VarName_TimeGlobal { get; set; }

        /// <summary>
        /// The chosen encoding entry. SaveOptions dereferences it, so it must be set before saving.
        /// </summary>
        public EncodingOption DefaultEncoding { get; set; }

        /// <summary>
        /// Copied to and from the view model and also stored in Settings.Default under the same
        /// name.
        /// </summary>
        public int MaxMethodLinesWarning { get; set; }

        /// <summary>
        /// Fills every property from current state. The encoding is not read from the name saved in
        /// Settings; it comes only from the view model's live Encoding object.
        /// </summary>
        public void LoadOptions()
        {
            // The main window and its view model must already exist, or this throws.
            MainWindowViewModel mwvm = MainWindow.thisWindow.viewModel;

            // Stays "Default" when the live encoding matches none of the checks below, for example
            // a code page that is neither the OEM object nor one of the static Unicode or ASCII
            // encodings.
            string encname = "Default";

            // Encoding has no == overload, so each check compares references. A match needs the
            // very instance returned by the static property or held in OEMEncoding, not merely an
            // equal encoding.
            if (mwvm.DefaultEncoding == Encoding.ASCII)
                encname = "ASCII";

            // OEMEncoding is the field built in the constructor, so this matches only when the
            // view model holds that same object.
            if (mwvm.DefaultEncoding == OEMEncoding)
                encname = "OEM";

            if (mwvm.DefaultEncoding == Encoding.UTF32)
                encname = "UTF-32";

            if (mwvm.DefaultEncoding == Encoding.BigEndianUnicode)
                encname = "BigEndianUnicode";

            if (mwvm.DefaultEncoding == Encoding.Unicode)
                encname = "Unicode";

            if (mwvm.DefaultEncoding == Encoding.UTF7)
                encname = "UTF-7";

            // The checks are not chained with else, so when two of them match, the later one wins.
            // If OEMEncoding were the same object as Encoding.UTF8, the name would end as "UTF-8",
            // not "OEM".
            if (mwvm.DefaultEncoding == Encoding.UTF8)
                encname = "UTF-8";

            // encname is always one of the eight names added in the constructor, so First finds a
            // match. A name missing from that list would make First throw.
            EncodingOption eopt = EncodingOptions.Where(e => e.Name == encname).First();

            if (eopt != null)
            {
                DefaultEncoding = eopt;
            }

            // The editor switches and the line warning come from the view model, not from
            // Settings, so they mirror the values currently in use.
            DataFlexSnippets = mwvm.DataFlexSnippets;
            DataFlexFolding = mwvm.DataFlexFolding;

            // Folder and prefix values are read straight from the stored settings.
            JSSubfolder = Settings.Default.JSSubfolder;
            CSSSubfolder = Settings.Default.CSSSubfolder;
            DFJSNameSpace = Settings.Default.DFJSNameSpace;
            DFClassPrefix = Settings.Default.DFClassPrefix;
            JSClassPrefix = Settings.Default.JSClassPrefix;
            DFJSClassPrefix = Settings.Default.DFJSClassPrefix;

            MaxMethodLinesWarning = mwvm.MaxMethodLinesWarning;

            VarName_String = Settings.Default.VarName_String;
            VarName_StringGlobal = Settings.Default.VarName_StringGlobal;
            VarName_Integer = Settings.Default.VarName_Integer;
            VarName_IntegerGlobal = Settings.Default.VarName_IntegerGlobal;
            VarName_Number = Settings.Default.VarName_Number;
            VarName_NumberGlobal = Settings.Default.VarName_NumberGlobal;
            VarName_Date = Settings.Default.VarName_Date;
            VarName_DateGlobal = Settings.Default.VarName_DateGlobal;
            VarName_Real = Settings.Default.VarName_Real;
            VarName_RealGlobal = Settings.Default.VarName_RealGlobal;
            VarName_Address = Settings.Default.VarName_Address;
            VarName_AddressGlobal = Settings.Default.VarName_AddressGlobal;
            VarName_Variant = Settings.Default.VarName_Variant;
            VarName_VariantGlobal = Settings.Default.VarName_VariantGlobal;
            VarName_Handle = Settings.Default.VarName_Handle;
            VarName_HandleGlobal = Settings.Default.VarName_HandleGlobal;
            VarName_RowId = Settings.Default.VarName_RowId;
            VarName_RowIdGlobal = Settings.Default.VarName_RowIdGlobal;
            VarName_Boolean = Settings.Default.VarName_Boolean;
            VarName_BooleanGlobal = Settings.Default.VarName_BooleanGlobal;
            VarName_Variant = Settings.Default.VarName_Variant;
            VarName_VariantGlobal = Settings.Default.VarName_VariantGlobal;
            VarName_BigInt = Settings.Default.VarName_BigInt;
            VarName_BigIntGlobal = Settings.Default.VarName_BigIntGlobal;
            VarName_LongPtr = Settings.Default.VarName_LongPtr;
            VarName_LongPtrGlobal = Settings.Default.VarName_LongPtrGlobal;
            VarName_DWord = Settings.Default.VarName_DWord;
            VarName_DWordGlobal = Settings.Default.VarName_DWordGlobal;
            VarName_Pointer = Settings.Default.VarName_Pointer;
            VarName_PointerGlobal = Settings.Default.VarName_PointerGlobal;
            VarName_UInteger = Settings.Default.VarName_UInteger;
            VarName_UIntegerGlobal = Settings.Default.VarName_UIntegerGlobal;
            VarName_Float = Settings.Default.VarName_Float;
            VarName_FloatGlobal = Settings.Default.VarName_FloatGlobal;
            VarName_DateTime = Settings.Default.VarName_DateTime;
            VarName_DateTimeGlobal = Settings.Default.VarName_DateTimeGlobal;
            VarName_TimeSpan = Settings.Default.VarName_TimeSpan;
            VarName_TimeSpanGlobal = Settings.Default.VarName_TimeSpanGlobal;
            VarName_Short = Settings.Default.VarName_Short;
            VarName_ShortGlobal = Settings.Default.VarName_ShortGlobal;
            VarName_UChar = Settings.Default.VarName_UChar;
            VarName_UCharGlobal = Settings.Default.VarName_UCharGlobal;
            VarName_UBigInt = Settings.Default.VarName_UBigInt;
            VarName_UBigIntGlobal = Settings.Default.VarName_UBigIntGlobal;
            VarName_UShort = Settings.Default.VarName_UShort;
            VarName_UShortGlobal = Settings.Default.VarName_UShortGlobal;
            VarName_Decimal = Settings.Default.VarName_Decimal;
            VarName_DecimalGlobal = Settings.Default.VarName_DecimalGlobal;
            VarName_Currency = Settings.Default.VarName_Currency;
            VarName_CurrencyGlobal = Settings.Default.VarName_CurrencyGlobal;
            VarName_Char = Settings.Default.VarName_Char;
            VarName_CharGlobal = Settings.Default.VarName_CharGlobal;
            VarName_Time = Settings.Default.VarName_Time;
            VarName_TimeGlobal = Settings.Default.VarName_TimeGlobal;
        }

        /// <summary>
        /// Pushes the edited values into the live view model first, then into Settings.Default, and
        /// finally asks the view model to save. The encoding goes to the view model as the Encoding
        /// object and to Settings as its display name.
        /// </summary>
        public void SaveOptions()
        {
            // Uses the same static window reference as LoadOptions, so it must be set before
            // saving.
            MainWindowViewModel mwvm = MainWindow.thisWindow.viewModel;

            // Throws if DefaultEncoding is null, so LoadOptions or the picker must have set it
            // first.
            mwvm.DefaultEncoding = DefaultEncoding.Encoding;
            mwvm.DataFlexSnippets = DataFlexSnippets;
            mwvm.DataFlexFolding = DataFlexFolding;
            mwvm.MaxMethodLinesWarning = MaxMethodLinesWarning;

            // Storing the Name, such as "UTF-8" or "OEM", ties the saved value to the labels built
            // in the constructor rather than to a code page.
            Settings.Default.DefaultEncoding = DefaultEncoding.Name;
            Settings.Default.DataFlexSnippets = DataFlexSnippets;
            // The snippet, folding and line-warning values go to Settings here as well as to the
            // view model above.
            Settings.Default.MaxMethodLinesWarning = MaxMethodLinesWarning;
            Settings.Default.DataFlexFolding = DataFlexFolding;
            Settings.Default.JSSubfolder = JSSubfolder;
            Settings.Default.CSSSubfolder = CSSSubfolder;
            Settings.Default.DFJSNameSpace = DFJSNameSpace;
            Settings.Default.DFClassPrefix = DFClassPrefix;
            Settings.Default.JSClassPrefix = JSClassPrefix;
            Settings.Default.DFJSClassPrefix = DFJSClassPrefix;

            // Each assignment mirrors the LoadOptions list, so a new variable-name setting needs a
            // line in both methods and a matching property here.
            Settings.Default.VarName_String = VarName_String;
            Settings.Default.VarName_StringGlobal = VarName_StringGlobal;
            Settings.Default.VarName_Integer = VarName_Integer;
            Settings.Default.VarName_IntegerGlobal = VarName_IntegerGlobal;
            Settings.Default.VarName_Number = VarName_Number;
            Settings.Default.VarName_NumberGlobal = VarName_NumberGlobal;
            Settings.Default.VarName_Real = VarName_Real;
            Settings.Default.VarName_RealGlobal = VarName_RealGlobal;
            Settings.Default.VarName_Date = VarName_Date;
            Settings.Default.VarName_DateGlobal = VarName_DateGlobal;
            Settings.Default.VarName_Address = VarName_Address;
            Settings.Default.VarName_AddressGlobal = VarName_AddressGlobal;
            Settings.Default.VarName_Variant = VarName_Variant;
            Settings.Default.VarName_VariantGlobal = VarName_VariantGlobal;
            Settings.Default.VarName_Handle = VarName_Handle;
            Settings.Default.VarName_HandleGlobal = VarName_HandleGlobal;
            Settings.Default.VarName_RowId = VarName_RowId;
            Settings.Default.VarName_RowIdGlobal = VarName_RowIdGlobal;
            Settings.Default.VarName_Boolean = VarName_Boolean;
            Settings.Default.VarName_BooleanGlobal = VarName_BooleanGlobal;
            Settings.Default.VarName_BigInt = VarName_BigInt;
            Settings.Default.VarName_BigIntGlobal = VarName_BigIntGlobal;
            Settings.Default.VarName_LongPtr = VarName_LongPtr;
            Settings.Default.VarName_LongPtrGlobal = VarName_LongPtrGlobal;
            Settings.Default.VarName_DWord = VarName_DWord;
            Settings.Default.VarName_DWordGlobal = VarName_DWordGlobal;
            Settings.Default.VarName_Pointer = VarName_Pointer;
            Settings.Default.VarName_PointerGlobal = VarName_PointerGlobal;
            Settings.Default.VarName_UInteger = VarName_UInteger;
            Settings.Default.VarName_UIntegerGlobal = VarName_UIntegerGlobal;
            Settings.Default.VarName_DateTime = VarName_DateTime;
            Settings.Default.VarName_DateTimeGlobal = VarName_DateTimeGlobal;
            Settings.Default.VarName_TimeSpan = VarName_TimeSpan;
            Settings.Default.VarName_TimeSpanGlobal = VarName_TimeSpanGlobal;
            Settings.Default.VarName_Short = VarName_Short;
            Settings.Default.VarName_ShortGlobal = VarName_ShortGlobal;
            Settings.Default.VarName_Float = VarName_Float;
            Settings.Default.VarName_FloatGlobal = VarName_FloatGlobal;
            Settings.Default.VarName_UChar = VarName_UChar;
            Settings.Default.VarName_UCharGlobal = VarName_UCharGlobal;
            Settings.Default.VarName_UBigInt = VarName_UBigInt;
            Settings.Default.VarName_UBigIntGlobal = VarName_UBigIntGlobal;
            Settings.Default.VarName_UShort = VarName_UShort;
            Settings.Default.VarName_UShortGlobal = VarName_UShortGlobal;
            Settings.Default.VarName_Decimal = VarName_Decimal;
            Settings.Default.VarName_DecimalGlobal = VarName_DecimalGlobal;
            Settings.Default.VarName_Currency = VarName_Currency;
            Settings.Default.VarName_CurrencyGlobal = VarName_CurrencyGlobal;
            Settings.Default.VarName_Char = VarName_Char;
            Settings.Default.VarName_CharGlobal = VarName_CharGlobal;
            Settings.Default.VarName_Time = VarName_Time;
            Settings.Default.VarName_TimeGlobal = VarName_TimeGlobal;

            // Runs after every Settings.Default value is assigned, so it sees all of this dialog's
            // values.
            mwvm.SaveSettings();
        }
    }
}
