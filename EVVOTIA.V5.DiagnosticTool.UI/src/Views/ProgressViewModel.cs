namespace EVVOTIA.V5.DiagnosticTool.UI.Views
{
    /// <summary>
    /// What the progress window shows; set once when the window is made.
    /// </summary>
    public class ProgressViewModel
    {
        public ProgressViewModel(string title, string message)
        {
            Title = title;
            Message = message;
        }

        public string Title { get; private set; }

        public string Message { get; private set; }
    }
}
