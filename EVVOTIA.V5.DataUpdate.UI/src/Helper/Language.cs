/*
 * Turns a localized text with {n} placeholders into a WPF DockPanel. Plain text pieces become XAML
 * text controls with their characters escaped, and each placeholder is replaced by the caller's
 * XAML control string of the same index. The result is wrapped in the DockPanel template and
 * parsed by XamlReader. Surplus placeholders are removed and surplus controls are appended at the
 * end. Null comes back for empty text or a failed parse.
 */
using EVVOTIA.V5.Core.UI.ErrorHandling;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml;

namespace EVVOTIA.V5.DataUpdate.UI.Helper
{
    public class Language
    {
        /// <summary>
        /// {0} receives the text with its characters that are special in XAML escaped.
        /// </summary>
        static string _XamlTextBlock = "<TextBlock Text=\"{0}\" Margin='2,0' Style='{DynamicResource ResourceKey=TBDataUpdateDBInfo1}' VerticalAlignment='Center' />";

        static string _DocpPanelXaml = "<DockPanel xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' xmlns:Styles='clr-namespace:EVVOTIA.V5.Shared.UI.Styles;assembly=EVVOTIA.V5.Shared.UI.Styles' xmlns:syncfusion='http://schemas.syncfusion.com/wpf' LastChildFill='False' MinHeight='25' VerticalAlignment='Stretch'>{0}</DockPanel>";

        public static DockPanel FormatTextWithControls(string textToFormat, List<string> controls, string textControl = null)
        {
            //check for parameters
            if (String.IsNullOrEmpty(textToFormat)) { return null; }
            //Try to convert text in to DockPanel
            if (!textToFormat.Contains(@"{")) { return FormatOnlyText(textToFormat); }
            //check if the text control is specified set default
            if (String.IsNullOrEmpty(textControl) || (textControl.StartsWith("<TextBlock") && !textControl.Contains("Text='{0}'")) || (textControl.StartsWith("<Label") && !textControl.Contains("Content='{0}'"))) { textControl = _XamlTextBlock; }
            if (controls == null || controls.Count == 0) { return FormatOnlyText(textToFormat, textControl); }
            //count the occurrence of the { percentage in the text to format
            int controlPlaceHoldersCount = textToFormat.Count(t => t.Equals('{'));
            // The count above is of '{' characters, not whole tokens. With fewer controls, the
            // range starts at controls.Count and is as long as that count: 1 control and 3
            // placeholders give 1, 2, 3. Each " {i}" is removed only where a space precedes it.
            if (controls.Count < controlPlaceHoldersCount)
            {
                List<int> mismatchList = Enumerable.Range(controls.Count, controls.Count + (controlPlaceHoldersCount - controls.Count)).ToList();
                mismatchList.ForEach(i => textToFormat = textToFormat.Replace(" {" + i + "}", string.Empty));
                controlPlaceHoldersCount = controls.Count;
            }
            // Example: "Update {0} now" splits on '{' into "Update " and "0} now". The first
            // becomes a text control; the second yields the token {0} followed by a text control
            // for " now".
            List<string> controlsPlaceHoldersList = new List<string>();
            //split the placeholders
            textToFormat.Split('{').ToList().ForEach(t =>
            {
                if (string.IsNullOrEmpty(t)) { return; }
                if (t.Contains("}"))
                {
                    var withBraces = t.Insert(0, "{");
                    var splitStrings = withBraces.Split('}');
                    controlsPlaceHoldersList.Add(splitStrings[0] + "}");
                    if (splitStrings.Length == 2 && !string.IsNullOrEmpty(splitStrings[1].Trim()))
                    {
                        // SecurityElement.Escape turns <, >, &, quotes and apostrophes into
                        // entities, so the text cannot break the template's attribute.
                        controlsPlaceHoldersList.Add(textControl.Replace("{0}", SecurityElement.Escape(splitStrings[1])));
                    }
                    return;
                }
                string text = textControl.Replace("{0}", SecurityElement.Escape(t));
                controlsPlaceHoldersList.Add(text);
            });
            string dockPanelContentString = string.Concat(controlsPlaceHoldersList);
            // Extra controls get " {i}" tokens appended, so 3 controls and 1 placeholder add " {1}
            // {2}" before replacement.
            if (controls.Count > controlPlaceHoldersCount)
            {
                var range = Enumerable.Range(controlPlaceHoldersCount, (controls.Count - controlPlaceHoldersCount));
                var rangeString = range.Select(i => " {" + i + "}");
                dockPanelContentString += string.Concat(rangeString);
                controlPlaceHoldersCount = controls.Count;
            }

            // Control strings go in unescaped, so they must be valid XAML using only the
            // namespaces declared on the DockPanel template.
            Enumerable.ToList(Enumerable.Range(0, controlPlaceHoldersCount)).ForEach(index => dockPanelContentString = dockPanelContentString.Replace("{" + index + "}", controls[index]));
            return LoadDockPanel(dockPanelContentString);
        }
        private static DockPanel FormatOnlyText(string textToFormat)
        {
            return FormatOnlyText(textToFormat, _XamlTextBlock);
        }
        private static DockPanel FormatOnlyText(string textToFormat, string textControl)
        {
            return LoadDockPanel(textControl.Replace("{0}", SecurityElement.Escape(textToFormat)));
        }
        private static DockPanel LoadDockPanel(string content)
        {
            // Parse errors are caught by ExecuteSafely.Catch, whose second delegate gives null as
            // the result.
            return ExecuteSafely.Catch(() =>
            {
                string dockPanelString = _DocpPanelXaml.Replace("{0}", content);
                StringReader stringReader = new StringReader(dockPanelString);
                XmlReader xmlReader = XmlReader.Create(stringReader);
                DockPanel dockPanel = XamlReader.Load(xmlReader) as DockPanel;
                return dockPanel;
            }, () => { return null; });
        }
    }
}
