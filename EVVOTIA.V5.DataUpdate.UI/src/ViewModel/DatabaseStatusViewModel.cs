/*
 * Holds the bindable display state for one database's status panel: a fixed set of gradient
 * brushes, the panel's main and sub messages, and flags for loading, progress, stopping and error.
 * The constructor stores the code, builds the brushes, resolves an IDataUpdateController from
 * DependencyFactory, freezes every brush field and only then applies the idle state. Because of
 * that order, the brushes are final before anything reads them. Each settable property writes its
 * field and then calls RaisePropertyChanged with its own name, which is how bound views learn of
 * changes. The brush properties and DBCode have no setters and stay fixed after construction.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using EVVOTIA.V5.DataUpdate.UI.Helper;
using EVVOTIA.V5.DataUpdate.UI.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;

namespace EVVOTIA.V5.DataUpdate.UI.ViewModel
{
  public class DatabaseStatusViewModel : ObservableObject
  {
    #region Fields

    private readonly IDataUpdateController _controller;
    /// <summary>
    /// Starts true; within this class only PanelCloseCommand sets it to false.
    /// </summary>
    private bool _panelLoading = true;
    private Visibility _showProgress;
    /// <summary>
    /// This language-string default is replaced by an empty string in SetInitialState before the
    /// constructor returns.
    /// </summary>
    private string _panelMainMessage = LanguageManager.GetLanguageString("KeyDownloading");
    private string _panelSubMessage = string.Empty;
    /// <summary>
    /// Created only so it can be frozen with the others; SetInitialState then replaces it through
    /// the property with the idle brush.
    /// </summary>
    private LinearGradientBrush _progressContainerBackground = new LinearGradientBrush();
    private LinearGradientBrush _progressCellInProgressBrush;
    private LinearGradientBrush _progressCellIdleBrush;
    private string _dbCode;
    private LinearGradientBrush _downloadDBBrush;
    private LinearGradientBrush _installDBBrushBrush;
    private LinearGradientBrush _premarkDBBrushBrush;
    private LinearGradientBrush _downloadUpdateBrush;
    private LinearGradientBrush _installUpdateBrush;
    private LinearGradientBrush _queuedBrush;
    private LinearGradientBrush _errorBrush;
    private LinearGradientBrush _stoppedBrush;
    private LinearGradientBrush _pausedBrush;
    private Visibility _isStopping = Visibility.Hidden;
    private bool _showStoppingAnimation = false;
    private bool _hasError = false;

    #endregion

    #region Constructors

    /// <summary>
    /// dbCode is stored as given, with no check, and DBCode exposes it read-only.
    /// </summary>
    public DatabaseStatusViewModel(string dbCode)
    {
      _dbCode = dbCode;

      _progressCellInProgressBrush = CreateProgressCellInProgressBrush();
      _progressCellIdleBrush = CreateProgressCellIdleBrush();

      _controller = DependencyFactory.Resolve<IDataUpdateController>();

      _downloadDBBrush = CreateDownloadDBBrush();
      _installDBBrushBrush = CreateInstallDBBrush();
      _premarkDBBrushBrush = CreatePremarkDBBrush();
      _downloadUpdateBrush = CreateDownloadUpdateBrush();
      _installUpdateBrush = CreateInstallUpdateBrush();
      _queuedBrush = CreateQueuedBrush();
      _errorBrush = CreateErrorBrush();
      _stoppedBrush = CreateStoppedDBBrush();
      _pausedBrush = CreatePausedDBBrush();

      // A frozen WPF brush can no longer be modified and can be used from threads other than the
      // one that created it. Any later attempt to change one of these brushes throws
      // InvalidOperationException.
      _progressCellInProgressBrush.Freeze();
      _progressCellIdleBrush.Freeze();
      _downloadDBBrush.Freeze();
      _installDBBrushBrush.Freeze();
      _premarkDBBrushBrush.Freeze();
      _downloadUpdateBrush.Freeze();
      _installUpdateBrush.Freeze();
      _queuedBrush.Freeze();
      _errorBrush.Freeze();
      _progressContainerBackground.Freeze();
      _stoppedBrush.Freeze();
      _pausedBrush.Freeze();

      // Runs last, so the idle brush it assigns is already frozen.
      SetInitialState();
    }

    private void SetInitialState()
    {
      // Fields are written directly, so only ProgressContainerBackground raises a notification
      // here; this runs inside the constructor, before any binding can observe the object.
      _showProgress = Visibility.Hidden;
      _panelMainMessage = string.Empty;
      this.ProgressContainerBackground = _progressCellIdleBrush;
    }

    /// <summary>
    /// A gradient brush with no stops renders transparent; this empty brush is the idle look given
    /// to the container background.
    /// </summary>
    private LinearGradientBrush CreateProgressCellIdleBrush()
    {
      LinearGradientBrush myLinearGradientBrush = new LinearGradientBrush();

      return myLinearGradientBrush;
    }

    /// <summary>
    /// Builds a vertical gradient from StartPoint (0.5,1), the bottom centre, to EndPoint (0.5,0),
    /// the top centre. White sits at offset 1, the top, and the colour stop keeps GradientStop's
    /// default offset 0, the bottom. Each brush therefore fades from the given colour at the bottom
    /// to white at the top. ColorConverter.ConvertFromString throws on a string it cannot parse.
    /// </summary>
    private LinearGradientBrush CreateBrush(string colourCode)
    {
      LinearGradientBrush myLinearGradientBrush = new LinearGradientBrush();

      myLinearGradientBrush.StartPoint = new Point(0.5, 1);
      myLinearGradientBrush.EndPoint = new Point(0.5, 0);

      GradientStop gs1 = new GradientStop();
      gs1.Color = Colors.White;
      gs1.Offset = 1;

      myLinearGradientBrush.GradientStops.Add(gs1);

      GradientStop gs2 = new GradientStop();
      gs2.Color = (Color)ColorConverter.ConvertFromString(colourCode);
      myLinearGradientBrush.GradientStops.Add(gs2);

      return myLinearGradientBrush;
    }

    /// <summary>
    /// This and the status brush factories below differ only in the colour string passed to
    /// CreateBrush.
    /// </summary>
    private LinearGradientBrush CreateQueuedBrush()
    {
      return CreateBrush("#FF9933FF");
    }

    private LinearGradientBrush CreateErrorBrush()
    {
      return CreateBrush("#FFE11616");
    }

    private LinearGradientBrush CreateDownloadDBBrush()
    {
      return CreateBrush("#FF66FF66");
    }

    private LinearGradientBrush CreateInstallDBBrush()
    {
      return CreateBrush("#FF99FF99");
    }

    private LinearGradientBrush CreatePremarkDBBrush()
    {
      return CreateBrush("#FF99FF66");
    }

    private LinearGradientBrush CreateDownloadUpdateBrush()
    {
      return CreateBrush("#FFB2FF66");
    }

    private LinearGradientBrush CreateInstallUpdateBrush()
    {
      return CreateBrush("#FFCCFF99");
    }

    private LinearGradientBrush CreateStoppedDBBrush()
    {
      return CreateBrush("#FFFF6666");
    }

    private LinearGradientBrush CreatePausedDBBrush()
    {
      return CreateBrush("#FFFF66FF");
    }

    private LinearGradientBrush CreateProgressCellInProgressBrush()
    {
      LinearGradientBrush myLinearGradientBrush = new LinearGradientBrush();

      // Create a gradient that transitions from Yellow to Orange to Blue 
      // to Green and then to Red along the diagonal. 

      // Set the start and end points of the gradient (the diagonal).
      // (0,0) corresponds to the upper-left corner of the gradient area.
      // (1,1) corresponds to the lower-right corner of the gradient area.
      myLinearGradientBrush.StartPoint = new Point(0, 0);
      // Unlike CreateBrush, the five stops here are evenly spaced at offsets 0, 0.25, 0.5, 0.75
      // and 1.
      myLinearGradientBrush.EndPoint = new Point(1, 1);

      GradientStop gs1 = new GradientStop();
      gs1.Color = Colors.Yellow;
      gs1.Offset = 0;
      myLinearGradientBrush.GradientStops.Add(gs1);

      GradientStop gs2 = new GradientStop();
      gs2.Color = Colors.Orange;
      gs2.Offset = 0.25;
      myLinearGradientBrush.GradientStops.Add(gs2);

      GradientStop gs3 = new GradientStop();
      gs3.Color = Colors.Blue;
      gs3.Offset = 0.5;
      myLinearGradientBrush.GradientStops.Add(gs3);

      GradientStop gs4 = new GradientStop();
      gs4.Color = Colors.Green;
      gs4.Offset = 0.75;
      myLinearGradientBrush.GradientStops.Add(gs4);

      GradientStop gs5 = new GradientStop();
      gs5.Color = Colors.Red;
      gs5.Offset = 1;
      myLinearGradientBrush.GradientStops.Add(gs5);

      return myLinearGradientBrush;
    }
    #endregion

    #region Properties

    public bool ShowStoppingAnimation
    {
      get { return _showStoppingAnimation; }
      set { _showStoppingAnimation = value; RaisePropertyChanged("ShowStoppingAnimation"); }
    }

    public Visibility IsStopping
    {
      get { return _isStopping; }
      set { _isStopping = value; RaisePropertyChanged("IsStopping"); }
    }

    public string DBCode
    {
      get { return _dbCode; }
    }

    public bool PanelLoading
    {
      get { return _panelLoading; }
      set { _panelLoading = value; RaisePropertyChanged("PanelLoading"); }
    }

    public Visibility ShowProgress
    {
      get { return _showProgress; }
      set { _showProgress = value; RaisePropertyChanged("ShowProgress"); }
    }

    /// <summary>
    /// This and the other brush properties without setters raise no notification; they return the
    /// same frozen instances for the object's lifetime.
    /// </summary>
    public LinearGradientBrush ProgressCellInProgressBrush
    {
      get { return _progressCellInProgressBrush; }
    }

    public LinearGradientBrush ProgressCellIdleBrush
    {
      get { return _progressCellIdleBrush; }
    }

    /// <summary>
    /// The only brush property with a setter; SetInitialState starts it as the idle brush.
    /// </summary>
    public LinearGradientBrush ProgressContainerBackground
    {
      get { return _progressContainerBackground; }
      set { _progressContainerBackground = value; RaisePropertyChanged("ProgressContainerBackground"); }
    }

    public LinearGradientBrush DownloadDBBrush
    {
      get { return _downloadDBBrush; }
    }

    public LinearGradientBrush InstallDBBrushBrush
    {
      get { return _installDBBrushBrush; }
    }

    public LinearGradientBrush PremarkDBBrushBrush
    {
      get { return _premarkDBBrushBrush; }
    }

    public LinearGradientBrush DownloadUpdateBrush
    {
      get { return _downloadUpdateBrush; }
    }

    public LinearGradientBrush InstallUpdateBrush
    {
      get { return _installUpdateBrush; }
    }


    public LinearGradientBrush QueuedBrush
    {
      get { return _queuedBrush; }
    }

    public LinearGradientBrush ErrorBrush
    {
      get { return _errorBrush; }
    }

    public LinearGradientBrush StoppedBrush
    {
      get { return _stoppedBrush; }
    }

    public LinearGradientBrush PausedBrush
    {
      get { return _pausedBrush; }
    }

    public string PanelMainMessage
    {
      get { return _panelMainMessage; }
      set { _panelMainMessage = value; RaisePropertyChanged("PanelMainMessage"); }
    }

    public string PanelSubMessage
    {
      get { return _panelSubMessage; }
      set { _panelSubMessage = value; RaisePropertyChanged("PanelSubMessage"); }
    }
    #endregion

    #region Commands

    /// <summary>
    /// Each read of this property builds a new RelayCommand, whose action only sets PanelLoading to
    /// false and so raises its notification.
    /// </summary>
    public ICommand PanelCloseCommand
    {
      get
      {
        return new RelayCommand((Action)(() =>
        {
          this.PanelLoading = false;
        }));
      }
    }

    public ICommand ChangeSubMessageCommand
    {
      get
      {
        return new RelayCommand((Action)(() =>
        {
          // The KeyMessageWithHolder language string is formatted with DateTime.Now as its only
          // argument, {0}, in the current culture's default date-time form.
          PanelSubMessage = System.String.Format(LanguageManager.GetLanguageString("KeyMessageWithHolder"), System.DateTime.Now);
        }));
      }
    }

    public bool HasError
    {
      get { return _hasError; }
      set { _hasError = value; RaisePropertyChanged("HasError"); }
    }

    #endregion
  }
}
