/*
 * A WPF value converter that shows the screen name for a control. It reads the control's screen ID
 * and uses it to index the screen configuration's screen collection, then returns that entry's
 * Name.
 */
using EVRELIO.SNET.Platform.Common.Entities;
using System;
using System.Globalization;
using System.Windows.Data;
using EVRELIO.SNETFACE.PLVisualIcons.VisconSNETFaceBase;
using EVRELIO.EXECUTOR.Subsystem.BusinessFramework.Managers;

namespace EVRELIO.EXECUTOR.Subsystem.Workspace.PL.Convertors
{
    public class GraphScreenIDToScreenNameConv : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string fnText = string.Empty;
            try
            {               
                // A value that is not this control type becomes null here, and the next line then
                // throws. That exception, like any other from the lookup, is logged, and an empty
                // string is returned.
                var objViscon = value as VisconControlIfFaceBase;
                fnText = ScreenManager.Instance.GetScreenConfiguration().ScreenCollection[objViscon.GetScreenID()].Name;
            }
            catch (Exception ex)
            {
                PlatformDiagnosticLogger.Instance.Logger.Error("ExecutorWorkspace", "GraphScreenIDToScreenNameConv-->" + ex.Message, ex.StackTrace);
            }
            return fnText;
        }

        /// <summary>
        /// Nothing converts back: the value is passed through unchanged.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
