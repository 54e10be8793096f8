/*
 * Formats number picker values as the number, a space and a fixed unit suffix; for example, value
 * 5 with suffix min shows "5 min".
 */
using System;

using Android.Widget;

namespace Paprika.Android.Timers
{
 public class TimerFormatter : Java.Lang.Object, NumberPicker.IFormatter
 {
  readonly string Suffix;

  public TimerFormatter(string suffix)
  {
   Suffix = suffix;
  }

  public string Format(int value)
  {
   return $"{value} {Suffix}";
  }
 }
}
