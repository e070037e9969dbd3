using System;

namespace App.Settings
{
 /// <summary>
 /// Event data that carries an array of values as given, without copying it.
 /// </summary>
 public class ValueEventArgs : EventArgs
 {
  private object[] values;

  public object[] Values
  {
   get { return values; }
  }

  public ValueEventArgs(object[] values)
  {
   this.values = values;
  }
 }
}
