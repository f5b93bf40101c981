/*
 * Renders a device's lighting output as a horizontal gradient preview. Convert works out which DMX
 * step collection applies from the bound values: a day's local or regular light output for a
 * device, a proximity sensor's or sales object's output for a device, or an output object bound
 * directly. CalcOutput turns that collection into gradient stops, reusing ColorFromDMXConverter
 * and CTCFromDMXConverter per step. A missing sensor or sales-object entry gives a black solid
 * brush; other unmatched cases give a gradient with no stops.
 */
using LogHandler;
using Model;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;

namespace SelneTra.Converters
{
    public class PreviewOutputConverter : IMultiValueConverter
    {
        /// <summary>
        /// Spreads the steps evenly: step i of n sits at offset i/n, and after the last step the
        /// first step's colour is repeated at offset 1 so the strip ends where it began. With four
        /// steps the stops are at 0, 0.25, 0.5, 0.75 and 1.
        /// </summary>
        private object CalcOutput(ObservableCollection<DMXOutput> deviceOutput)
        {
            GradientStopCollection gradientStops = new GradientStopCollection();
            try
            {
                foreach (DMXOutput item in deviceOutput)
                {
                    // Three channels are read as RGB, two as the CTC pair, and one as grey; any
                    // other channel count adds no stop.
                    if (item.Channels == 3)
                    {
                        object converter_result = new ColorFromDMXConverter().Convert(new object[] { item[0], item[1], item[2] }, null, null, null);
                        if (converter_result is SolidColorBrush)
                        {
                            // IndexOf returns the first equal item, so a step equal to an earlier
                            // one reuses that step's offset. The closing stop below depends on
                            // IndexOf of the current item reaching the last index.
                            gradientStops.Add(new GradientStop((converter_result as SolidColorBrush).Color, 1 / (double)deviceOutput.Count * deviceOutput.IndexOf(item)));
                        }
                        if (deviceOutput.IndexOf(item) == deviceOutput.Count - 1)
                        {
                            // The closing stop reads the first step with the current step's
                            // channel layout.
                            converter_result = new ColorFromDMXConverter().Convert(new object[] { deviceOutput.FirstOrDefault()[0], deviceOutput.FirstOrDefault()[1], deviceOutput.FirstOrDefault()[2] }, null, null, null);
                            if (converter_result is SolidColorBrush)
                            {
                                gradientStops.Add(new GradientStop((converter_result as SolidColorBrush).Color, 1));
                            }
                        }
                    }
                    else if (item.Channels == 2)
                    {
                        // The two channels are passed in reverse, so item[1] becomes the
                        // converter's first byte and item[0] its second.
                        object converter_result = new CTCFromDMXConverter().Convert(new object[] { item[1], item[0] }, null, null, null);
                        if (converter_result is SolidColorBrush)
                        {
                            gradientStops.Add(new GradientStop((converter_result as SolidColorBrush).Color, 1 / (double)deviceOutput.Count * deviceOutput.IndexOf(item)));
                        }
                        if (deviceOutput.IndexOf(item) == deviceOutput.Count - 1)
                        {
                            converter_result = new CTCFromDMXConverter().Convert(new object[] { deviceOutput.FirstOrDefault()[1], deviceOutput.FirstOrDefault()[0] }, null, null, null);
                            if (converter_result is SolidColorBrush)
                            {
                                gradientStops.Add(new GradientStop((converter_result as SolidColorBrush).Color, 1));
                            }
                        }
                    }
                    else if (item.Channels == 1)
                    {
                        // A single channel becomes a grey with equal red, green and blue; for
                        // example 200 gives (200, 200, 200).
                        gradientStops.Add(new GradientStop(Color.FromRgb(item[0], item[0], item[0]), 1 / (double)deviceOutput.Count * deviceOutput.IndexOf(item)));
                        if (deviceOutput.IndexOf(item) == deviceOutput.Count - 1)
                        {
                            gradientStops.Add(new GradientStop(Color.FromRgb(deviceOutput.FirstOrDefault()[0], deviceOutput.FirstOrDefault()[0], deviceOutput.FirstOrDefault()[0]), 1));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Log("PreviewOutputConverter CalcOutput" + ex, false);
            }

            // Angle 0 runs the gradient left to right. An exception mid-loop still returns the
            // stops added so far, and an empty collection returns a brush with no stops.
            return new LinearGradientBrush(gradientStops, 0);
        }

        #region IMultiValueConverter Members

        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {

            // This stays empty and is returned as a stopless gradient when no branch produces a
            // brush.
            GradientStopCollection gradientStops = new GradientStopCollection();
            try
            {
                // This branch wins whenever the parameter is a string, even when four values are
                // bound, so the sensor branch below runs only without a string parameter.
                if (value[0] is Device && value[1] is iDay && parameter is string)
                {
                    if ((parameter as string) == "Local")
                    {
                        // The first local output for this device on the day is used. An enabled
                        // one overrides the regular output; a disabled or missing one falls back
                        // to it.
                        LocalLightOutput lo = (value[1] as iDay).LocalOutputs.FirstOrDefault(o => o.DeviceRef.Equals((value[0] as Device).ID));
                        if (lo != null)
                        {
                            if (lo.Enabled)
                            {
                                return CalcOutput(lo.DMX);
                            }
                            else
                            {
                                // Only the first output for the device is checked; if it is not an
                                // OutputLight, the branch falls through to the empty gradient.
                                Output output = (value[1] as iDay).Outputs.FirstOrDefault(o => o.DeviceRef.Equals((value[0] as Device).ID));
                                if (output != null && output is OutputLight)
                                {
                                    return CalcOutput((output as OutputLight).DMX);
                                }
                            }
                        }
                        else
                        {
                            Output output = (value[1] as iDay).Outputs.FirstOrDefault(o => o.DeviceRef.Equals((value[0] as Device).ID));
                            if (output != null && output is OutputLight)
                            {
                                return CalcOutput((output as OutputLight).DMX);
                            }
                        }
                    }
                    else
                    {
                        // Outside "Local" mode the type test sits inside the search, so the first
                        // OutputLight for the device is used even if other output kinds for it
                        // come earlier.
                        var result = (value[1] as iDay).Outputs.FirstOrDefault(o => o.DeviceRef.Equals((value[0] as Device).ID) && o is OutputLight) as OutputLight;
                        if (result != null)
                        {
                            return CalcOutput(result.DMX);
                        }
                    }
                }
                else if (value[0] is Device && value[1] is iDay && value.Length == 4)
                {
                    // value[2] is not read here; value[3] carries the sensor device whose output
                    // is searched.
                    if (value[3] is Device && ((Device)value[3]).Type == DeviceType.ProxSensor)//Sensor Output
                    {
                        Output output = ((iDay)value[1]).Outputs.FirstOrDefault(o => o.DeviceRef.Equals(((Device)value[3]).ID));
                        if (output != null)
                        {
                            // If the sensor's output is not an OutputProximitySensor, the as cast
                            // yields null and the member access throws; that is logged and ends in
                            // the empty gradient. A sensor output with no entry for this device
                            // shows black.
                            var result = (output as OutputProximitySensor).OutputsToApply.FirstOrDefault(o => o.DeviceRef.Equals(((Device)value[0]).ID));
                            if (result == null)
                            {
                                return new SolidColorBrush(Colors.Black);
                            }
                            else
                            {
                                return CalcOutput(result.DMX);
                            }
                        }
                    }
                }
                else if (value[0] is Device && value.Length == 3)
                {
                    // This is reached only when the earlier tests fail, so value[1] need not be an
                    // iDay. The sales object's entry for the device supplies the steps, and if
                    // there is none the preview is black.
                    if (value[2] is QRSalesObject)
                    {
                        OutputLight result = (value[2] as QRSalesObject).OutputsToApply.FirstOrDefault(d => d.DeviceRef.Equals(((Device)value[0]).ID));
                        if (result == null)
                        {
                            return new SolidColorBrush(Colors.Black);
                        }
                        else
                        {
                            return CalcOutput(result.DMX);
                        }
                    }
                }
                else
                {
                    // Fallback for bindings that pass the output itself as the first value. A
                    // Device that failed the branches above lands here and returns the empty
                    // gradient.
                    if (value[0] is OutputLight)
                    {
                        return CalcOutput((value[0] as OutputLight).DMX);
                    }
                    else if (value[0] is LocalLightOutput)
                    {
                        return CalcOutput((value[0] as LocalLightOutput).DMX);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Log("PreviewOutputConverter" + ex, false);
            }

            return new LinearGradientBrush(gradientStops, 0);
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
