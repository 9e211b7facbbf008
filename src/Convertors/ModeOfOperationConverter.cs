/*
 * Turns a numeric mode-of-operation value into its display name. A float NaN gives an empty
 * string, and an unset or null value gives null, as does a value that cannot be mapped.
 */
using EVRELIO.SNET.Platform.Common.Entities;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace EVRELIO.EXECUTOR.Subsystem.Workspace.PL.Convertors
{
    class ModeOfOperationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The table is offset by one, so valid inputs run from -1 to 11. For example, -1 gives
            // "Push", 0 gives "No Mode" and 3 gives "Profile Velocity".
            string[] Names = new string[] { "Push", "No Mode", "Profile Position", "Velocity", "Profile Velocity", "Profile Torque", "Unknown", "Home", "Interpolated Position", "Cyclic Synchronous Position", "Cyclic Synchronous Velocity", "Cyclic Synchronous Torque", "In Transition" };
            
            try
            {
                if (value != DependencyProperty.UnsetValue && value != null)
                {
                    // Only a boxed float NaN matches here, because float.Equals requires a float
                    // argument.
                    if (value.Equals(float.NaN))
                    {
                        return string.Empty;
                    }
                    // Text that is not an integer, such as "2.5", makes the parse throw. A value
                    // outside -1..11 makes the index throw. Both are logged, and null is returned.
                    return Names[int.Parse(value.ToString()) + 1];
                }
            }
            catch (Exception ex)
            {
                PlatformDiagnosticLogger.Instance.Logger.Error("ExecutorWorkspace", "ModeOfOperationConverter-->" + ex.Message, ex.StackTrace);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
