/*
 * A horizontal plus/minus control over a decimal value. Each button moves Value by Increment,
 * clamped to MinValue or MaxValue. The label shows Formatter's result, or the plain decimal text
 * when there is no Formatter.
 */
namespace Paprika.Android.Views;

using System;
using global::Android.Content;
using global::Android.Util;
using global::Android.Widget;

public class Stepper : LinearLayout
{
    public Stepper(Context context) : base(context)
    {
        Initialize();
    }

    public Stepper(Context context, IAttributeSet attrs) : base(context, attrs)
    {
        Initialize();
    }

    public Stepper(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
    {
        Initialize();
    }

    ImageButton MinusButton;
    ImageButton PlusButton;
    TextView TextView;

    /// <summary>
    /// The setter refreshes the label but does not clamp, so values outside MinValue..MaxValue are
    /// kept as given.
    /// </summary>
    public decimal Value
    {
        get => _value;
        set
        {
            _value = value;
            UpdateText();
        }
    }
    decimal _value = 0.0M;
    public Func<decimal, string> Formatter { get; set; }

    public decimal MinValue { get; set; } = 0.0M;
    public decimal MaxValue { get; set; } = 1.0M;
    public decimal Increment { get; set; } = 0.1M;

    void Initialize()
    {
        Orientation = Orientation.Horizontal;
        Inflate(Context, Resource.Layout.stepper, this);
        MinusButton = FindViewById<ImageButton>(Resource.Id.minus_button);
        PlusButton = FindViewById<ImageButton>(Resource.Id.plus_button);
        TextView = FindViewById<TextView>(Resource.Id.text_view);
        MinusButton.Click += MinusClicked;
        PlusButton.Click += PlusClicked;
        // With no Formatter yet, this shows 0.0M as "0.0", since decimal keeps its scale.
        UpdateText();
    }

    void PlusClicked(object sender, EventArgs e)
    {
        // Decimal keeps steps exact. From 0.95 with Increment 0.1 this gives 1.05, which is above
        // MaxValue 1.0, so Value becomes 1.0.
        var value = Value + Increment;
        if (value > MaxValue)
        {
            value = MaxValue;
        }
        Value = value;
        UpdateText();
    }

    void MinusClicked(object sender, EventArgs e)
    {
        // From 0.05 with Increment 0.1 this gives -0.05, which is below MinValue 0, so Value
        // becomes 0.
        var value = Value - Increment;
        if (value < MinValue)
        {
            value = MinValue;
        }
        Value = value;
        UpdateText();
    }

    void UpdateText()
    {
        TextView.Text = Formatter != null
            ? Formatter(Value)
            : Value.ToString();
    }
}
