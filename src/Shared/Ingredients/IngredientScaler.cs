/*
 * Rescales and converts the amounts in ingredient lines, and steps quantities up or down by one.
 * Each line is parsed by the shared IngredientExtractor. The parsed amount, its Extra amount and,
 * when a measurement is present, its Inner amount are multiplied and rescaled through the shared
 * MeasurementConverter, then optionally converted to another measurement system. The line is
 * returned as the text of the parsed sequence.
 */
using System.Collections.Generic;
using Paprika.Shared.Extensions;

namespace Paprika.Shared.Ingredients;

public class IngredientScaler
{
    IngredientExtractor Extractor = IngredientExtractor.Shared;
    MeasurementConverter Converter = MeasurementConverter.Shared;

    public string Scale(string ingredients, Fraction scale, MeasurementSystem? system = null)
    {
        // Each line is handled on its own and the results are joined with "\n".
        var lines = ingredients.Split(StringSeparator.Newlines);

        var outputs = new List<string>();

        foreach (var line in lines)
        {
            outputs.Add(ScaleLine(line, scale, system));
        }

        return string.Join("\n", outputs);
    }

    public string ScaleLine(string ingredient, Fraction scale, MeasurementSystem? system)
    {
        var processedIngredient = Extractor.Extract(ingredient);
        var amount = processedIngredient.Amount;

        // Lines without an amount skip both steps but are still returned as the sequence text
        // rather than the input string.
        if (amount != null)
        {
            // A scale of exactly 1 skips multiplication, so only system conversion can change the
            // line.
            if (scale.ToDouble() != 1.0)
            {
                if (amount.Extra != null)
                {
                    ScaleAmount(amount.Extra, scale);
                }

                // The inner amount is only touched when the outer amount has a measurement.
                if (amount.Inner != null && amount.Measurement != null)
                {
                    ScaleAmount(amount.Inner, scale);
                }

                ScaleAmount(amount, scale);
            }

            if (system != null)
            {
                if (amount.Extra != null)
                {
                    Convert(amount.Extra, system.Value);
                }

                if (amount.Inner != null && amount.Measurement != null)
                {
                    Convert(amount.Inner, system.Value);
                }

                Convert(amount, system.Value);
            }
        }

        return processedIngredient.Sequence.Text;
    }

    public void ScaleAmount(ParsedAmount amount, Fraction scale)
    {
        if (amount.Quantity != null)
        {
            amount.Quantity *= scale;
        }

        if (amount.Range != null)
        {
            amount.Range *= scale;
        }

        // After multiplying, the converter may move the quantity and range into another unit based
        // on MeasurementText. When it does not, Measurement is reset to MeasurementText.
        if (amount.Quantity != null && amount.Measurement != null)
        {
            var (did_convert, quantity, range, measurement) = Converter.RescaleQuantityRange(
                amount.Quantity,
                amount.Range,
                amount.MeasurementText
            );
            if (did_convert)
            {
                amount.Quantity = quantity;
                amount.Range = range;
                amount.Measurement = measurement;
            }
            else
            {
                amount.Measurement = amount.MeasurementText;
            }
        }

        amount.UpdateText();
    }

    /// <summary>
    /// Nothing changes unless the amount has both a quantity and a measurement and the conversion
    /// reports success; only then is the text updated.
    /// </summary>
    public void Convert(ParsedAmount amount, MeasurementSystem system)
    {
        if (amount.Quantity != null && amount.Measurement != null)
        {
            var (success, quantity, range, measurement) = Converter.ConvertSystem(
                amount.Quantity,
                amount.Range,
                amount.MeasurementText,
                system
            );
            if (success)
            {
                amount.Quantity = quantity;
                amount.Range = range;
                amount.Measurement = measurement;
                amount.UpdateText();
            }
        }
    }

    /// <summary>
    /// Blank input becomes "1". A range moves with the quantity, so 2 to 3 becomes 3 to 4. An
    /// amount without a quantity is rewritten unchanged.
    /// </summary>
    public string IncrementQuantity(string text)
    {
        if (text.IsBlank())
        {
            return "1";
        }

        var processedIngredient = Extractor.Extract(text);
        var amount = processedIngredient.Amount;
        if (amount != null)
        {
            if (amount.Quantity != null)
            {
                amount.Quantity += new Fraction(1);

                if (amount.Range != null)
                {
                    amount.Range += new Fraction(1);
                }
            }

            amount.UpdateText();
            return processedIngredient.Sequence.Text;
        }

        return text;
    }

    /// <summary>
    /// Unlike IncrementQuantity, blank input goes straight to the extractor.
    /// </summary>
    public string DecrementQuantity(string text)
    {
        var processedIngredient = Extractor.Extract(text);
        var amount = processedIngredient.Amount;
        if (amount != null)
        {
            if (amount.Quantity != null)
            {
                amount.Quantity -= new Fraction(1);

                // Quantities are clamped at zero. A quantity of 1/2 becomes -1/2 and then 0, and
                // its range is left as it was. A quantity of 1 becomes 0, and its range also drops
                // by 1.
                if (amount.Quantity.ToDouble() < 0)
                {
                    amount.Quantity = new Fraction(0);
                }
                else if (amount.Range != null)
                {
                    amount.Range -= new Fraction(1);
                }
            }

            amount.UpdateText();
            return processedIngredient.Sequence.Text;
        }

        // Text with no amount is returned as given.
        return text;
    }
}
