/*
 * Static helpers for conversions, formatting and form controls. They turn numbers, dates and hex
 * text to and from strings, compute 16-bit and 32-bit checksums, move rows between ListBox and
 * DataGridView controls bound to DataTables, and read the registry, build paths and start
 * processes. Most methods wrap their work in a try with an empty catch, so a failure returns
 * whatever the result variable held at that point, often a StringTable value, zero or a partly
 * built result. Several methods build on each other: PadLeftTo feeds HexToUInt32,
 * FormatDecimalParts and HexStringToBytes feed BuildChecksummedValue, and ResolveDataPath reads
 * the shared static SubFolderName.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using App.Resources2;

namespace App.Devices {
  internal class ValueHelper {
      /// <summary>
      /// Resource lookup for this type; DayNameByIndex passes each of its keys through it.
      /// </summary>
      protected static ResourceStrings Resources = new ResourceStrings(typeof(ValueHelper));
      /// <summary>
      /// Shared static setting read by ResolveDataPath. When it is non-empty, it is appended as a
      /// subfolder to the replacement path; when null, the replacement path is used as it is.
      /// </summary>
      public static string SubFolderName = null;
      public static string FormatIPv4Address(uint address) {
          // Takes the four bytes most significant first, so 0xC0A80101 passes 192, 168, 1 and 1 to
          // the StringTable format string.
          return String.Format(StringTable.GetString121(), address >> 24 & 0xff, address >> 16 & 0xff, address >> 8 & 0xff, address >> 0 & 0xff);
      }
      public static string FormatDottedQuad(uint address) {
          // Same byte split and same format string as FormatIPv4Address.
          return String.Format(StringTable.GetString121(), address >> 24 & 0xff, address >> 16 & 0xff, address >> 8 & 0xff, address >> 0 & 0xff);
      }
      public static string IntToStringOrEmpty(int value) {
          // Zero maps to the StringTable.Fv() value instead of a digit; any other value becomes
          // its decimal text, so -5 gives "-5".
          string result = StringTable.Fv();
          try {
              if (value != 0) result = value + "";
          }
          catch {
          }
          return result;
      }
      public static string UnixTimeToDisplayString(long seconds) {
          // The epoch is built with an unspecified Kind and no time zone conversion is made, so
          // the result is the plain sum of seconds from midnight of the 1970 epoch.
          DateTime time = new DateTime(1970, 1, 1, 0, 0, 0);
          try {
              time = time.AddSeconds(seconds);
          }
          catch {
              // AddSeconds throws when the result falls outside the DateTime range; such input is
              // shown as DateTime.MinValue and does not fail.
              time = DateTime.MinValue;
          }
          // The date and time parts are joined with StringTable.Fu(), the same piece that
          // RepeatSeparator repeats.
          return time.ToShortDateString() + StringTable.Fu() + time.ToShortTimeString();
      }
      public static string RepeatSeparator(int count) {
          // Appends StringTable.Fu() count times; a zero or negative count returns the
          // StringTable.f() start value unchanged.
          string result = StringTable.f();
          while (count-- > 0) result = result + StringTable.Fu();
          return result;
      }
      public static string RepeatString(string text, int count) {
          StringBuilder result = new StringBuilder();
          // A zero or negative count skips the loop, and a null text appends nothing on each pass,
          // so both give an empty string.
          try {
              while (count-- > 0) result.Append(text);
          }
          catch {
          }
          return result.ToString();
      }
      public static string PadRightTo(string text, string fill, int length) {
          string result = StringTable.f();
          try {
              // Longer text is cut to length. Shorter text gets the whole fill once per missing
              // character, so "ab" with fill "xy" and length 5 gives "abxyxyxy". Null text or a
              // negative length throws and leaves the StringTable.f() default.
              if (text.Length >= length) result = text.Substring(0, length); else result = text + RepeatString(fill, length - text.Length);
          }
          catch {
          }
          return result;
      }
      public static string PadLeftTo(string text, string fill, int length) {
          string result = StringTable.f();
          try {
              // Mirror of PadRightTo with the fill placed before the text; HexToUInt32 and
              // FormatDecimalParts use it to left-fill digit strings to a fixed width.
              if (text.Length >= length) result = text.Substring(0, length); else result = RepeatString(fill, length - text.Length) + text;
          }
          catch {
          }
          return result;
      }
      public static string PadRightWithSpaces(string text, int length) {
          string result = StringTable.f();
          try {
              // Same truncate-or-pad rule as PadRightTo, but each missing character is filled by
              // one StringTable.Fu() piece from RepeatSeparator.
              if (text.Length >= length) result = text.Substring(0, length); else result = text + RepeatSeparator(length - text.Length);
          }
          catch {
          }
          return result;
      }
      public static string PadLeftWithSpaces(string text, int length) {
          string result = StringTable.f();
          try {
              // Left-padding counterpart of PadRightWithSpaces.
              if (text.Length >= length) result = text.Substring(0, length); else result = RepeatSeparator(length - text.Length) + text;
          }
          catch {
          }
          return result;
      }
      public static DateTime UnixTimeToDateTime(long seconds) {
          // Unlike UnixTimeToDisplayString, an out-of-range value is not caught here, so the
          // AddSeconds exception reaches the caller.
          return new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(seconds);
      }
      public static DateTime ToDateTimeOrMin(object value) {
          DateTime date = DateTime.MinValue;
          try {
              // DBNull, and any value that Convert.ToDateTime rejects, both give
              // DateTime.MinValue, which the FormatDate methods below treat as blank.
              if (value is System.DBNull) date = DateTime.MinValue; else date = Convert.ToDateTime(value);
          }
          catch {
          }
          return date;
      }
      public static uint ToUnixTimeSeconds(object value) {
          DateTime date = DateTime.MinValue;
          try {
              // Same conversion as ToDateTimeOrMin; the resulting date, including MinValue, then
              // goes through ToUnixSeconds.
              if (value is System.DBNull) date = DateTime.MinValue; else date = Convert.ToDateTime(value);
          }
          catch {
          }
          return ToUnixSeconds(date);
      }
      public static string FormatDateOrBlank(DateTime date) {
          string result = StringTable.f();
          try {
              // A date at or before DateTime.MinValue gets the StringTable.FW() placeholder and is
              // not formatted; FormatDateShort uses the same placeholder.
              if (date <= DateTime.MinValue) result = StringTable.FW(); else result = date.ToString(StringTable.Fw());
          }
          catch {
          }
          return result;
      }
      public static string FormatDateTimeCustom(DateTime date) {
          string result = StringTable.f();
          try {
              // Uses its own placeholder and format pair, FX and Fx, apart from the FW and Fw pair
              // of FormatDateOrBlank.
              if (date <= DateTime.MinValue) result = StringTable.FX(); else result = date.ToString(StringTable.Fx());
          }
          catch {
          }
          return result;
      }
      public static string FormatDateShort(DateTime date) {
          string result = StringTable.f();
          try {
              // Uses the same placeholder as FormatDateOrBlank but formats with StringTable.FY().
              if (date <= DateTime.MinValue) result = StringTable.FW(); else result = date.ToString(StringTable.FY());
          }
          catch {
          }
          return result;
      }
      public static DateTime TimeSpanToDateTime(TimeSpan time) {
          DateTime result = DateTime.MinValue;
          try {
              // The base moment is parsed from StringTable.Fy() and the span's total seconds are
              // added to it; a parse or range failure gives DateTime.MinValue.
              // TimeSpanToWeekMinutes reads only the hour and minute of the result.
              result = Convert.ToDateTime(StringTable.Fy());
              result = result.AddSeconds(time.TotalSeconds);
          }
          catch {
              result = DateTime.MinValue;
          }
          return result;
      }
      public static TimeSpan TimeOfDayFromDateTime(DateTime date) {
          try {
              // Seconds and milliseconds are dropped, so 14:25:40 gives a span of 14:25:00.
              return TimeSpan.FromSeconds(date.Hour * 3600 + date.Minute * 60);
          }
          catch {
              return TimeSpan.Zero;
          }
      }
      public static string SelectYesNo(bool condition, ref string result) {
          // Writes the chosen StringTable value into the caller's variable and also returns it.
          if (condition) result = StringTable.GetString164(); else result = StringTable.GetString148();
          return result;
      }
      public static int IntegerPart(double value) {
          // Subtracting the fractional part truncates toward zero: 3.7 gives 3 and -3.7 gives -3.
          double fraction = value - (int)value;
          int integer = (int)(value - fraction);
          return integer;
      }
      public static string BoolToFlagString(bool flag) {
          // Starts from the false value and switches to GetString164() only for true; this is the
          // same pair that SelectYesNo chooses from.
          string result = StringTable.GetString148();

          if (flag) result = StringTable.GetString164();
          return result;
      }
      public static bool IsTrueString(string text) {
          // Exact, case-sensitive match against two accepted strings; IsBooleanTrueString accepts
          // these two and three more.
          bool result = text == StringTable.GetString164() || text == StringTable.FZ();
          return result;
      }
      public static DataRow SelectedRow(ComboBox comboBox) {
          DataRow row = null;
          try {
              // Works only when the items are DataRowView objects, as with a DataTable or DataView
              // data source; any other item type fails the cast, and the method returns null.
              if (comboBox.SelectedItem != null) row = ((DataRowView)comboBox.SelectedItem).Row;
          }
          catch {
          }
          return row;
      }
      public static DataRow SelectedRow(ListBox listBox) {
          DataRow row = null;
          try {
              // Same rule as the ComboBox overload.
              if (listBox.SelectedItem != null) row = ((DataRowView)listBox.SelectedItem).Row;
          }
          catch {
          }
          return row;
      }
      public static void MoveSelectedRow(ListBox source, ListBox target) {
          DataRow row = null;
          try {
              if (source.SelectedItem != null) {
                  // Both controls must be bound directly to DataTables. The row's values are
                  // copied into a new target row before the source row is removed, so a failed add
                  // leaves the source as it was.
                  DataTable targetTable = (DataTable)target.DataSource;
                  DataTable sourceTable = (DataTable)source.DataSource;
                  row = ((DataRowView)source.SelectedItem).Row;
                  targetTable.Rows.Add(row.ItemArray);
                  sourceTable.Rows.Remove(row);
              }
          }
          catch {
          }
      }
      public static void MoveSelectedRow(ListBox source, DataGridView target) {
          DataRow row = null;
          try {
              if (source.SelectedItem != null) {
                  // Same copy-then-remove order as the ListBox-to-ListBox overload, with the
                  // grid's DataSource as the target table.
                  DataTable targetTable = (DataTable)target.DataSource;
                  DataTable sourceTable = (DataTable)source.DataSource;
                  row = ((DataRowView)source.SelectedItem).Row;
                  targetTable.Rows.Add(row.ItemArray);
                  sourceTable.Rows.Remove(row);
              }
          }
          catch {
          }
      }
      /// <summary>
      /// Collects the rows behind the selected cells first, once each, then walks them from the last
      /// to the first while they are removed from the source table.
      /// </summary>
      public static void MoveSelectedCellRows(DataGridView source, ListBox target) {
          DataRow row = null;
          try {
              System.Collections.Generic.List<DataRow> rows = new System.Collections.Generic.List<DataRow>();
              foreach (DataGridViewCell cell in source.SelectedCells) {
                  // The cell's grid row index is used directly as a position in the source
                  // DataTable's Rows, so grid rows must be in table order. Several selected cells
                  // on one row add that row only once.
                  row = ((DataTable)source.DataSource).Rows[cell.RowIndex];
                  if (!rows.Contains(row)) rows.Add(row);
              }
              int index = rows.Count;
              while (index > 0) {
                  index--;
                  row = rows[index];
                  if (row != null) {
                      DataTable targetTable = (DataTable)target.DataSource;
                      DataTable sourceTable = (DataTable)source.DataSource;
                      // All references are taken before any removal, so earlier removals cannot
                      // shift which rows are still to move. An exception stops the loop and keeps
                      // the moves already made.
                      targetTable.Rows.Add(row.ItemArray);
                      sourceTable.Rows.Remove(row);
                  }
              }
          }
          catch {
          }
      }
      public static void MoveSelectedUp(ListBox listBox) {
          DataRow oldRow = null;
          DataRow newRow = null;
          // The ListBox index is used as the DataTable position, so the list must show rows in
          // table order; index 0 is already at the top and is left alone.
          int index = listBox.SelectedIndex;
          try {
              if (listBox.SelectedItem != null && index > 0) {
                  DataTable table = (DataTable)listBox.DataSource;
                  oldRow = ((DataRowView)listBox.SelectedItem).Row;
                  // A new row with the same values is inserted one place higher once the old row
                  // is removed, and then the selection follows it to index - 1.
                  newRow = table.NewRow();
                  newRow.ItemArray = oldRow.ItemArray;
                  table.Rows.Remove(oldRow);
                  table.Rows.InsertAt(newRow, index - 1);
                  listBox.SelectedIndex = index - 1;
              }
          }
          catch {
          }
      }
      public static DataRow CurrentDataRow(DataGridView grid) {
          DataRow row = null;
          BindingManagerBase manager = null;
          try {
              if (grid.CurrentRow != null) {
                  // Reads the row from the BindingContext manager for the grid's DataSource and
                  // DataMember, which is the binding position, not grid.CurrentRow itself. An item
                  // that is not a DataRowView fails the cast and gives null.
                  manager = grid.BindingContext[grid.DataSource, grid.DataMember];
                  row = ((DataRowView)manager.Current).Row;
              }
          }
          catch {
          }
          return row;
      }
      public static void MoveCurrentRowUp(DataGridView grid) {
          DataRow oldRow = null;
          DataRow newRow = null;
          try {
              if (grid.CurrentRow != null) {
                  int rowIndex = grid.CurrentRow.Index;
                  // Row and column are read before the table changes, because removing and
                  // inserting rows rebuilds the bound grid rows.
                  int columnIndex = grid.CurrentCell.ColumnIndex;
                  if (rowIndex > 0) {
                      DataTable table = (DataTable)grid.DataSource;
                      oldRow = CurrentDataRow(grid);
                      newRow = table.NewRow();
                      newRow.ItemArray = oldRow.ItemArray;
                      table.Rows.Remove(oldRow);
                      // Example: current row 3 at column 2 moves to table position 2. The column 2
                      // cell of grid row 3 is deselected, and the one in row 2 is selected and
                      // made current, so the highlight moves with the data.
                      table.Rows.InsertAt(newRow, rowIndex - 1);
                      grid.Rows[rowIndex].Cells[columnIndex].Selected = false;
                      grid.Rows[rowIndex - 1].Cells[columnIndex].Selected = true;
                      grid.CurrentCell = grid[columnIndex, rowIndex - 1];
                  }
              }
          }
          catch {
          }
      }
      public static void MoveCurrentRowDown(DataGridView grid) {
          DataRow oldRow = null;
          DataRow newRow = null;
          try {
              if (grid.CurrentRow != null) {
                  int rowIndex = grid.CurrentRow.Index;
                  int columnIndex = grid.CurrentCell.ColumnIndex;
                  // The last grid row cannot move down, so rowIndex + 1 must be below the grid's
                  // row count.
                  if (rowIndex + 1 < grid.Rows.Count) {
                      DataTable table = (DataTable)grid.DataSource;
                      oldRow = CurrentDataRow(grid);
                      newRow = table.NewRow();
                      newRow.ItemArray = oldRow.ItemArray;
                      table.Rows.Remove(oldRow);
                      table.Rows.InsertAt(newRow, rowIndex + 1);
                      // Checked again against the grid after the table change, before any grid row
                      // is reached by index.
                      if (rowIndex + 1 < grid.Rows.Count) {
                          grid.Rows[rowIndex].Cells[columnIndex].Selected = false;
                          grid.Rows[rowIndex + 1].Cells[columnIndex].Selected = true;
                          grid.CurrentCell = grid[columnIndex, rowIndex + 1];
                      }
                  }
              }
          }
          catch {
          }
      }
      public static void MoveSelectedDown(ListBox listBox) {
          DataRow oldRow = null;
          DataRow newRow = null;
          int index = listBox.SelectedIndex;
          try {
              // Moving down needs a row after the selected one. The copy is inserted at index + 1
              // after the original is removed, which places it one step lower.
              if (listBox.SelectedItem != null && index + 1 < listBox.Items.Count) {
                  DataTable table = (DataTable)listBox.DataSource;
                  oldRow = ((DataRowView)listBox.SelectedItem).Row;
                  newRow = table.NewRow();
                  newRow.ItemArray = oldRow.ItemArray;
                  table.Rows.Remove(oldRow);
                  table.Rows.InsertAt(newRow, index + 1);
                  if (index + 1 < listBox.Items.Count) listBox.SelectedIndex = index + 1;
              }
          }
          catch {
          }
      }
      public static ushort ComputeCrc16(string text) {
          // The register starts at 0 and gets no closing inversion. Only the low byte of each
          // character enters, because value ^ (crc & 0xff) is masked to 0xff.
          ushort crc = 0;
          byte[] parity = {0, 1, 1, 0, 1, 0, 0, 1, 1, 0, 0, 1, 0, 1, 1, 0};
          try {
              crc = 0;
              for (int index = 0; index < text.Length; index++) {
                  ushort value = text[index];
                  value = (ushort)((value ^ crc & 0xff) & 0xff);
                  crc >>= 0x08;
                  // The table lookups for the low and high nibble of value are XORed to decide
                  // whether 0xc001 is folded into the shifted register; value shifted left by 6,
                  // and then by 7 in total, is XORed in afterwards.
                  if ((parity[value & 0xf] ^ parity[value >> 4]) > 0) crc ^= 0xc001;
                  value <<= 0x06;
                  crc = (ushort)(crc ^ value);
                  value <<= 0x01;
                  crc = (ushort)(crc ^ value);
              }
          }
          catch {
          }
          // Null text throws on Length inside the try and returns 0; empty text also returns 0.
          return crc;
      }
      public static ushort ComputeCrc16(byte[] data) {
          // Byte-array form of the string overload. Each byte goes through the same steps, so a
          // string whose characters are all below 0x100 gives the same result as an array of its
          // character codes.
          ushort crc = 0;
          byte[] parity = {0, 1, 1, 0, 1, 0, 0, 1, 1, 0, 0, 1, 0, 1, 1, 0};
          try {
              crc = 0;
              for (int index = 0; index < data.Length; index++) {
                  ushort value = data[index];
                  value = (ushort)((value ^ crc & 0xff) & 0xff);
                  crc >>= 0x08;
                  if ((parity[value & 0xf] ^ parity[value >> 4]) > 0) crc ^= 0xc001;
                  value <<= 0x06;
                  crc = (ushort)(crc ^ value);
                  value <<= 0x01;
                  crc = (ushort)(crc ^ value);
              }
          }
          catch {
          }
          return crc;
      }
      public static uint ComputeCrc32(string text) {
          uint[] table;
          uint bit, index, entry, crc = 0;
          try {
              // The 256-entry table for the reflected polynomial 0xedb88320 is rebuilt on every
              // call. Each entry is its index shifted right eight times, with the polynomial XORed
              // in whenever the bit shifted out is 1.
              table = new uint[256];
              index = 0;
              for (; index < 256; index++) {
                  entry = index;
                  for (bit = 1; bit < 9; bit++) {
                      if ((entry & 1) > 0) entry = (entry >> 1) ^ 0xedb88320;
                      else entry >>= 1;
                  }
                  table[index] = entry;
              }
              // The register starts at 0xffffffff and is returned as it stands after the last
              // character, with no closing inversion, so empty or null text gives 0xffffffff.
              crc = 0xffffffff;
              index = 0;
              // Each character is widened with Convert.ToInt16, which throws for codes above
              // 0x7fff; the exception is caught and the register value reached so far is returned.
              for (; index < text.Length; index++) crc = (uint)((crc >> 0x08) ^ table[(Convert.ToInt16(text[(int)index]) ^ crc) & 0xff]);
          }
          catch {
          }
          return crc;
      }
      public static uint ComputeCrc32(byte[] data) {
          uint[] table;
          uint bit, index, entry, crc = 0;
          try {
              table = new uint[256];
              index = 0;
              for (; index < 256; index++) {
                  entry = index;
                  for (bit = 1; bit < 9; bit++) {
                      if ((entry & 1) > 0) entry = (entry >> 1) ^ 0xedb88320;
                      else entry >>= 1;
                  }
                  table[index] = entry;
              }
              crc = 0xffffffff;
              index = 0;
              // Same table and loop as the string overload, run over bytes, which always fit in an
              // Int16.
              for (; index < data.Length; index++) crc = (uint)((crc >> 0x08) ^ table[(Convert.ToInt16(data[index]) ^ crc) & 0xff]);
          }
          catch {
          }
          return crc;
      }
      public static string FormatDuration(TimeSpan time) {
          // Uses the Hours, Minutes and Seconds components, not the totals, so a span of 1 day
          // 02:03:04 passes 2, 3 and 4 and the day is lost.
          return String.Format(StringTable.Fz(), time.Hours, time.Minutes, time.Seconds);
      }
      public static string FormatHoursMinutes(TimeSpan time) {
          // Days are dropped here as they are in FormatDuration.
          return String.Format(StringTable.fA(), time.Hours, time.Minutes);
      }
      public static string DayNameByIndex(int day) {
          // Indices 0 to 6 each pick their own resource key, which goes through
          // Resources.Localize; any other value returns the StringTable.f() default.
          string result = StringTable.f();
          if (day == 1)
              result = Resources.Localize(StringTable.fa());
          else if (day == 2)
              result = Resources.Localize(StringTable.fB());
          else if (day == 3)
              result = Resources.Localize(StringTable.fb());
          else if (day == 4)
              result = Resources.Localize(StringTable.fC());
          else if (day == 5)
              result = Resources.Localize(StringTable.fc());
          else if (day == 6)
              result = Resources.Localize(StringTable.fD());
          else if (day == 0)
              result = Resources.Localize(StringTable.fd());
          return result;
      }
      public static TimeSpan MinutesToTimeSpan(int minutes) {
          int days, remainder = 0;
          try {
              // 0x5a0 is 1440, the number of minutes in a day. Whole days are discarded and only
              // the remainder becomes the span: 1500 minutes gives 1 day and 60 minutes, so a span
              // of 3600 seconds. A negative input keeps its sign, so -30 gives minus thirty
              // minutes.
              days = minutes / 0x5a0;
              remainder = minutes - days * 0x5a0;
          }
          catch {
          }
          return TimeSpan.FromSeconds(remainder * 0x3c);
      }
      public static int MinutesToWeeksOrDays(int minutes) {
          int result = 0;
          try {
              // 0x2760 is 10080, the number of minutes in a week. Above that the count of whole
              // weeks is returned, otherwise whole days: 20160 gives 2, 10080 gives 7 (days) and
              // 3000 gives 2 (days).
              if (minutes > 0x2760) result = minutes / 0x2760;
              else result = minutes / 0x5a0;
          }
          catch {
          }
          return result;
      }
      public static uint ToUnixSeconds(DateTime date) {
          uint seconds = 0;

          try {
              // Seconds since the 1970 epoch, with the fraction cut by the uint cast; no time zone
              // conversion is made.
              seconds = (uint)((date - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds);
          }
          catch {
          }
          return seconds;
      }
      public static string IntToDisplayString(int value) {
          string result = StringTable.f();
          try {
              // Same zero-to-default rule as IntToStringOrEmpty, but the default here is
              // StringTable.f(), not Fv().
              if (value != 0) result = value + "";
          }
          catch {
          }
          return result;
      }
      public static DateTime TodayStart() {
          DateTime now = DateTime.Now;
          // Midnight of the current local day; together with TodayEnd it brackets today.
          return new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
      }
      public static DateTime TodayEnd() {
          DateTime now = DateTime.Now;
          // Ends at 23:59:59 with zero milliseconds, so a time such as 23:59:59.5 falls after it.
          return new DateTime(now.Year, now.Month, now.Day, 23, 59, 59);
      }
      public static int TimeSpanToWeekMinutes(TimeSpan time, int day) {
          DateTime date = TimeSpanToDateTime(time);
          // Week-minute value is day * 1440 + hour * 60 + minute. Day 2 with a span of 10:30 gives
          // 2880 + 630 = 3510, as long as the StringTable.Fy() base adds no hour or minute of its
          // own.
          return date.Minute + date.Hour * 0x3c + day * 0x5a0;
      }
      public static int DateTimeToWeekMinutes(DateTime date) {
          // Same week-minute scale, with the day taken from DayOfWeek, where Sunday is 0: a
          // Tuesday at 10:30 gives 2 * 1440 + 630 = 3510.
          return date.Hour * 0x3c + date.Minute + ((int)date.DayOfWeek) * 0x5a0;
      }
      public static DateTime AddMinutesFromWeekStart(int minutes, DateTime date) {
          try {
              int current = DateTimeToWeekMinutes(date);
              // Subtracting the date's own week-minute value moves it back to 00:00 on the Sunday
              // of its week, keeping its seconds, and then the requested offset is added. Tuesday
              // 10:30:15 with 1500 minutes goes back to Sunday 00:00:15, then forward to Monday
              // 01:00:15, and the next step drops the 15 seconds.
              date = date.AddMinutes(current * -1);
              date = date.AddMinutes(minutes);
              // Only whole seconds are removed; milliseconds are kept.
              if (date.Second > 0) date = date.AddSeconds(date.Second * -1);
          }
          catch {
          }
          return date;
      }
      public static uint SelectUInt(bool condition, uint whenTrue, uint whenFalse) {
          if (condition) return whenTrue;
          return whenFalse;
      }
      public static string SelectString(bool condition, string whenTrue, string whenFalse) {
          if (condition) return whenTrue;
          return whenFalse;
      }
      public static string EscapeBackslashes(string text) {
          string result = StringTable.f();
          try {
              string[] parts;
              parts = text.Split('\u005c');
              // Every part except the last is followed by StringTable.fE(), so each backslash is
              // replaced by that piece: a\b becomes a, then fE(), then b. Text without a backslash
              // comes back unchanged, and null text returns the StringTable.f() default.
              for (int index = 0; index < parts.Length - 1; index++) result = result + parts[index] + StringTable.fE();
              result += parts[parts.Length - 1];
          }
          catch {
          }
          return result;
      }
      public static string NullOrEmptyToDefault(string text) {
          string result = text;
          // Null or empty text becomes StringTable.GetString148(); any other text, including
          // whitespace, is returned as it is.
          if (text == null || text.Length == 0) result = StringTable.GetString148();
          return result;
      }
      public static bool RunExternalProcess(string path, bool wait, Form owner, string arguments) {
          string directory, name, extension;
          bool started = false;

          try {
              // The path is split so that the process starts with the file's directory as its
              // working directory and the bare file name plus extension as FileName.
              name = Path.GetFileNameWithoutExtension(path);
              extension = Path.GetExtension(path);
              directory = Path.GetDirectoryName(path);
              Process process = new Process();
              process.EnableRaisingEvents = false;
              process.StartInfo.WorkingDirectory = directory;
              process.StartInfo.FileName = name + extension;
              process.StartInfo.Arguments = arguments;
              process.Start();
              // When wait is set, the owner form is disabled and messages are pumped with
              // Application.DoEvents until the process exits, so the UI keeps painting; the
              // finally block enables the form again even if the loop throws.
              if (wait) {
                  try {
                      if (owner != null) owner.Enabled = false;
                      while (!process.HasExited) Application.DoEvents();
                  }
                  finally {
                      if (owner != null) owner.Enabled = true;
                  }
              }
              // True means only that the process started; without wait, the method does not learn
              // how it ended. Any exception before this point gives false.
              started = true;
          }
          catch {
          }
          return started;
      }
      public static ushort ToUInt16Safe(object value) {
          ushort result = 0;
          try {
              // Converts through the value's text, so DBNull, empty or out-of-range values throw
              // inside the try and give 0.
              if (value != null) result = Convert.ToUInt16(value.ToString());
          }
          catch {
          }
          return result;
      }
      public static short ToInt16Safe(object value) {
          short result = 0;
          try {
              if (value != null) result = Convert.ToInt16(value.ToString());
          }
          catch {
          }
          return result;
      }
      public static int ToInt32Safe(object value) {
          int result = 0;
          try {
              if (value != null) result = Convert.ToInt32(value.ToString());
          }
          catch {
          }
          return result;
      }
      public static string ToStringSafe(object value) {
          string result = StringTable.f();
          try {
              // Null and DBNull both give the StringTable.f() default, unlike the numeric
              // converters, which test only for null.
              if (value != null && !(value is System.DBNull)) result = value.ToString();
          }
          catch {
          }
          return result;
      }
      public static string ToDateDisplayString(object value) {
          string result = StringTable.f();
          try {
              // Formats through ToDateTimeOrMin, so DBNull or unconvertible input is shown as
              // DateTime.MinValue, not as the default string.
              result = ToDateTimeDisplayString(ToDateTimeOrMin(value));
          }
          catch {
          }
          return result;
      }
      public static string FormatDateValue(object value, string format) {
          string result = StringTable.f();
          try {
              // An invalid format string throws FormatException, which leaves the StringTable.f()
              // default.
              result = ToDateTimeOrMin(value).ToString(format);
          }
          catch {
          }
          return result;
      }
      public static string ToDateTimeDisplayString(DateTime date) {
          string result = StringTable.f();
          try {
              // Uses the long time pattern, unlike the short time in UnixTimeToDisplayString.
              result = date.ToShortDateString() + StringTable.Fu() + date.ToLongTimeString();
          }
          catch {
          }
          return result;
      }
      public static long ToInt64Safe(object value) {
          long result = 0;
          try {
              // The value's text is prefixed with StringTable.GetString148() before it is
              // converted; a null value throws on ToString and gives 0.
              result = Convert.ToInt64(StringTable.GetString148() + value.ToString());
          }
          catch {
          }
          return result;
      }
      public static uint ToUInt32Safe(object value) {
          uint result = 0;
          try {
              // Same prefix-then-convert step as ToInt64Safe, with the unsigned range check of
              // Convert.ToUInt32.
              result = Convert.ToUInt32(StringTable.GetString148() + value.ToString());
          }
          catch {
          }
          return result;
      }
      public static ushort ToUInt16FromText(object value) {
          ushort result = 0;
          try {
              // Like ToUInt16Safe but without the null test, and with the same prefix as
              // ToInt64Safe; null gives 0 through the caught exception.
              result = Convert.ToUInt16(StringTable.GetString148() + value.ToString());
          }
          catch {
          }
          return result;
      }
      public static byte[] HexStringToBytes(string hex) {
          // Null input leaves this one-byte zero array as the result.
          byte[] bytes = new byte[1] {
              0
          };
          try {
              // Odd-length text is prefixed with StringTable.GetString148() so that it splits into
              // whole pairs.
              if (hex.Length % 2 != 0) hex = StringTable.GetString148() + hex;
              bytes = new byte[hex.Length / 2];
              for (int index = 0; index < hex.Length; index += 2) {
                  string pair = hex.Substring(index, 1) + hex.Substring(index + 1, 1);
                  // Each two-character pair is parsed as hex into the next byte. A bad pair stops
                  // the loop, and the array is returned with the bytes from that point on still
                  // zero.
                  bytes[index / 2] = byte.Parse(pair, System.Globalization.NumberStyles.HexNumber);
              }
          }
          catch {
          }
          return bytes;
      }
      public static long HexToLongIfEight(string hex) {
          long result = 0;
          try {
              // Only text of exactly eight characters is converted; shorter or longer text gives
              // 0.
              if (hex.Length == 8) result = HexToUInt32(hex);
          }
          catch {
          }
          return result;
      }
      public static int HexToInt(string hex) {
          // The unsigned value is cast to int without a range check, so "FFFFFFFF" gives -1.
          return (int)HexToUInt32(hex);
      }
      public static long HexToUInt32(string hex) {
          byte[] bytes = new byte[4];
          try {
              // PadLeftTo fills the text on the left to eight characters and also cuts longer text
              // to its first eight.
              hex = PadLeftTo(hex, StringTable.GetString148(), 8);
              if (hex.Length == 8) {
                  // The first pair goes to the highest index, so on a little-endian machine
                  // BitConverter reads the text as a big-endian number. For example, "0000012C"
                  // sets bytes[0] to 0x2C and bytes[1] to 0x01, giving 300.
                  bytes[3] = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                  bytes[2] = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                  bytes[1] = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                  bytes[0] = byte.Parse(hex.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
              }
          }
          catch {
          }
          // After a parse failure, every pair not yet parsed stays zero.
          return BitConverter.ToUInt32(bytes, 0);
      }
      public static string BytesToHexString(byte[] bytes) {
          int index = 0;
          string result = StringTable.f();
          try {
              // Each byte is formatted with StringTable.fe(); a null array leaves the default.
              for (; index < bytes.Length; index++) result += string.Format(StringTable.fe(), bytes[index]);
          }
          catch {
          }
          return result;
      }
      public static string TrimTrailingSeparator(string path) {
          string result = path;
          try {
              // Removes one trailing separator, then cuts at the last remaining separator, so the
              // parent is returned: on Windows, C:\a\b\ becomes C:\a\b and then C:\a. The second
              // step does not cut a separator at index 0.
              if ((result != null) && (result.LastIndexOf(Path.DirectorySeparatorChar) == (path.Length - 1)))
                  result = result.Substring(0, result.LastIndexOf(Path.DirectorySeparatorChar));
              if ((result != null) && (result.LastIndexOf(Path.DirectorySeparatorChar) > 0))
                  result = result.Substring(0, result.LastIndexOf(Path.DirectorySeparatorChar));
          }
          catch {
          }
          return result;
      }
      public static string ExecutableDirectory() {
          // The executable's directory goes through ResolveDataPath, so it may be replaced by the
          // StringTable.fI() location.
          return ResolveDataPath(Path.GetDirectoryName(Application.ExecutablePath));
      }
      public static string ReadInstallPath() {
          RegistryKey root = Registry.LocalMachine;
          RegistryKey key = null;
          string path = StringTable.f();
          // Opens the StringTable.fF() key under HKEY_LOCAL_MACHINE and falls back to
          // StringTable.ff(); when neither key exists, the StringTable.f() default is returned.
          key = root.OpenSubKey(StringTable.fF());
          if (key == null) key = root.OpenSubKey(StringTable.ff());
          if (key != null) path = (string)key.GetValue(StringTable.fG(), StringTable.f());
          return path;
      }
      public static string ReadInstallPathAlternate() {
          RegistryKey root = Registry.LocalMachine;
          RegistryKey key = null;
          string path = StringTable.f();
          key = root.OpenSubKey(StringTable.fF());
          if (key == null) key = root.OpenSubKey(StringTable.ff());
          // Same key lookup as ReadInstallPath, but reads the StringTable.fg() value.
          if (key != null) path = (string)key.GetValue(StringTable.fg(), StringTable.f());
          return path;
      }
      public static bool IsInstalled() {
          bool installed = false;
          // Needs a non-empty install path. Then either the StringTable.fH() file must sit beside
          // the executable, or the executable's directory must contain the install path, compared
          // without case through ToUpper. Each ReadInstallPath call reads the registry again.
          if (ReadInstallPath() != null && ReadInstallPath().Length > 0) {
              bool trailingSeparator = false;
              if (File.Exists(CombinePaths(trailingSeparator, Path.GetDirectoryName(Application.ExecutablePath), StringTable.fH())) ||
                  Path.GetDirectoryName(Application.ExecutablePath).ToUpper().Contains(ReadInstallPath().ToUpper())) {
                  installed = true;
              }
          }
          return installed;
      }
      public static int ParseInt(string text) {
          int result = 0;
          try {
              // Convert.ToInt32 returns 0 for null and parses with the current culture; unparsable
              // or out-of-range text is caught and also gives 0.
              result = Convert.ToInt32(text);
          }
          catch {
          }
          return result;
      }
      public static long ParseLong(string text) {
          long result = 0;
          try {
              result = Convert.ToInt64(text);
          }
          catch {
          }
          return result;
      }
      public static byte[] XorBytes(byte[] data, byte key) {
          try {
              // The array is changed in place and the same array is returned; applying the same
              // key twice restores the data.
              for (int index = 0; index < data.Length; index++) data[index] = (byte)(data[index] ^ key);
          }
          catch {
          }
          return data;
      }
      public static string ResolveDataPath(string path) {
          // A path that contains StringTable.fh() is replaced entirely by StringTable.fI(), plus
          // SubFolderName and a trailing separator when that static is set. Any other path is
          // returned unchanged.
          if (path != null && path.Length > 0 && path.Contains(StringTable.fh())) {
              path = StringTable.fI();
              if (SubFolderName != null && SubFolderName.Length > 0) path = CombinePaths(true, path, SubFolderName);
          }
          return path;
      }
      public static void RestrictToNumericKeys(object sender, KeyPressEventArgs e) {
          TextBox textBox = (TextBox)sender;
          try {
              // Backspace (character 8) always passes, and digits pass. '.' is refused when the
              // text is empty or holds StringTable.fi() after its first character. '-' is refused
              // when the caret is not at the start or the text holds StringTable.dk() after its
              // first character. Setting Handled refuses every other key.
              if (e.KeyChar != 8) {
                  if ((e.KeyChar >= '0' && e.KeyChar <= '9') || (e.KeyChar == '.' || e.KeyChar == '-')) {
                      if (e.KeyChar == '.') {
                          if (textBox.Text.IndexOf(StringTable.fi()) > 0 || textBox.Text.Length == 0) {
                              e.Handled = true;
                          }
                      }
                      if (e.KeyChar == '-') {
                          if (textBox.Text.IndexOf(StringTable.dk()) > 0 || textBox.SelectionStart > 0) {
                              e.Handled = true;
                          }
                      }
                  }
                  else {
                      e.Handled = true;
                  }
              }
          }
          catch {
          }
      }
      public static void EnsureDirectoryExists(ref string path) {
          try {
              if (path != null) {
                  if (path.Length > 0) {
                      // A separator is appended when the path does not end with one, and the
                      // changed path reaches the caller through ref.
                      string last = path.Substring(path.Length - 1);
                      char separator = Path.DirectorySeparatorChar;
                      if (last != separator.ToString())
                          path += Path.DirectorySeparatorChar;
                  }
                  // An empty path makes CreateDirectory throw; the exception is caught and no
                  // directory is created.
                  if (!Directory.Exists(path))
                      Directory.CreateDirectory(path);
              }
          }
          catch {
          }
      }
      public static bool ExecutableFileExists() {
          // Looks for the same StringTable.fH() file that IsInstalled checks for beside the
          // executable.
          return (File.Exists(Path.GetDirectoryName(Application.ExecutablePath) + Path.DirectorySeparatorChar + StringTable.fH()));
      }
      public static DateTime CombineDateAndTime(DateTime date, TimeSpan time) {
          // The date's time of day is replaced, not added to: a date at 14:00 with a span of 09:30
          // gives the same date at 09:30, and a span over 24 hours runs into later days.
          date = date.Subtract(date.TimeOfDay);
          date = date.Add(time);
          return date;
      }
      /// <summary>
      /// The parameter named Path hides System.IO.Path, so the calls below use the fully qualified
      /// name.
      /// </summary>
      public static string CombinePaths(bool trailingSeparator, params string[] Path) {
          uint index = 0;
          string result = StringTable.f();
          try {
              if (Path.Length > 0) {
                  // Segments are folded left with Path.Combine, so a later rooted segment replaces
                  // everything before it. With trailingSeparator set, a separator is appended even
                  // when no segments are given.
                  result = Path[index++];
                  while (index < Path.Length) result = System.IO.Path.Combine(result, Path[index++]);
              }
              if (trailingSeparator) result += System.IO.Path.DirectorySeparatorChar;
          }
          catch {
          }
          return result;
      }
      public static string EscapeNonPrintable(string text) {
          string result = StringTable.f();
          try {
              char[] chars = text.ToCharArray();
              foreach (char ch in chars) {
                  // Characters below 0x20 or above 0x7e become StringTable.fJ(), the decimal code,
                  // then StringTable.ES(), so a tab becomes fJ() + 9 + ES(). Convert.ToByte throws
                  // for codes above 255, and the text escaped up to that character is returned.
                  if (ch < 0x20 || ch > 0x7e) result = result + StringTable.fJ() + Convert.ToByte(ch) + StringTable.ES();
                  else result += ch;
              }
          }
          catch {
          }
          return result;
      }
      public static string QuoteAndEscape(string text) {
          StringBuilder result = new StringBuilder("");
          int index = 0;

          try {
              if (text != null) {
                  for (; index < text.Length; index++) {
                      // Single quotes become StringTable.fj() and double quotes StringTable.fK();
                      // every other character is copied as it is.
                      if (text[index] != '\'' && text[index] != '"') result.Append(text[index]);
                      else if (text[index] == '\'') result.Append(StringTable.fj()); else if (text[index] == '"') result.Append(StringTable.fK());
                  }
              }
          }
          catch {
          }
          // The result is wrapped in StringTable.fk() on both sides, so null text gives just the
          // two wrappers.
          return StringTable.fk() + result.ToString() + StringTable.fk();
      }
      public static string EmptyToDefault(string text) {
          try {
              // Same substitution as NullOrEmptyToDefault.
              if (text == null || text.Length == 0) text = StringTable.GetString148();
          }
          catch {
          }
          return text;
      }
      public static bool IsBooleanTrueString(string text) {
          // Exact, case-sensitive comparison against five accepted strings; null gives false.
          return (text != null &&
                  (text == StringTable.GetString164() || text == StringTable.FZ() || text == StringTable.fL() || text == StringTable.di() || text == StringTable.fl()));
      }
      public static string FormatDecimalParts(string text) {
          string result = StringTable.f();
          try {
              string digits;
              decimal fraction, integer, number;

              // Parsing uses StringTable.fi() as the decimal separator whatever the current
              // culture is.
              System.Globalization.NumberFormatInfo formatProvider = new System.Globalization.NumberFormatInfo();
              formatProvider.NumberDecimalSeparator = StringTable.fi();
              number = decimal.Parse(text, formatProvider);
              // The (int) cast truncates toward zero, so integer keeps the sign and fraction holds
              // the rest: 12.5 gives 12 and 0.5.
              fraction = number - (int)number;
              integer = number - fraction;
              // A sign marker opens the result: fM when the integer part is negative, otherwise
              // fm, so a value between -1 and 0, such as -0.5, gets fm.
              if (integer < 0) {
                  result += StringTable.fM();
                  integer *= -1;
              }
              else result += StringTable.fm();

              if (fraction < 0) fraction *= -1;
              // The integer part must fit in a byte: the decimal-to-byte cast throws above 255,
              // and then only the sign marker is returned.
              digits = ((byte)integer).ToString();
              // Odd-length digit strings are prefixed with GetString148() so they split into
              // two-character groups. Each group, up to four digits, is written as an int through
              // StringTable.fN(); for 12 the single group 12 is written.
              if (digits.Length == 1 || digits.Length == 3) {
                  digits = StringTable.GetString148() + digits;
              }
              if (digits.Length >= 2) {
                  result += string.Format(StringTable.fN(), int.Parse(digits.Substring(0, 2)));
              }

              if (digits.Length >= 4) {
                  result += string.Format(StringTable.fN(), int.Parse(digits.Substring(2, 2)));
              }

              result += StringTable.fn();
              // Four decimal places are kept and the rest cut off: 0.5 becomes 5000, written as
              // the groups 50 and 0, and 0.12345 becomes 1234, written as 12 and 34.
              fraction *= 10000;
              digits = ((long)fraction).ToString();
              // Fraction digits are padded on the left to four digits, so leading zeros are kept.
              if (digits.Length < 4) {
                  digits = PadLeftTo(digits, StringTable.GetString148(), 4);
              }
              if (digits.Length >= 2) {
                  result += string.Format(StringTable.fN(), int.Parse(digits.Substring(0, 2)));
              }
              if (digits.Length >= 4) {
                  result += string.Format(StringTable.fN(), int.Parse(digits.Substring(2, 2)));
              }
          }
          catch {
          }
          return result;
      }
      public static string ParseFormattedDecimal(string text) {
          string result = StringTable.f();
          int index = 0;

          // Decoding needs the StringTable.fO() prefix and more than two characters; otherwise the
          // StringTable.f() default is returned.
          if (text != null && text.Length > 2 && text.Substring(0, 2) == StringTable.fO()) {
              index += 2;
              // Two-character tokens are read from just after the prefix; the last two characters
              // are never decoded.
              for (; index < text.Length - 2; index += 2) {
                  // Markers map back as follows: fM to StringTable.dk(), fm to nothing, fn to
                  // StringTable.fi() and fo to StringTable.fP(). Any other pair is read as hex
                  // through HexToInt.
                  if (text.Substring(index, 2) == StringTable.fM())
                      result += StringTable.dk();
                  else if (text.Substring(index, 2) == StringTable.fm()) { }
                  else if (text.Substring(index, 2) == StringTable.fn())
                      result += StringTable.fi();
                  else if (text.Substring(index, 2) == StringTable.fo())
                      result += StringTable.fP();
                  else {
                      int pair = HexToInt(text.Substring(index, 2));
                      // After a digit or the fi() piece, the number is written with two digits, so
                      // a group of 5 after 12 gives 1205; at the start it is written without
                      // padding.
                      if (result.Length > 0 && (char.IsDigit(result[result.Length - 1]) || result.EndsWith(StringTable.fi())))
                          result += pair.ToString("00");
                      else
                          result += pair;
                  }
              }
          }
          return result;
      }
      public static string BuildChecksummedValue(string first, string second) {
          // The output is fO(), then the encoded first value, the fo() marker, the encoded second
          // value, and finally a checksum byte formatted with StringTable.fe().
          string result = StringTable.fO();
          byte[] bytes;
          byte checksum = 0;
          result += FormatDecimalParts(first);
          result += StringTable.fo();
          result += FormatDecimalParts(second);
          bytes = HexStringToBytes(result);
          // With fewer than two bytes the checksum stays 0.
          if (bytes.Length >= 2) {
              // Only the local byte array is reordered: every byte after the first is reversed,
              // then the checksum runs over the whole array with seed 0. The returned string is
              // not changed by this.
              System.Array.Reverse(bytes, 1, bytes.Length - 1);
              checksum = CRC.CCRC8.Calc(0, bytes, (uint)bytes.Length);
          }
          result += string.Format(StringTable.fe(), checksum);
          return result;
      }
      public static string FirstCsvField(string text) {
          string[] fields;
          string result = StringTable.fp();

          fields = text.Split(',');
          // String.Split always returns at least one element, so text without a comma returns the
          // whole text here; the StringTable.fp() default applies only when fields are missing in
          // SecondCsvField and ThirdCsvField.
          if (fields.Length >= 1) result = fields[0];

          return result;
      }
      public static string SecondCsvField(string text) {
          string[] fields;
          string result = StringTable.fp();
          fields = text.Split(',');
          // Text with fewer than two fields gives StringTable.fp().
          if (fields.Length >= 2) result = fields[1];
          return result;
      }
      public static string ThirdCsvField(string text) {
          string[] fields;
          string result = StringTable.fp();

          fields = text.Split(',');
          // Text with fewer than three fields gives StringTable.fp().
          if (fields.Length >= 3) result = fields[2];
          return result;
      }
      public static double ParseDouble(string text) {
          double result = 0;
          try {
              // double.Parse uses the current culture's number format; null or invalid text gives
              // 0.
              result = double.Parse(text);
          }
          catch {
          }
          return result;
      }
      public static byte ParseByteChecksum(string hex) {
          byte[] bytes;
          byte checksum = 0;

          bytes = HexStringToBytes(hex);
          // Mirrors BuildChecksummedValue, whose checksum is the last piece appended: the last
          // byte is left out, the bytes between the first and the last are reversed, and the
          // checksum covers all but the last. For 10 bytes, indices 1 to 8 are reversed and
          // indices 0 to 8 are covered. Fewer than 8 bytes give 0.
          if (bytes.Length >= 8) {
              System.Array.Reverse(bytes, 1, bytes.Length - 2);
              checksum = CRC.CCRC8.Calc(0, bytes, (uint)(bytes.Length - 1));
          }
          return checksum;
      }
      public static string TruncateToFourDecimals(string text, int decimals) {
          string result = text;
          try {
              int point = text.IndexOf('.');
              // Keeps at most four characters after the first '.', cutting without rounding, so
              // "3.141592" gives "3.1415". Text that starts with '.' or has none is returned
              // unchanged; null throws, the exception is caught, and null is returned.
              if (point > 0 && (text.Length - point) > 4)
                  result = text.Substring(0, point + 5);
          }
          catch { }
          return result;
      }
      public static MutexSecurity CreateEveryoneMutexSecurity() {
          MutexSecurity security = new MutexSecurity();
          // The rule grants full control to the well-known World SID, so every account receives
          // every mutex right.
          MutexAccessRule rule = new MutexAccessRule(new System.Security.Principal.SecurityIdentifier
                  (System.Security.Principal.WellKnownSidType.WorldSid, null), MutexRights.FullControl,
              AccessControlType.Allow);
          security.AddAccessRule(rule);
          return security;
      }
  }
}
