/*
 * Backs a style editor. Every selection and colour property reads and writes an IStylesSettings,
 * and read-only Preview properties turn those values into strings and numbers for a sample cell.
 * Setters raise change notices for their own property and for each preview derived from it.
 * Switching format or format item, or resetting, calls RefreshAllTheControls to re-announce
 * everything at once. Text orientation and border style also drive groups of "Visible"/"Hidden"
 * strings in which one sample is shown at a time. A caption field holds either the KeyAdd or the
 * KeyOrowtypeMandatorydel language string, and that decides whether the add/delete command adds or
 * deletes a format.
 */
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles.Configuration;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace EVVOTIA.V5.Core.UI.ControlPanel.ViewModel
{
    class OutputEditStylesViewModel : ViewBaseModel<OutputEditStylesViewModel>
    {
        #region Private data.
        /// <summary>
        /// The single store for every style value; the view model keeps no copy, so each getter
        /// reflects whatever the settings object holds when it is read.
        /// </summary>
        private IStylesSettings styleSett;
        /// <summary>
        /// Upper-cased KeyTrue text; bold, italic and word-wrap selections count as on only when
        /// they equal it exactly, so a value in different case reads as off.
        /// </summary>
        private string trueTranslation;
        /// <summary>
        /// Each flag starts as "Hidden"; the parameterized constructor and the orientation and
        /// border setters keep exactly one of the four orientation flags and one of the four border
        /// sample flags at "Visible".
        /// </summary>
        private string _DownwardsVisible = "Hidden";
        private string _UpwardsVisible = "Hidden";
        private string _HorizontalVisible = "Hidden";
        private string _VerticalVisible = "Hidden";
        private string _SampleBorderVisible = "Hidden";
        private string _SampleBorderDotVisible = "Hidden";
        private string _SampleBorderDashVisible = "Hidden";
        private string _SampleBorderDoubleVisible = "Hidden";
        /// <summary>
        /// Holds one of two language strings; ExecuteAddDeleteCommand compares against them to
        /// choose between DeleteExistingFormat and AddNewFormat, so this field acts as the
        /// add/delete mode.
        /// </summary>
        private string _AddDeleteCaption;
        #endregion

        #region Commands
        public RelayCommand<object> AddDeleteFormat { get; set; }
        public RelayCommand<object> ResetFormatItem { get; set; }
        public RelayCommand<object> ResetAllFormatItem { get; set; }
        public DelegateCommand LostFocusFormat { get; private set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Creates its own StylesSettings over a new EVVOTIASettingsProvider; it creates no
        /// commands and sets neither the caption nor trueTranslation, so every visibility string
        /// keeps its "Hidden" default.
        /// </summary>
        public OutputEditStylesViewModel()
        {
            this.styleSett = new StylesSettings(new EVVOTIASettingsProvider());
        }

        public OutputEditStylesViewModel(IStylesSettings stylesett)
        {
            this.styleSett = stylesett;
            // The caption starts as the KeyOrowtypeMandatorydel text, so the add/delete command
            // calls DeleteExistingFormat until LostFocusFormat or a null SelectedFormat switches
            // the caption.
            _AddDeleteCaption = LanguageManager.GetLanguageString("KeyOrowtypeMandatorydel");
            this.AddDeleteFormat = new RelayCommand<object>(x => this.ExecuteAddDeleteCommand(x), x => CanExecuteAddDeleteCommand(x));
            this.ResetFormatItem = new RelayCommand<object>(x => this.ExecuteResetFormatItem(x), x => CanResetFormatItem(x));
            this.ResetAllFormatItem = new RelayCommand<object>(x => this.ExecuteResetAllFormatItem(x), x => CanResetAllFormatItem(x));
            this.LostFocusFormat = new DelegateCommand(LostFocusFormatHandler);
            // Same mapping as the SelectedTextOrientation setter, but written to the visibility
            // properties directly, so the settings value is only read here. Any value other than
            // UPWARD, DOWNWARD or VERTICAL, null included, shows the horizontal sample. Keep both
            // copies in step when changing an orientation.
            if (styleSett.SelectedTextOrientation == "UPWARD")
            {
                UpwardsVisible = "Visible";
                DownwardsVisible = "Hidden";
                HorizontalVisible = "Hidden";
                VerticalVisible = "Hidden";
            }
            else if (styleSett.SelectedTextOrientation == "DOWNWARD")
            {
                UpwardsVisible = "Hidden";
                DownwardsVisible = "Visible";
                HorizontalVisible = "Hidden";
                VerticalVisible = "Hidden";
            }
            else if (stylesett.SelectedTextOrientation == "VERTICAL")
            {
                UpwardsVisible = "Hidden";
                DownwardsVisible = "Hidden";
                HorizontalVisible = "Hidden";
                VerticalVisible = "Visible";
            }
            else
            {
                UpwardsVisible = "Hidden";
                DownwardsVisible = "Hidden";
                HorizontalVisible = "Visible";
                VerticalVisible = "Hidden";
            }
            // Border style
            if (styleSett.SelectedBorderStyle == 5)
            {
                // Mirrors the SelectedBorderStyle setter: 5 shows the Dot sample, 6 the Dash
                // sample, 8 the Double sample, and every other value, 0 included, the plain
                // sample.
                SampleBorderVisible = "Hidden";
                SampleBorderDotVisible = "Visible";
                SampleBorderDashVisible = "Hidden";
                SampleBorderDoubleVisible = "Hidden";
            }
            else if (styleSett.SelectedBorderStyle == 6)
            {
                SampleBorderVisible = "Hidden";
                SampleBorderDotVisible = "Hidden";
                SampleBorderDashVisible = "Visible";
                SampleBorderDoubleVisible = "Hidden";
            }
            else if (styleSett.SelectedBorderStyle == 8)
            {
                SampleBorderVisible = "Hidden";
                SampleBorderDotVisible = "Hidden";
                SampleBorderDashVisible = "Hidden";
                SampleBorderDoubleVisible = "Visible";
            }
            else
            {
                SampleBorderVisible = "Visible";
                SampleBorderDotVisible = "Hidden";
                SampleBorderDashVisible = "Hidden";
                SampleBorderDoubleVisible = "Hidden";
            }
            // Set last and upper-cased once, so the Preview getters compare against a fixed
            // string; it is null until this line runs.
            this.trueTranslation = LanguageManager.GetLanguageString("KeyTrue").ToUpper();
        }
        #endregion
        
        #region Events Handlers


        /// <summary>
        /// Runs when the LostFocusFormat command fires. If the caption is not already the KeyAdd
        /// text and NewSelectedFormat differs from SelectedFormat, the caption switches to KeyAdd,
        /// so the next add/delete press calls AddNewFormat. Example: with SelectedFormat "A", a
        /// NewSelectedFormat of "B" switches the caption to KeyAdd, while "A" leaves it unchanged.
        /// </summary>
        private void LostFocusFormatHandler(object obj)
        {
            if (_AddDeleteCaption != LanguageManager.GetLanguageString("KeyAdd"))
                if (styleSett.SelectedFormat != styleSett.NewSelectedFormat)
                {
                    _AddDeleteCaption = LanguageManager.GetLanguageString("KeyAdd");
                    NotifyPropertyChanged("AddDeleteCaption");
                }
        }
        #endregion

        #region Properties
        //data for Preview tab
        public string PreviewFontItalic
        {
            // Gives "Italic" only when the selected italic value equals trueTranslation; anything
            // else, null included, gives "Normal".
            get
            {
                if (styleSett.SelectedItalicStyle == trueTranslation)
                    return "Italic";
                return "Normal";
            }
        }

        public string PreviewFontColour
        {
            // Colour index 0 is shown as "Black" without consulting ExcelColourPalette; every
            // other index, e.g. 3, is looked up through ColourFromIndex.
            get
            {
                if (styleSett.FontColour == 0)
                    return "Black";
                else
                    return ExcelColourPalette.Get.ColourFromIndex(styleSett.FontColour);
            }
        }

        public string PreviewBackgroundColour
        {
            // The background colour shows only while a pattern style is chosen; with
            // SelectedPatternStyle 0 the preview is "White" whatever BackgroundColour holds.
            get
            {
                if (this.PatternStyleEnabled)
                    return ExcelColourPalette.Get.ColourFromIndex(styleSett.BackgroundColour);
                return "White";
            }
        }

        public string PreviewBorderColour
        {
            // Unlike the font colour, index 0 gets no special case here and goes to
            // ColourFromIndex as it is.
            get
            {
                return ExcelColourPalette.Get.ColourFromIndex(styleSett.BorderColour);
            }
        }

        public int PreviewBorderStyle
        {
            // Folds the stored border style codes into four preview values: 0, 1 and 2 give 0; 3,
            // 5, 6, 8 and 9 give 1; 4 gives 2; anything else, such as 7, 10 or -1, falls through
            // to 3.
            get
            {
                if (styleSett.SelectedBorderStyle == 0 ||
                    styleSett.SelectedBorderStyle == 1 ||
                    styleSett.SelectedBorderStyle == 2)
                    return 0;
                if (styleSett.SelectedBorderStyle == 3 ||
                    styleSett.SelectedBorderStyle == 5 ||
                    styleSett.SelectedBorderStyle == 6 ||
                    styleSett.SelectedBorderStyle == 8 ||
                    styleSett.SelectedBorderStyle == 9)
                    return 1;
                if (styleSett.SelectedBorderStyle == 4 )
                    return 2;
                return 3;

            }
        }

        public string PreviewFontBold
        {
            // Uses the same exact comparison against trueTranslation as the italic preview.
            get
            {
                if (styleSett.SelectedBoldStyle == trueTranslation)
                    return "Bold";
                return "Normal";
            }
        }

        public string PreviewWordWrap
        {
            // Looks up the stored value for the selected alignment key, then wraps only when word
            // wrap is on and that value is not "FILL"; e.g. FILL with wrap on still gives
            // "NoWrap". Because of this dependency, the SelectedHorAlignment setter also notifies
            // PreviewWordWrap.
            get
            {
                string horalign = styleSett.HorizontalAlignments.FirstOrDefault(x => x.Key == styleSett.SelectedHorAlignment).Value;
                if (styleSett.SelectedWordWrap == trueTranslation && horalign != "FILL")
                    return "Wrap";
                return "NoWrap";
            }
        }

        public string PreviewHorizontalAlignment
        {
            // Maps the alignment value to preview names: ACROSS shares "Center" with CENTER, and
            // any value not listed, FILL included, falls back to "Left".
            get
            {
                string horalign = styleSett.HorizontalAlignments.FirstOrDefault(x => x.Key == styleSett.SelectedHorAlignment).Value;
                if (horalign == "JUSTIFY")
                    return "Justify";
                if (horalign == "RIGHT")
                    return "Right";
                if (horalign == "CENTER" || horalign == "ACROSS")
                    return "Center";
                return "Left";
            }
        }

        public string PreviewVerticalAlignment
        {
            // Uses the same key lookup as the horizontal preview, but against VerticalAlignments
            // and SelectedVerAlignment; any value other than BOTTOM, TOP or CENTER becomes
            // "Stretch".
            get
            {
                string veralign = styleSett.VerticalAlignments.FirstOrDefault(x => x.Key == styleSett.SelectedVerAlignment).Value;
                if (veralign == "BOTTOM")
                    return "Bottom";
                if (veralign == "TOP")
                    return "Top";
                if (veralign == "CENTER")
                    return "Center";
                return "Stretch";
            }
        }

        /// <summary>
        /// This public setter writes the caption and notifies; the internal paths write
        /// _AddDeleteCaption directly and raise the notice themselves.
        /// </summary>
        public string AddDeleteCaption
        {
            get { return _AddDeleteCaption; }
            set
            {
                _AddDeleteCaption = value;
                NotifyPropertyChanged("AddDeleteCaption");
            }
        }

        //Format Name tab
        public ObservableCollection<string> ListOfAvailFormats
        {
            // Builds a new ObservableCollection from AvailableFormats on every read, so edits to
            // it never reach the settings. List changes reach the view only when
            // ListOfAvailFormats is notified, as ExecuteAddDeleteCommand does. The SelectedFormat
            // setter also builds one of these copies just for its Contains check.
            get { return new ObservableCollection<string>(styleSett.AvailableFormats); }
        }

        /// <summary>
        /// Raises change notifications for every bound and preview property after the selected
        /// format or item changes underneath; the final assignments re-run the text orientation and
        /// border setters so the orientation samples and sample border visibility match the new style.
        /// </summary>
        void RefreshAllTheControls()
        {
            // Each string must match a bound property name exactly; a misspelt one raises a notice
            // that no binding listens to.
            NotifyPropertyChanged("SelectedFormatItem");
            NotifyPropertyChanged("SelectedHorAlignment");
            NotifyPropertyChanged("SelectedVerAlignment");
            NotifyPropertyChanged("SelectedWordWrap");
            NotifyPropertyChanged("SelectedTextOrientation");
            NotifyPropertyChanged("SelectedPatternStyle");
            NotifyPropertyChanged("SelectedFontName");
            NotifyPropertyChanged("SelectedFontSize");
            NotifyPropertyChanged("SelectedBoldStyle");
            NotifyPropertyChanged("SelectedItalicStyle");
            NotifyPropertyChanged("SelectedBorderStyle");
            NotifyPropertyChanged("PatternForeColour");
            NotifyPropertyChanged("PatternBackColour");
            NotifyPropertyChanged("FontColour");
            NotifyPropertyChanged("BorderColour");
            NotifyPropertyChanged("PreviewBorderColour");
            NotifyPropertyChanged("PreviewBorderStyle");
            NotifyPropertyChanged("PreviewFontColour");
            NotifyPropertyChanged("PreviewFontBold");
            NotifyPropertyChanged("PreviewFontItalic");
            NotifyPropertyChanged("PreviewWordWrap");
            NotifyPropertyChanged("PatternStyleEnabled");
            NotifyPropertyChanged("BorderStyleEnabled");
            NotifyPropertyChanged("PreviewHorizontalAlignment");
            NotifyPropertyChanged("PreviewVerticalAlignment");
            NotifyPropertyChanged("PreviewBackgroundColour");
            NotifyPropertyChanged("DownwardsVisible");
            NotifyPropertyChanged("UpwardsVisible");
            NotifyPropertyChanged("HorizontalVisible");
            NotifyPropertyChanged("VerticalVisible");
            NotifyPropertyChanged("SampleBorderVisible");
            NotifyPropertyChanged("SampleBorderDotVisible");
            NotifyPropertyChanged("SampleBorderDashVisible");
            NotifyPropertyChanged("SampleBorderDoubleVisible");
            this.SelectedTextOrientation = styleSett.SelectedTextOrientation;
            this.SelectedBorderStyle = styleSett.SelectedBorderStyle;
        }

        public string SelectedFormat
        {
            get { return styleSett.SelectedFormat; }
            set
            {
                // A null value only switches the caption to the KeyAdd text and returns, leaving
                // styleSett untouched. A name found in the format list clears NewSelectedFormat
                // and resets the caption to the KeyOrowtypeMandatorydel text. Any non-null name,
                // listed or not, is then stored and every control refreshed for it.
                if (value!=null)
                {
                    if (ListOfAvailFormats.Contains(value))
                    {
                        // Clearing the name leaves NewSelectedFormat empty, so
                        // CanExecuteAddDeleteCommand returns false until a new name is entered.
                        NewSelectedFormat = string.Empty;
                        _AddDeleteCaption = LanguageManager.GetLanguageString("KeyOrowtypeMandatorydel");
                        NotifyPropertyChanged("AddDeleteCaption");
                    }
                    styleSett.SelectedFormat = value;
                    NotifyPropertyChanged("SelectedFormat");
                    RefreshAllTheControls();
                }
                else
                {
                    _AddDeleteCaption = LanguageManager.GetLanguageString("KeyAdd");
                    NotifyPropertyChanged("AddDeleteCaption");
                    return;
                }
            }
        }

        public Boolean IsSelectedFormatEditable
        {
            // Judged by NewSelectedFormat, not SelectedFormat; the NewSelectedFormat setter
            // re-raises this property after each change.
            get { return !styleSett.IsSystemStyle(NewSelectedFormat); }
        }

        public string NewSelectedFormat
        {
            get { return styleSett.NewSelectedFormat; }
            set
            {
                styleSett.NewSelectedFormat = value;
                NotifyPropertyChanged("NewSelectedFormat");
                NotifyPropertyChanged("IsSelectedFormatEditable");
            }
        }

        //Format Appearance tab
        public List<string> ListOfFormatItems
        {
            get
            {
                return styleSett.AvailableFormatItems;
            }
        }

        public string SelectedFormatItem
        {
            get { return styleSett.SelectedFormatItem; }
            // Stores the item, then refreshes everything so the view re-reads each style value
            // from styleSett. No separate notice is raised here because RefreshAllTheControls
            // starts with SelectedFormatItem.
            set
            {
                styleSett.SelectedFormatItem = value;
                RefreshAllTheControls();
            }
        }

        public List<string> ListOfAvailHorizontalAlignment
        {
            get { return styleSett.AvailableHorAlignments; }
        }

        public string DownwardsVisible
        {
            get { return _DownwardsVisible; }
            set
            {
                _DownwardsVisible = value;
                NotifyPropertyChanged("DownwardsVisible");
            }
        }

        public string UpwardsVisible
        {
            get { return _UpwardsVisible; }
            set
            {
                _UpwardsVisible = value;
                NotifyPropertyChanged("UpwardsVisible");
            }
        }

        public string HorizontalVisible
        {
            get { return _HorizontalVisible; }
            set
            {
                _HorizontalVisible = value;
                NotifyPropertyChanged("HorizontalVisible");
            }
        }

        public string VerticalVisible
        {
            get { return _VerticalVisible; }
            set
            {
                _VerticalVisible = value;
                NotifyPropertyChanged("VerticalVisible");
            }
        }

        public string SelectedHorAlignment
        {
            get { return styleSett.SelectedHorAlignment; }
            set
            {
                // Both previews depend on the horizontal alignment, and PreviewWordWrap turns off
                // for FILL, so it must be re-raised here too.
                styleSett.SelectedHorAlignment = value;
                NotifyPropertyChanged("SelectedHorAlignment");
                NotifyPropertyChanged("PreviewHorizontalAlignment");
                NotifyPropertyChanged("PreviewWordWrap");
            }
        }

        public List<string> ListOfAvailVerticalAlignment
        {
            get { return styleSett.AvailableVerAlignments; }
        }

        public string SelectedVerAlignment
        {
            get { return styleSett.SelectedVerAlignment; }
            set
            {
                styleSett.SelectedVerAlignment = value;
                NotifyPropertyChanged("SelectedVerAlignment");
                NotifyPropertyChanged("PreviewVerticalAlignment");
            }
        }

        public List<string> ListOfWordWrapFormats
        {
            get { return styleSett.AvailableWordWraps; }
        }

        public string SelectedWordWrap
        {
            get { return styleSett.SelectedWordWrap; }
            set
            {
                styleSett.SelectedWordWrap = value;
                NotifyPropertyChanged("SelectedWordWrap");
                NotifyPropertyChanged("PreviewWordWrap");
            }
        }

        public List<string> ListOfTextOrientations
        {
            get { return styleSett.AvailableTextOrientations; }
        }

        public string SelectedTextOrientation
        {
            get { return styleSett.SelectedTextOrientation; }
            set
            {
                // Writes the setting first, then sets exactly one of the four orientation
                // visibility strings to "Visible", each assignment raising its own notice.
                // RefreshAllTheControls calls this setter with the current value only to recompute
                // these strings.
                styleSett.SelectedTextOrientation = value;
                if (value == "UPWARD")
                {
                    UpwardsVisible = "Visible";
                    DownwardsVisible = "Hidden";
                    HorizontalVisible = "Hidden";
                    VerticalVisible = "Hidden";
                }
                else if (value == "DOWNWARD")
                {
                    UpwardsVisible = "Hidden";
                    DownwardsVisible = "Visible";
                    HorizontalVisible = "Hidden";
                    VerticalVisible = "Hidden";
                }
                else if (value == "VERTICAL")
                {
                    UpwardsVisible = "Hidden";
                    DownwardsVisible = "Hidden";
                    HorizontalVisible = "Hidden";
                    VerticalVisible = "Visible";
                }
                else
                {
                    UpwardsVisible = "Hidden";
                    DownwardsVisible = "Hidden";
                    HorizontalVisible = "Visible";
                    VerticalVisible = "Hidden";
                }
                NotifyPropertyChanged("SelectedTextOrientation");
            }
        }

        public List<string> ListOfPatternStyles
        {
            get { return styleSett.AvailablePatternStyles; }
        }

        public Model.Classes.BorderStyle[] PatternStyleList
        {
            get { return styleSett.PatternStyleList; }
        }


        public int SelectedPatternStyle
        {
            get { return styleSett.SelectedPatternStyle; }
            set
            {
                styleSett.SelectedPatternStyle = value;
                NotifyPropertyChanged("SelectedPatternStyle");
                NotifyPropertyChanged("PatternStyleEnabled");
            }
        }

        public Boolean PatternStyleEnabled
        {
            // Only pattern code 0 disables pattern options, and while this is false the background
            // preview shows "White".
            get { return (this.SelectedPatternStyle != 0); }
        }

        public List<string> ListOfAvailFontNames
        {
            get { return styleSett.AvailableFontNames; }
        }

        public string SelectedFontName
        {
            get { return styleSett.SelectedFontName; }
            set
            {
                styleSett.SelectedFontName = value;
                NotifyPropertyChanged("SelectedFontName");
            }
        }

        public List<string> ListOfAvailFontSizes
        {
            get { return styleSett.AvailableFontSizes; }
        }

        public string SelectedFontSize
        {
            get { return styleSett.SelectedFontSize; }
            set
            {
                styleSett.SelectedFontSize = value;
                NotifyPropertyChanged("SelectedFontSize");
            }
        }

        public List<string> ListOfAvailBoldStyles
        {
            get { return styleSett.AvailableBoldStyles; }
        }

        public string SelectedBoldStyle
        {
            get { return styleSett.SelectedBoldStyle; }
            set
            {
                styleSett.SelectedBoldStyle = value;
                NotifyPropertyChanged("SelectedBoldStyle");
                NotifyPropertyChanged("PreviewFontBold");
            }
        }

        public List<string> ListOfAvailItalicStyles
        {
            get { return styleSett.AvailableItalicStyles; }
        }

        public string SelectedItalicStyle
        {
            get { return styleSett.SelectedItalicStyle; }
            set
            {
                styleSett.SelectedItalicStyle = value;
                NotifyPropertyChanged("SelectedItalicStyle");
                NotifyPropertyChanged("PreviewFontItalic");
            }
        }

        public List<string> ListOfBorderStyle
        {
            get { return styleSett.AvailableBorderStyles; }
        }

        public Model.Classes.BorderStyle[] BorderStyleList
        {
            get { return styleSett.BorderStyleList; }
        }

        public string SampleBorderVisible
        {
            get { return _SampleBorderVisible; }
            set
            {
                _SampleBorderVisible = value;
                NotifyPropertyChanged("SampleBorderVisible");
            }
        }

        public string SampleBorderDotVisible
        {
            get { return _SampleBorderDotVisible; }
            set
            {
                _SampleBorderDotVisible = value;
                NotifyPropertyChanged("SampleBorderDotVisible");
            }
        }

        public string SampleBorderDashVisible
        {
            get { return _SampleBorderDashVisible; }
            set
            {
                _SampleBorderDashVisible = value;
                NotifyPropertyChanged("SampleBorderDashVisible");
            }
        }

        public string SampleBorderDoubleVisible
        {
            get { return _SampleBorderDoubleVisible; }
            set
            {
                _SampleBorderDoubleVisible = value;
                NotifyPropertyChanged("SampleBorderDoubleVisible");
            }
        }


        public int SelectedBorderStyle
        {
            get { return styleSett.SelectedBorderStyle; }
            set
            {
                // Stores the code, then sets the sample flags with the same 5/6/8 mapping as the
                // constructor, and re-raises BorderStyleEnabled and PreviewBorderStyle, which both
                // derive from the code. Example: 6 makes only SampleBorderDashVisible "Visible"
                // and gives PreviewBorderStyle 1.
                styleSett.SelectedBorderStyle = value;
                if (value == 5)
                {
                    SampleBorderVisible = "Hidden";
                    SampleBorderDotVisible = "Visible";
                    SampleBorderDashVisible = "Hidden";
                    SampleBorderDoubleVisible = "Hidden";
                }
                else if (value == 6)
                {
                    SampleBorderVisible = "Hidden";
                    SampleBorderDotVisible = "Hidden";
                    SampleBorderDashVisible = "Visible";
                    SampleBorderDoubleVisible = "Hidden";
                }
                else if (value == 8)
                {
                    SampleBorderVisible = "Hidden";
                    SampleBorderDotVisible = "Hidden";
                    SampleBorderDashVisible = "Hidden";
                    SampleBorderDoubleVisible = "Visible";
                }
                else
                {
                    SampleBorderVisible = "Visible";
                    SampleBorderDotVisible = "Hidden";
                    SampleBorderDashVisible = "Hidden";
                    SampleBorderDoubleVisible = "Hidden";
                }
                NotifyPropertyChanged("SelectedBorderStyle");
                NotifyPropertyChanged("BorderStyleEnabled");
                NotifyPropertyChanged("PreviewBorderStyle");
            }
        }

        public Boolean BorderStyleEnabled
        {
            // Only code 0 disables border options; codes 1 and 2 are enabled yet fold into the
            // same preview value 0 as code 0.
            get { return this.SelectedBorderStyle != 0; }
        }

        public int PatternForeColour
        {
            // Backed by the settings' ForegroundColour; no preview reads it, so only its own
            // notice is raised.
            get { return styleSett.ForegroundColour; }
            set
            {
                styleSett.ForegroundColour = value;
                NotifyPropertyChanged("PatternForeColour");
            }
        }

        public int PatternBackColour
        {
            get { return styleSett.BackgroundColour; }
            set
            {
                styleSett.BackgroundColour = value;
                NotifyPropertyChanged("PatternBackColour");
                // Re-raised because the background preview shows this colour while a pattern style
                // is selected.
                NotifyPropertyChanged("PreviewBackgroundColour");
            }
        }

        public int FontColour
        {
            get { return styleSett.FontColour; }
            set
            {
                styleSett.FontColour = value;
                NotifyPropertyChanged("FontColour");
                NotifyPropertyChanged("PreviewFontColour");
            }
        }

        public int BorderColour
        {
            get { return styleSett.BorderColour; }
            set
            {
                styleSett.BorderColour = value;
                NotifyPropertyChanged("BorderColour");
                NotifyPropertyChanged("PreviewBorderColour");
            }
        }

        public string VerticalSampleText
        {
            get
            {
                // Splits the localized sample text into one-character strings joined by
                // Environment.NewLine so it reads top to bottom; e.g. "Abc" becomes "A", "b" and
                // "c" on three lines.
                return String.Join(Environment.NewLine, LanguageManager.GetLanguageString("KeySampleText").Select(c => new string(c, 1)).ToArray());
            }
        }

        #endregion

        #region Commands method
        public override bool CanExecuteOkCommand(object parameter)
        {
            return true;
        }

        public override void ExecuteOKCommand(object parameter)
        {
            // The base OK handling completes before SaveSettings is called.
            base.ExecuteOKCommand(parameter);
            styleSett.SaveSettings();
        }

        public Boolean CanExecuteAddDeleteCommand(object parameter)
        {
            // && binds tighter than ||, so the command is off when both SelectedFormat and
            // NewSelectedFormat are system styles, or whenever NewSelectedFormat is empty.
            // Example: a system SelectedFormat with a non-empty, non-system NewSelectedFormat
            // enables it.
            if (styleSett.IsSystemStyle(SelectedFormat) && styleSett.IsSystemStyle(NewSelectedFormat)
                || NewSelectedFormat.Length == 0)
                return false;
            return true;
        }

        public void ExecuteAddDeleteCommand(object parameter)
        {
            // Chooses by comparing the caption with freshly fetched language strings, so the
            // caption must hold one of them exactly. If it matches neither, nothing is added or
            // deleted, but the format notices are still raised. After an add, the caption goes
            // back to the KeyOrowtypeMandatorydel text, so the next press calls
            // DeleteExistingFormat.
            if (_AddDeleteCaption == LanguageManager.GetLanguageString("KeyOrowtypeMandatorydel"))
            {
                styleSett.DeleteExistingFormat();
            }
            else if (_AddDeleteCaption == LanguageManager.GetLanguageString("KeyAdd"))
            {
                styleSett.AddNewFormat();
                _AddDeleteCaption = LanguageManager.GetLanguageString("KeyOrowtypeMandatorydel");
                NotifyPropertyChanged("AddDeleteCaption");
            }
            NotifyPropertyChanged("SelectedFormat");
            // Makes the view re-read a fresh copy of the format list that includes the added or
            // removed format.
            NotifyPropertyChanged("ListOfAvailFormats");
        }

        public Boolean CanResetFormatItem(object parameter)
        {
            return true;
        }

        public void ExecuteResetFormatItem(object parameter)
        {
            // Resets the current item in the settings, then re-announces every property, since any
            // style value may have changed.
            styleSett.ResetItem();
            RefreshAllTheControls();
        }
        public Boolean CanResetAllFormatItem(object parameter)
        {
            return true;
        }

        public void ExecuteResetAllFormatItem(object parameter)
        {
            // Same as the single-item reset, but resets every item through ResetAllItems.
            styleSett.ResetAllItems();
            RefreshAllTheControls();
        }

        #endregion
    }
}
