/*
 * A WPF value converter that flattens a dictionary of icon lists, keyed by screen ID, into one
 * observable collection of controls for binding. Items are added key by key, in the dictionary's
 * enumeration order, and each list keeps its own order. A null or empty dictionary returns the
 * input unchanged, and so does any failure.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Data;
using EVRELIO.SNET.Platform.Common.Entities;
using EVRELIO.SNETFACE.SNETFaceFramework.Entities.PL.Interfaces;
using EVRELIO.SNETFACE.PLVisualIcons.VisconSNETFaceBase;

namespace EVRELIO.EXECUTOR.Subsystem.Workspace.PL.Convertors
{
    public class IGraphListToVisconControlIfFaceBaseListConv : IValueConverter
    {
        public object Convert(object value, Type targetType,
                              object parameter, CultureInfo culture)
        {
            ObservableCollection<VisconControlIfFaceBase> fnObjMappingList = null;
            try
            {
                // The direct cast throws for any other type, and the catch then returns the
                // original value. A null value casts to null, so the ?.Count check is false and
                // null is returned.
                var fnMappedIcons = (Dictionary<long, List<IGraphRunViscon>>)value;
                if (fnMappedIcons?.Count > 0)
                {
                    fnObjMappingList = new ObservableCollection<VisconControlIfFaceBase>();
                    foreach (long scrID in fnMappedIcons.Keys)
                    {
                        foreach (IGraphRunViscon visconIcon in fnMappedIcons[scrID])
                        {
                            // Here 'as' yields null for an icon that does not derive from
                            // VisconControlIfFaceBase, so that icon appears as a null item rather
                            // than raising an error.
                            fnObjMappingList.Add(visconIcon as VisconControlIfFaceBase);
                        }
                    }
                    return fnObjMappingList;
                }
            }
            catch (Exception ex)
            {
                PlatformDiagnosticLogger.Instance.Logger.Error("ExecutorWorkspace", "IGraphListToGraphMappingEntityConv-->" + ex.Message, ex.StackTrace);
            }
            return (value);
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, CultureInfo culture)
        {
            return (value);
        }
    }
}
