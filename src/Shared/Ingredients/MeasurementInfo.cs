/*
 * Gives measurement systems a localized title and declares three plain property classes for
 * conversion, threshold and format entries.
 */
using System;
using Paprika.Shared;
using Paprika.Shared.Extensions;
using Paprika.Shared.Managers;

namespace Paprika.Shared.Ingredients;

#region Measurement Info Types

public static class MeasurementSystems
{
    /// <summary>
    /// Only Metric and Standard have a title; any other value gives null.
    /// </summary>
    public static string GetTitle(this MeasurementSystem type)
    {
        switch (type)
        {
            case MeasurementSystem.Metric: return Paprika.Shared.Utils.Localized.Metric;
            case MeasurementSystem.Standard: return Paprika.Shared.Utils.Localized.StandardUS;
            default: return null;
        }
    }
}

internal class MeasurementConversion
{
    public string Measurement { get; set; }
    public MeasurementType Type { get; set; }
    public MeasurementSystem System { get; set; }
    public double Ratio { get; set; }
}

/// <summary>
/// Holds a quantity and the measurement to convert to, with no behavior of its own.
/// </summary>
internal class MeasurementThreshold
{
    public string Measurement { get; set; }
    public double Quantity { get; set; }
    public string ConvertTo { get; set; }
}

internal class MeasurementFormat
{
    public string Measurement { get; set; }
    public string Format { get; set; }
    public string Value { get; set; }
}
#endregion
