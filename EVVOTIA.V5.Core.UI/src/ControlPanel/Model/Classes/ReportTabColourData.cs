/*
 * Holds three strings and two integers for a report tab entry and raises PropertyChanged after
 * every property assignment so bound views can refresh. No validation or equality check is made,
 * so assigning the same value still notifies.
 */
#region

using System.ComponentModel;

#endregion

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes
{
  public class ReportTabColourData : INotifyPropertyChanged
  {
    #region Declarations

    private string _sProcShort;
    private string _sXLAFile;
    private string _sProcDesc;
    private int _iColour;
    private int _iProcValue;

    #endregion

    #region INotifyPropertyChanged Implementation

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region NotifyPropertyChanged

    protected void NotifyPropertyChanged(string info)
    {
      // Copying the delegate to a local before the null check means a handler removed on another
      // thread between the check and the call cannot make the invocation hit null.
      PropertyChangedEventHandler WeakReference = PropertyChanged;
      if (WeakReference != null)
      {
        WeakReference(this, new PropertyChangedEventArgs(info));
      }
    }

    #endregion

    #region SProcShort

    public string SProcShort
    {
      get { return _sProcShort; }
      set
      {
        _sProcShort = value;
        // The string passed must match the property name exactly, or listeners watching SProcShort
        // will not hear of the change.
        NotifyPropertyChanged("SProcShort");
      }
    }

    #endregion

    #region SXLA

    public string SXLAFile
    {
      get { return _sXLAFile; }
      set
      {
        _sXLAFile = value;
        NotifyPropertyChanged("SXLAFile");
      }
    }

    #endregion

    #region SProcDesc

    public string SProcDesc
    {
      get { return _sProcDesc; }
      set
      {
        _sProcDesc = value;
        NotifyPropertyChanged("SProcDesc");
      }
    }

    #endregion

    #region IColour

    public int IColour
    {
      get { return _iColour; }
      set
      {
        _iColour = value;
        NotifyPropertyChanged("IColour");
      }
    }

    #endregion

    #region IProcValue

    public int IProcValue
    {
      get { return _iProcValue; }
      set
      {
        _iProcValue = value;
        // Notification follows the field write, so handlers reading IProcValue see the new value.
        NotifyPropertyChanged("IProcValue");
      }
    }

    #endregion
  }
}
