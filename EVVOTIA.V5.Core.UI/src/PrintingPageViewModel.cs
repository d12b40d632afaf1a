/*
 * Backs the printing tab, passing header and footer texts, style code lists and selections through
 * to the printing settings model. Six focus commands record which of the left, centre and right
 * header or footer boxes was last focused. Two insert commands then append the chosen style's
 * printing code to that box. Choosing a header or footer style code makes the model refresh its
 * label text, and the setter re-raises the dependent properties so the number list and the second
 * combo's enabled state update. The constructor ends with Load, and Save hands the edited values
 * back to the model.
 */
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;
using EVVOTIA.V5.Shared.Configuration;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using System.Collections.Generic;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// This class just holds a reference to the Print model.
    /// The corresponding view just then binds its controls to the properties of the model.
    /// </summary>
    public class PrintingPageViewModel : TabPageViewModel
    {
        private IPrintingSettings _printSett;
        /// <summary>
        /// Values 1 to 3 mean the left, centre and right header boxes; 4 to 6 mean the left, centre
        /// and right footer boxes. The insert commands use it to decide which text receives a code.
        /// </summary>
        private int TxtBoxFocussed;

        /// <summary>
        /// Constructor.
        /// </summary>
        public PrintingPageViewModel(string headerKey, IPrintingSettings printSett)
        {
            _header = headerKey;
            _isEnabled = true;
            _printSett = printSett;

            // Starts at the left header, so an insert before any box has been focused goes there.
            this.TxtBoxFocussed = 1;//by default left header selected
            // Running this command marks box 1 as the current target. The other five focus
            // commands below do the same for boxes 2 to 6.
            this.leftHeaderTxtFocused = new DelegateCommand((txtBoxFocussed) =>
            {
                this.TxtBoxFocussed = 1;
            }, (txtBoxFocussed) =>
            {
                return true;
            });

            this.CentreHeaderTxtFocused = new DelegateCommand((txtBoxFocussed) =>
            {
                this.TxtBoxFocussed = 2;
            }, (txtBoxFocussed) =>
            {
                return true;
            });

            this.RightHeaderTxtFocused = new DelegateCommand((txtBoxFocussed) =>
            {
                this.TxtBoxFocussed = 3;
            }, (txtBoxFocussed) =>
            {
                return true;
            });

            this.leftFooterTxtFocused = new DelegateCommand((txtBoxFocussed) =>
            {
                this.TxtBoxFocussed = 4;
            }, (txtBoxFocussed) =>
            {
                return true;
            });

            this.CentreFooterTxtFocused = new DelegateCommand((txtBoxFocussed) =>
            {
                this.TxtBoxFocussed = 5;
            }, (txtBoxFocussed) =>
            {
                return true;
            });

            this.RightFooterTxtFocused = new DelegateCommand((txtBoxFocussed) =>
            {
                this.TxtBoxFocussed = 6;
            }, (txtBoxFocussed) =>
            {
                return true;
            });

            //holds the combo header and header label text
            this.InsertHeaderFormat = new DelegateCommand((InsertHdr) =>
            {
                // An empty code inserts nothing.
                if (_printSett.GetHeaderStylePrintingCode.Length > 0)
                {
                    // Only values 1 to 3 are handled. If a footer box was focused last, the header
                    // insert does nothing.
                    switch (this.TxtBoxFocussed)
                    {
                        case 1: //left header

                            // A non-empty text just gets the code appended. An empty left header
                            // gets the "&L" section prefix first, so code X becomes "&LX". The
                            // centre and right cases use "&C" and "&R" the same way.
                            if (this.LeftHeader.Length > 0) { this.LeftHeader = this.LeftHeader + _printSett.GetHeaderStylePrintingCode; }
                            else { this.LeftHeader = "&L" + _printSett.GetHeaderStylePrintingCode; }
                            break;

                        case 2: //centre header
                            if (this.CentreHeader.Length > 0) { this.CentreHeader = this.CentreHeader + _printSett.GetHeaderStylePrintingCode; }
                            else { this.CentreHeader = "&C" + _printSett.GetHeaderStylePrintingCode; }
                            break;

                        case 3: //right header
                            if (this.RightHeader.Length > 0) { this.RightHeader = this.RightHeader + _printSett.GetHeaderStylePrintingCode; }
                            else { this.RightHeader = "&R" + _printSett.GetHeaderStylePrintingCode; }
                            break;
                    }
                }
            }, (InsertHdr) =>
            {
                return true;
            });

            //holds the combo footer and footer label text
            this.InsertFooterFormat = new DelegateCommand((InsertFtr) =>
            {
                // An empty footer code inserts nothing.
                if (_printSett.GetFooterStylePrintingCode.Length > 0)
                {
                    // Only values 4 to 6 are handled. A header focus makes the footer insert do
                    // nothing.
                    switch (this.TxtBoxFocussed)
                    {
                        case 4: //left footer

                            // Unlike the header cases, an empty footer gets the bare code with no
                            // section prefix.
                            if (this.LeftFooter.Length > 0) { this.LeftFooter = this.LeftFooter + _printSett.GetFooterStylePrintingCode; }
                            else { this.LeftFooter = _printSett.GetFooterStylePrintingCode; }
                            break;

                        case 5: //centre footer

                            if (this.CentreFooter.Length > 0) { this.CentreFooter = this.CentreFooter + _printSett.GetFooterStylePrintingCode; }
                            else { this.CentreFooter = _printSett.GetFooterStylePrintingCode; }
                            break;

                        case 6: //right footer

                            if (this.RightFooter.Length > 0) { this.RightFooter = this.RightFooter + _printSett.GetFooterStylePrintingCode; }
                            else { this.RightFooter = _printSett.GetFooterStylePrintingCode; }
                            break;
                    }
                }
            }, (InsertFtr) =>
            {
                return true;
            });

            // Load runs after all commands are assigned. Its bool result is ignored here.
            this.Load();
        }



        #region Public tab methods
        public DelegateCommand InsertHeaderFormat { get; set; }
        public DelegateCommand InsertFooterFormat { get; set; }
        

        public DelegateCommand leftHeaderTxtFocused { get; set; }
        public DelegateCommand CentreHeaderTxtFocused { get; set; }
        public DelegateCommand RightHeaderTxtFocused { get; set; }

        public DelegateCommand leftFooterTxtFocused { get; set; }
        public DelegateCommand CentreFooterTxtFocused { get; set; }
        public DelegateCommand RightFooterTxtFocused { get; set; }

        #endregion

        #region Public properties bound to Form - language
        //Tab text
        public override string Header
        {
            get
            {
                return LanguageManager.GetLanguageString(_header);
            }
        }

        public override bool TabEnabled
        {
            get
            {
                return _isEnabled;
            }
        }

        /// <summary>
        /// This setter raises no change notice itself. SelectedHeaderStyleCode raises
        /// HeaderLabelDesc after updating it.
        /// </summary>
        public string HeaderLabelDesc
        {
            get 
            {
                return _printSett.GetHeaderLabelDesc;
            }
            set
            {
                _printSett.GetHeaderLabelDesc=value;
            }
        }

        /// <summary>
        /// This setter raises no change notice itself. SelectedFooterStyleCode raises
        /// FooterLabelDesc after updating it.
        /// </summary>
        public string FooterLabelDesc
        {
            get
            {
                return _printSett.GetFooterLabelDesc;
            }
            set
            {
                _printSett.GetFooterLabelDesc = value;
            }
        }
        #endregion

        public override bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// Returns only the source which is hardcoded.
        /// </summary>
        public string FooterSource
        {
            get
            {
                return "Source: EVVOTIA Dynamics Ltd";
            }
        }

        public string FooterLicence
        {
            get
            {
                return _printSett.GetFooterLicence;
            }
        }

        public string LeftHeader
        {
            get
            {
                return _printSett.LeftHeader;
            }
            set
            {
                _printSett.LeftHeader = value;
                OnPropertyChanged("LeftHeader");
            }
        }

        /// <summary>
        /// True only for a non-null, non-empty header label.
        /// </summary>
        public bool IsHeaderCombo2NeedsEnabling
        {
            get
            {
                if (this.HeaderLabelDesc != null && this.HeaderLabelDesc.Length > 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// True only for a non-null, non-empty footer label.
        /// </summary>
        public bool IsFooterCombo2NeedsEnabling
        {
            get
            {
                if (this.FooterLabelDesc != null && this.FooterLabelDesc.Length > 0)
                {
                    return true;
                }

                return false;
            }
        }

        public string CentreHeader
        {
            get
            {
                return _printSett.CentreHeader;
            }
            set
            {
                _printSett.CentreHeader = value;
                OnPropertyChanged("CentreHeader");
            }
        }

        public string RightHeader
        {
            get
            {
                return _printSett.RightHeader;
            }
            set
            {
                _printSett.RightHeader = value;
                OnPropertyChanged("RightHeader");
            }
        }

        public string LeftFooter
        {
            get
            {
                return _printSett.LeftFooter;
            }
            set
            {
                _printSett.LeftFooter = value;
                OnPropertyChanged("LeftFooter");
            }
        }

        public string CentreFooter
        {
            get
            {
                return _printSett.CentreFooter;
            }
            set
            {
                _printSett.CentreFooter = value;
                OnPropertyChanged("CentreFooter");
            }
        }

        public string RightFooter
        {
            get
            {
                return _printSett.RightFooter;
            }
            set
            {
                _printSett.RightFooter = value;
                OnPropertyChanged("RightFooter");
            }
        }

        public List<string> GetAllStyleCodes
        {
            get
            {
                return _printSett.GetAllStyleCodes();
            }
        }

        public string SelectedHeaderStyleCode
        {
           get
           {
               return _printSett.SelectedHeaderStyleCode;
           }
           set
           {
               // Storing the style code first lets the model supply the matching label. The label
               // is then written back through HeaderLabelDesc, and notices go out for the number
               // list, the label and the enabling flag.
               _printSett.SelectedHeaderStyleCode=value;
               OnPropertyChanged("SelectedHeaderStyleCode");
               OnPropertyChanged("GetAllHeaderNumbers");
               this.HeaderLabelDesc = _printSett.GetHeaderLabelDesc;
               OnPropertyChanged("HeaderLabelDesc");
               OnPropertyChanged("IsHeaderCombo2NeedsEnabling");
           }
        }

        public string SelectedFooterStyleCode
        {
            get
            {
                return _printSett.SelectedFooterStyleCode;
            }
            set
            {
                // Follows the same order as SelectedHeaderStyleCode, for the footer number list,
                // label and enabling flag.
                _printSett.SelectedFooterStyleCode = value;
                OnPropertyChanged("SelectedFooterStyleCode");
                OnPropertyChanged("GetAllFooterNumbers");
                this.FooterLabelDesc = _printSett.GetFooterLabelDesc;
                OnPropertyChanged("FooterLabelDesc");
                OnPropertyChanged("IsFooterCombo2NeedsEnabling");
            }
        }

        public List<string> GetAllHeaderNumbers
        {
            get
            {
                // Asked of the model on each read. The notice from SelectedHeaderStyleCode makes
                // the view re-fetch it.
                return _printSett.GetAllHeaderNumbers();
            }
        }

        public List<string> GetAllFooterNumbers
        {
            get
            {
                return _printSett.GetAllFooterNumbers();
            }
        }

        public string SelectedHeaderNumber
        {
            get
            {
                return _printSett.SelectedHeaderNumber;
            }
            set
            {
                _printSett.SelectedHeaderNumber = value;
                OnPropertyChanged("SelectedHeaderNumber");
            }
        }

        public string SelectedFooterNumber
        {
            get
            {
                return _printSett.SelectedFooterNumber;
            }
            set
            {
                _printSett.SelectedFooterNumber = value;
                OnPropertyChanged("SelectedFooterNumber");
            }
        } 

        #region Load Save
        public override bool Load()
        {
            // Returns the model's load result to the caller. The constructor's call discards it.
            return _printSett.LoadSettings();
        }

        public override bool Save()
        {
            // Returns the model's save result.
            return _printSett.SaveSettings();
        }
        #endregion
    }
}
