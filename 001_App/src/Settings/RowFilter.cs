using System.Data;

namespace App.Settings
{
 /// <summary>
 /// Base scorer that gives every row 0; subclasses override ScoreRow.
 /// </summary>
 public class RowFilter
 {
  public virtual int ScoreRow(DataRow row)
  {
   return 0;
  }
 }
}
