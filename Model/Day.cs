/*
 * Contract for a day's local light outputs, general outputs, fade-in time and read-only identity.
 */
using System;
using System.Collections.ObjectModel;

namespace Model
{
    public interface iDay
    {
        ObservableCollection<LocalLightOutput> LocalOutputs { get; set; }
        ObservableCollection<Output> Outputs { get; set; }
        double FadeInTime { get; set; }
        Guid ID { get; }
    }
}
