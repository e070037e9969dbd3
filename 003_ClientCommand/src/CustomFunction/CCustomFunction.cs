using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Windows.Forms;
using System.Security.Principal;
using System.Threading;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace CustomFunction
{
    class CCustomFunction
    {
        /// <summary>
        /// Public and static, so every caller in the process sees the same value; while it is null
        /// or empty, GetPathDesenv returns its fixed path with no subfolder, and otherwise it
        /// appends this value as a subfolder.
        /// </summary>
        public static string StructApplication = null;
        /// <summary>
        /// Resource lookup bound to this type; only WeekDayDescription reads from it, using
        /// day-name keys.
        /// </summary>
        protected static Resource.CResource Resources;

        static CCustomFunction()
        {
            // The static constructor runs once before any member is first used, so Resources is
            // set before WeekDayDescription can run.
            Resources = new Resource.CResource(typeof(CCustomFunction));
        }

        public static string DWordToStringIP(uint IP)
        {
            return String.Format("{0}.{1}.{2}.{3}", (IP >> 24) & 0xFF, (IP >> 16) & 0xFF, (IP >> 8) & 0xFF, (IP) & 0xFF);
        }

        public static string DWordToStringVersion(uint Version)
        {
            return String.Format("{0}.{1}.{2}.{3}", (Version >> 24) & 0xFF, (Version >> 16) & 0xFF, (Version >> 8) & 0xFF, (Version) & 0xFF);
        }

        /// <summary>
        /// Zero maps to the four-letter text "null", not to a null reference; any other value gives
        /// its decimal text, so 5 gives "5" and -3 gives "-3".
        /// </summary>
        public static string ConvertZeroToNull(int Value)
        {
            string strRetorno = "null";
            try
            {
                if (Value != 0)
                {
                    strRetorno = Value.ToString();
                }
            }
            catch
            {
            }

            return strRetorno;
        }

        /// <summary>
        /// Adds the seconds to midnight of the Unix epoch with no time-zone conversion, then
        /// formats the result with the current culture's short date and short time, so seconds are
        /// not shown. Example: 86400 gives the day after the epoch at midnight. If AddSeconds
        /// cannot represent the value it throws, and the catch formats DateTime.MinValue instead.
        /// </summary>
        public static string DateTimeUnixToString(long DateTimeUnix)
        {
            DateTime dtRetorno;

            try
            {
                dtRetorno = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                dtRetorno = dtRetorno.AddSeconds(DateTimeUnix);
            }
            catch
            {
                dtRetorno = DateTime.MinValue;
            }

            return dtRetorno.ToShortDateString() + " " + dtRetorno.ToShortTimeString();
        }


        /// <summary>
        /// Builds the padding one character at a time; a zero or negative length gives an empty
        /// string because the loop test fails at once.
        /// </summary>
        public static string Space(int Len)
        {
            string strRetorno = "";
            while (Len-- > 0)
            {
                strRetorno += " ";
            }
            return strRetorno;
        }

        /// <summary>
        /// Appends Character Len times, so a multi-character Character gives Len times its own
        /// length; a zero or negative Len gives "".
        /// </summary>
        public static string FillWith(string Character, int Len)
        {
            StringBuilder strRetorno = new StringBuilder();

            try
            {
                while (Len-- > 0)
                {
                    strRetorno.Append(Character);
                }
            }
            catch { }
            return strRetorno.ToString();
        }

        /// <summary>
        /// Right-pads or truncates Text to Len when Character is one character. Example: ("AB",
        /// "*", 5) gives "AB***" and ("ABCDEF", "*", 3) gives "ABC". A null Text or a negative Len
        /// throws inside the try, and the caller gets "".
        /// </summary>
        public static string ConcatAndFillWithChar(string Text, string Character, int Len)
        {
            string strRetorno = "";

            try
            {
                if (Text.Length >= Len)
                {
                    strRetorno = Text.Substring(0, Len);
                }
                else
                {
                    strRetorno = Text + FillWith(Character, Len - Text.Length);
                }

            }
            catch
            {
            }
            return strRetorno;
        }

        /// <summary>
        /// Pads on the left, while text that is too long still keeps its first Len characters.
        /// HexaStringToLong relies on this: ("1F", "0", 8) gives "0000001F".
        /// </summary>
        public static string ConcatAndFillWithLeftChar(string Text, string Character, int Len)
        {
            string strRetorno = "";

            try
            {
                if (Text.Length >= Len)
                {
                    strRetorno = Text.Substring(0, Len);
                }
                else
                {
                    strRetorno = FillWith(Character, Len - Text.Length) + Text;
                }

            }
            catch
            {
            }
            return strRetorno;
        }

        /// <summary>
        /// Applies the same rule as ConcatAndFillWithChar, padding with spaces from Space: ("AB",
        /// 4) gives "AB  ", and a null Text gives "".
        /// </summary>
        public static string TruncAndFillWithSpace(string Text, int Len)
        {
            string strRetorno = "";

            try
            {
                if (Text.Length >= Len)
                {
                    strRetorno = Text.Substring(0, Len);
                }
                else
                {
                    strRetorno = Text + Space(Len - Text.Length);
                }

            }
            catch
            {
            }
            return strRetorno;
        }

        /// <summary>
        /// Left-padded form: ("AB", 4) gives "  AB"; longer text keeps its first Len characters,
        /// and a null Text gives "".
        /// </summary>
        public static string TruncAndFillWithSpaceLeft(string Text, int Len)
        {
            string strRetorno = "";

            try
            {
                if (Text.Length >= Len)
                {
                    strRetorno = Text.Substring(0, Len);
                }
                else
                {
                    strRetorno = Space(Len - Text.Length) + Text;
                }

            }
            catch
            {
            }
            return strRetorno;
        }

        /// <summary>
        /// Does the same epoch arithmetic as DateTimeUnixToString but has no try, so a value
        /// outside the DateTime range throws to the caller instead of becoming MinValue.
        /// </summary>
        public static DateTime DateTimeUnixToDateTime(long DateTimeUnix)
        {
            DateTime dtRetorno;

            dtRetorno = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            dtRetorno = dtRetorno.AddSeconds(DateTimeUnix);


            return dtRetorno;
        }

        /// <summary>
        /// DBNull, a null reference (Convert.ToDateTime returns MinValue for null) and any value
        /// Convert cannot turn into a date all come back as DateTime.MinValue, so MinValue is the
        /// only sign of a missing or bad value.
        /// </summary>
        public static DateTime DateTimeSqlToDateTime(object DateTimeToConvert)
        {
            DateTime dtRetorno = DateTime.MinValue;

            try
            {
                if (DateTimeToConvert is DBNull)
                {
                    dtRetorno = DateTime.MinValue;
                }
                else
                {
                    dtRetorno = Convert.ToDateTime(DateTimeToConvert);
                }
            }
            catch
            {
            }

            return dtRetorno;
        }

        /// <summary>
        /// Reads the value the same way as DateTimeSqlToDateTime, then passes the result, MinValue
        /// included, to DateTimeToUnix to get the seconds since the epoch.
        /// </summary>
        public static UInt32 DateTimeSqlToDateTimeUnix(object DateTimeToConvert)
        {
            DateTime dtRetorno = DateTime.MinValue;

            try
            {
                if (DateTimeToConvert is DBNull)
                {
                    dtRetorno = DateTime.MinValue;
                }
                else
                {
                    dtRetorno = Convert.ToDateTime(DateTimeToConvert);
                }
            }
            catch
            {
            }

            return DateTimeToUnix(dtRetorno);
        }

        /// <summary>
        /// MinValue gives a fixed all-zero text. Any other value uses the custom pattern, in which
        /// '/' and ':' are replaced by the current culture's date and time separators, so the
        /// output shows slashes only under cultures whose date separator is '/'.
        /// </summary>
        public static string DateTimeToSqlString(DateTime DateTimeToConvert)
        {
            string strRetorno = "";
            try
            {
                if (DateTimeToConvert <= DateTime.MinValue)
                {
                    strRetorno = "0000-00-00 00:00:00";
                }
                else
                {
                    strRetorno = DateTimeToConvert.ToString("yyyy/MM/dd HH:mm:ss");
                }
            }
            catch
            {
            }
            return strRetorno;
        }


        /// <summary>
        /// Date-only form of DateTimeToSqlString, with the same MinValue rule and the same
        /// culture-dependent '/' separator.
        /// </summary>
        public static string DateTimeToDateSqlString(DateTime DateTimeToConvert)
        {
            string strRetorno = "";
            try
            {
                if (DateTimeToConvert <= DateTime.MinValue)
                {
                    strRetorno = "0000-00-00";
                }
                else
                {
                    strRetorno = DateTimeToConvert.ToString("yyyy/MM/dd");
                }
            }
            catch
            {
            }
            return strRetorno;
        }

        /// <summary>
        /// The dashes here are literal, so the date part does not change with culture, and
        /// precision stops at minutes; MinValue still gives the all-zero text with seconds.
        /// </summary>
        public static string DateTimeToSqlStringFind(DateTime DateTimeToConvert)
        {
            string strRetorno = "";
            try
            {
                if (DateTimeToConvert <= DateTime.MinValue)
                {
                    strRetorno = "0000-00-00 00:00:00";
                }
                else
                {
                    strRetorno = DateTimeToConvert.ToString("yyyy-MM-dd HH:mm");
                }
            }
            catch
            {
            }
            return strRetorno;
        }

        /// <summary>
        /// The epoch base comes from parsing a text with the current culture, and if that parse
        /// fails the catch returns DateTime.MinValue. Otherwise the span's total seconds are added:
        /// 1 h 30 min gives 01:30:00 on the epoch day, and a span of a day or more moves into later
        /// days.
        /// </summary>
        public static DateTime TimeSpanToDateTimeUnix(TimeSpan Time)
        {
            DateTime dtRetorno;

            try
            {
                dtRetorno = Convert.ToDateTime("1970/01/01 00:00:00");
                dtRetorno = dtRetorno.AddSeconds(Time.TotalSeconds);
            }
            catch
            {
                dtRetorno = DateTime.MinValue;
            }

            return dtRetorno;
        }

        /// <summary>
        /// Keeps only the hour and minute, so seconds, milliseconds and the date are dropped:
        /// 14:35:50 gives a span of 14:35:00.
        /// </summary>
        public static TimeSpan DateTimeToTimeSpan(DateTime DateTimeToConvert)
        {
            TimeSpan tsRetorno;
            try
            {
                tsRetorno = TimeSpan.FromSeconds(DateTimeToConvert.Hour * 3600 + DateTimeToConvert.Minute * 60);
            }
            catch
            {
                tsRetorno = TimeSpan.Zero;
            }
            return tsRetorno;

        }

        /// <summary>
        /// Writes "1" or "0" into Character and returns that same text, so the caller's variable
        /// and the result always match.
        /// </summary>
        public static string BoolToString(bool Boolean, ref string Character)
        {
            if (Boolean == true)
            {
                Character = "1";
            }
            else
            {
                Character = "0";
            }
            return Character;
        }

        /// <summary>
        /// Subtracts the fractional part before casting, which truncates toward zero: 3.7 gives 3,
        /// and -3.7 gives -3 because (int)-3.7 is -3 and the fraction is -0.7.
        /// </summary>
        static public int DoubleToInt(double Value)
        {

            double DoubleAux = Value - (int)Value;
            int intRetorno = (int)(Value - DoubleAux);

            return intRetorno;
        }

        /// <summary>
        /// Value-returning form: true gives "1" and false gives "0".
        /// </summary>
        public static string BoolToString(bool Boolean)
        {
            string strRetorno = "0";
            if (Boolean)
            {
                strRetorno = "1";
            }

            return strRetorno;


        }

        /// <summary>
        /// Only "1" and an uppercase "S" count as true; a lowercase "s", "Y" and null are all
        /// false. ConvertStringToBool accepts a wider set.
        /// </summary>
        public static bool StringToBool(string Boolean)
        {

            bool boolRetorno = (Boolean == "1" || Boolean == "S");
            return boolRetorno;
        }


        /// <summary>
        /// The selected item must be a DataRowView, meaning the combo is bound to a DataTable or
        /// DataView. Any other item type makes the cast throw, and the method then returns null,
        /// just as it does when nothing is selected.
        /// </summary>
        public static DataRow GetCurrentRowFromComboBox(ComboBox ComboBoxSource)
        {
            DataRow drRetorno = null;

            try
            {

                if (ComboBoxSource.SelectedItem != null)
                {

                    drRetorno = ((DataRowView)ComboBoxSource.SelectedItem).Row;

                }



            }
            catch
            {
            }

            return drRetorno;
        }

        /// <summary>
        /// Follows the same rule as GetCurrentRowFromComboBox: it returns null when nothing is
        /// selected or when the item is not a DataRowView.
        /// </summary>
        public static DataRow GetCurrentRowFromListBox(ListBox ListBoxSource)
        {
            DataRow drRetorno = null;

            try
            {
                if (ListBoxSource.SelectedItem != null)
                {
                    drRetorno = ((DataRowView)ListBoxSource.SelectedItem).Row;
                }
            }
            catch
            {
            }
            return drRetorno;
        }

        /// <summary>
        /// Moves the selected row by value: its ItemArray becomes a new row in the target's
        /// DataTable, matched by column position, so both tables need compatible column order and
        /// types. The add runs before the remove, so if the target rejects the values the source
        /// row stays where it was. Both DataSource properties must be DataTable objects; if either
        /// cast fails, it throws before the add and nothing moves.
        /// </summary>
        public static void ListBoxExchange(ListBox ListBoxSource, ListBox ListBoxTarget)
        {

            DataRow curDataRow = null;

            try
            {

                if (ListBoxSource.SelectedItem != null)
                {
                    DataTable listBoxSourceDataTable;
                    DataTable listBoxTargetDataTable = (DataTable)ListBoxTarget.DataSource;

                    listBoxSourceDataTable = (DataTable)ListBoxSource.DataSource;

                    curDataRow = ((DataRowView)ListBoxSource.SelectedItem).Row;
                    listBoxTargetDataTable.Rows.Add(curDataRow.ItemArray);
                    listBoxSourceDataTable.Rows.Remove(curDataRow);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Performs the same move as ListBoxExchange with a DataGridView as the target; the grid's
        /// DataSource must be the DataTable itself for the cast to succeed.
        /// </summary>
        public static void ListBoxToGridExchange(ListBox ListBoxSource, DataGridView DataGridTarget)
        {

            DataRow curDataRow = null;

            try
            {

                if (ListBoxSource.SelectedItem != null)
                {
                    DataTable listBoxSourceDataTable;
                    DataTable dataGridTarget = (DataTable)DataGridTarget.DataSource;

                    listBoxSourceDataTable = (DataTable)ListBoxSource.DataSource;

                    curDataRow = ((DataRowView)ListBoxSource.SelectedItem).Row;
                    dataGridTarget.Rows.Add(curDataRow.ItemArray);
                    listBoxSourceDataTable.Rows.Remove(curDataRow);
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Moves every row that has at least one selected cell from the grid's DataTable into the
        /// ListBox's DataTable, value by value. Each cell's RowIndex is used directly as a position
        /// in the DataTable's Rows, so the grid must list the table's rows in table order.
        /// </summary>
        public static void GridToListBoxExchange(DataGridView DataGridSource, ListBox ListBoxTarget)
        {
            DataRow curDataRow = null;

            try
            {
                DataTable listBoxSourceDataTable, listBoxTargetDataTable;

                // Collects the rows behind the selected cells first, once each, then walks them
                // from last to first, so removing rows does not disturb the rows still to visit.
                List<DataRow> selRows = new List<DataRow>();
                foreach (DataGridViewCell selCell in DataGridSource.SelectedCells)
                {
                    DataRow selRow = ((DataTable)DataGridSource.DataSource).Rows[selCell.RowIndex];
                    if (!selRows.Contains(selRow))
                    {
                        selRows.Add(selRow);
                    }
                }
                int i = selRows.Count;

                // Rows reach the target in the reverse of the order in which they were collected.
                while (i > 0)
                {
                    i--;

                    curDataRow = selRows[i];

                    if (curDataRow != null)
                    {

                        listBoxTargetDataTable = (DataTable)ListBoxTarget.DataSource;

                        listBoxSourceDataTable = (DataTable)DataGridSource.DataSource;
                        listBoxTargetDataTable.Rows.Add(curDataRow.ItemArray);
                        // Remove takes the DataRow object rather than a position, so earlier
                        // removals do not change which row is meant.
                        listBoxSourceDataTable.Rows.Remove(curDataRow);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Moves the selected row one place up inside the same DataTable; the top item (index 0)
        /// and an empty selection are left alone. SelectedIndex is read before the try, so it holds
        /// the position from before any change.
        /// </summary>
        public static void ListBoxMoveItemUp(ListBox ListBoxSource)
        {

            DataRow currentRow = null;
            DataRow newRow = null;
            DataTable curTable;

            int selIndex = ListBoxSource.SelectedIndex;

            try
            {
                if (ListBoxSource.SelectedItem != null && selIndex > 0)
                {

                    curTable = (DataTable)ListBoxSource.DataSource;

                    currentRow = ((DataRowView)ListBoxSource.SelectedItem).Row;
                    // The values are copied into a new row before the original is removed, because
                    // the original leaves the table and the copy is what gets inserted one
                    // position higher.
                    newRow = curTable.NewRow();
                    newRow.ItemArray = currentRow.ItemArray;

                    curTable.Rows.Remove(currentRow);
                    curTable.Rows.InsertAt(newRow, selIndex - 1);

                    // Re-selects the moved item: for selIndex 3 the row now sits at index 2, so
                    // SelectedIndex becomes 2.
                    ListBoxSource.SelectedIndex = selIndex - 1;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Takes the row from the grid's currency manager for its DataSource and DataMember, which
        /// tracks the binding's current position. Returns null when there is no current row or when
        /// the current item is not a DataRowView.
        /// </summary>
        public static DataRow GetCurrentRowFromDataGrid(DataGridView DataGridSource)
        {
            DataRow drRetorno = null;
            BindingManagerBase curBMB = null;

            try
            {
                if (DataGridSource.CurrentRow != null)
                {
                    curBMB = DataGridSource.BindingContext[DataGridSource.DataSource, DataGridSource.DataMember];

                    drRetorno = ((DataRowView)curBMB.Current).Row;
                }
            }
            catch
            {
            }

            return drRetorno;
        }

        /// <summary>
        /// Moves the current grid row one position up in its DataTable and keeps the same column
        /// selected on the moved row. The grid row index is used as the DataTable position, so the
        /// grid must show the rows in table order; row 0 is left alone.
        /// </summary>
        public static void DataGridMoveItemUp(DataGridView DataGridSource)
        {

            DataRow currentRow = null;
            DataRow newRow = null;

            try
            {

                if (DataGridSource.CurrentRow != null)
                {

                    DataTable curTable;

                    int selIndex = DataGridSource.CurrentRow.Index;
                    int selColumn = DataGridSource.CurrentCell.ColumnIndex;

                    if (selIndex > 0)
                    {
                        curTable = (DataTable)DataGridSource.DataSource;

                        currentRow = GetCurrentRowFromDataGrid(DataGridSource);

                        newRow = curTable.NewRow();
                        // Copies the values first, because the original row is removed and the
                        // copy is what gets inserted one position higher.
                        newRow.ItemArray = currentRow.ItemArray;

                        curTable.Rows.Remove(currentRow);
                        curTable.Rows.InsertAt(newRow, selIndex - 1);

                        // Clears the selected cell at the old index, then selects and focuses the
                        // same column one row up: for row 4, column 2, the current cell becomes
                        // row 3, column 2.
                        DataGridSource.Rows[selIndex].Cells[selColumn].Selected = false;
                        DataGridSource.Rows[selIndex - 1].Cells[selColumn].Selected = true;

                        DataGridSource.CurrentCell = DataGridSource[selColumn, selIndex - 1];
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Works like DataGridMoveItemUp in the other direction: the current row moves one position
        /// down unless it is already the grid's last row, and the same column stays selected on the
        /// moved row.
        /// </summary>
        public static void DataGridMoveItemDown(DataGridView DataGridSource)
        {

            DataRow currentRow = null;
            DataRow newRow = null;

            try
            {

                if (DataGridSource.CurrentRow != null)
                {

                    DataTable curTable;

                    int selIndex = DataGridSource.CurrentRow.Index;
                    int selColumn = DataGridSource.CurrentCell.ColumnIndex;

                    if (selIndex + 1 < DataGridSource.Rows.Count)
                    {
                        curTable = (DataTable)DataGridSource.DataSource;

                        currentRow = GetCurrentRowFromDataGrid(DataGridSource);
                        newRow = curTable.NewRow();
                        newRow.ItemArray = currentRow.ItemArray;

                        curTable.Rows.Remove(currentRow);
                        curTable.Rows.InsertAt(newRow, selIndex + 1);

                        // Checked again against the grid's row count after the table has changed,
                        // before the target row is indexed.
                        if (selIndex + 1 < DataGridSource.Rows.Count)
                        {

                            DataGridSource.Rows[selIndex].Cells[selColumn].Selected = false;
                            DataGridSource.Rows[selIndex + 1].Cells[selColumn].Selected = true;

                            DataGridSource.CurrentCell = DataGridSource[selColumn, selIndex + 1];
                        }
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Moves the selected row one place down in the same DataTable; nothing happens when it is
        /// already last or when nothing is selected. The row lands at selIndex + 1 and
        /// SelectedIndex follows it, for example from 2 to 3.
        /// </summary>
        public static void ListBoxMoveItemDown(ListBox ListBoxSource)
        {

            DataRow currentRow = null;
            DataRow newRow = null;
            DataTable curTable;

            int selIndex = ListBoxSource.SelectedIndex;

            try
            {
                if (ListBoxSource.SelectedItem != null)
                {
                    if (selIndex + 1 < ListBoxSource.Items.Count)
                    {

                        curTable = (DataTable)ListBoxSource.DataSource;
                        currentRow = ((DataRowView)ListBoxSource.SelectedItem).Row;
                        newRow = curTable.NewRow();
                        newRow.ItemArray = currentRow.ItemArray;

                        curTable.Rows.Remove(currentRow);
                        curTable.Rows.InsertAt(newRow, selIndex + 1);

                        if (selIndex + 1 < ListBoxSource.Items.Count)
                        {
                            ListBoxSource.SelectedIndex = selIndex + 1;
                        }
                    }
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Computes a 16-bit checksum starting from 0. Each character enters only through its low 8
        /// bits, so a char above 0xFF contributes just that byte. An empty string gives 0, and a
        /// null string throws inside the try and also gives 0.
        /// </summary>
        public static ushort CRC16(string Data)
        {
            ushort ucRetorno = 0;
            int inI;
            byte[] abyTable = { 0, 1, 1, 0, 1, 0, 0, 1, 1, 0, 0, 1, 0, 1, 1, 0 };

            try
            {
                ucRetorno = 0;
                for (inI = 0; inI < Data.Length; inI++)
                {

                    ushort ucaux = Data[inI];

                    // Folds the low byte of the running value into the character and keeps 8 bits;
                    // the running value then drops that low byte by shifting right.
                    ucaux = (ushort)((ucaux ^ ucRetorno) & 0xFF);
                    ucRetorno = (ushort)(ucRetorno >> 8);

                    // Looks up the low and high 4-bit halves of the combined byte in abyTable and
                    // XORs the two entries; when they differ, 0xC001 is folded into the running
                    // value.
                    if ((abyTable[ucaux & 15] ^ abyTable[ucaux >> 4]) > 0)
                    {
                        ucRetorno = (ushort)(ucRetorno ^ 0xC001);
                    }

                    // The combined byte is folded in twice, first shifted left by 6 and then by 7
                    // in total; the ushort casts drop any bits shifted past bit 15.
                    ucaux = (ushort)(ucaux << 6);
                    ucRetorno = (ushort)(ucRetorno ^ ucaux);

                    ucaux = (ushort)(ucaux << 1);
                    ucRetorno = (ushort)(ucRetorno ^ ucaux);
                }
            }
            catch { }
            return ucRetorno;
        }

        /// <summary>
        /// Byte-array form of the same steps; for a string whose characters are all 0xFF or below,
        /// both overloads give the same value. A null array gives 0.
        /// </summary>
        public static ushort CRC16(byte[] Data)
        {
            ushort ucRetorno = 0;
            int inI;
            byte[] abyTable = { 0, 1, 1, 0, 1, 0, 0, 1, 1, 0, 0, 1, 0, 1, 1, 0 };

            try
            {
                ucRetorno = 0;
                for (inI = 0; inI < Data.Length; inI++)
                {

                    ushort ucaux = (byte)Data[inI];

                    ucaux = (ushort)((ucaux ^ ucRetorno) & 0xFF);
                    ucRetorno = (ushort)(ucRetorno >> 8);

                    if ((abyTable[ucaux & 15] ^ abyTable[ucaux >> 4]) > 0)
                    {
                        ucRetorno = (ushort)(ucRetorno ^ 0xC001);
                    }

                    ucaux = (ushort)(ucaux << 6);
                    ucRetorno = (ushort)(ucRetorno ^ ucaux);

                    ucaux = (ushort)(ucaux << 1);
                    ucRetorno = (ushort)(ucRetorno ^ ucaux);
                }
            }
            catch { }
            return ucRetorno;
        }

        /// <summary>
        /// Rebuilds the reflected CRC-32 table from polynomial 0xEDB88320 on every call, then runs
        /// the register starting from all ones. The register is returned as it stands after the
        /// last character, with no closing XOR. So an empty string gives 0xFFFFFFFF, and so does a
        /// null one, because it throws only at the loop.
        /// </summary>
        public static uint CRC32(string Data)
        {
            uint inI, inJ;
            uint[] uiTable;
            uint ch;

            uint uiRetorno = 0;

            try
            {
                uiTable = new uint[256];

                // Each table entry is the result of eight shift-and-conditional-XOR steps applied
                // to its own index.
                for (inI = 0; inI < 256; inI++)
                {
                    ch = inI;
                    for (inJ = 1; inJ < 9; inJ++)
                    {
                        if ((ch & 1) > 0)
                        {
                            ch = (ch >> 1) ^ 0xEDB88320;
                        }
                        else
                        {
                            ch = (ch >> 1);
                        }
                    }
                    uiTable[inI] = ch;
                }
                uiRetorno = 0xFFFFFFFF;
                for (inI = 0; inI < Data.Length; inI++)
                {
                    // Only the low 8 bits of the char XOR the register are used to index the
                    // table. Convert.ToInt16 throws for a char above 0x7FFF, and the catch then
                    // returns the register as it stood after the previous characters.
                    uiRetorno = (uiRetorno >> 8) ^ uiTable[(Convert.ToInt16(Data[(int)inI]) ^ uiRetorno) & 0xff];
                }
            }
            catch { }

            return uiRetorno;
        }

        /// <summary>
        /// Runs the same computation over bytes; Convert.ToInt16 of a byte cannot overflow, so only
        /// a null array ends early, giving 0xFFFFFFFF.
        /// </summary>
        public static uint CRC32(byte[] Data)
        {
            uint inI, inJ;
            uint[] uiTable;
            uint ch;

            uint uiRetorno = 0;

            try
            {
                uiTable = new uint[256];

                for (inI = 0; inI < 256; inI++)
                {
                    ch = inI;
                    for (inJ = 1; inJ < 9; inJ++)
                    {
                        if ((ch & 1) > 0)
                        {
                            ch = (ch >> 1) ^ 0xEDB88320;
                        }
                        else
                        {
                            ch = (ch >> 1);
                        }
                    }
                    uiTable[inI] = ch;
                }
                uiRetorno = 0xFFFFFFFF;
                for (inI = 0; inI < Data.Length; inI++)
                {
                    uiRetorno = (uiRetorno >> 8) ^ uiTable[(Convert.ToInt16(Data[inI]) ^ uiRetorno) & 0xff];
                }
            }
            catch { }

            return uiRetorno;
        }

        /// <summary>
        /// Uses the Hours component, not TotalHours, so whole days are dropped: 1 day 2 h 3 min 4 s
        /// gives "02:03:04".
        /// </summary>
        public static string FormatSpan(TimeSpan Time)
        {

            return String.Format("{0:00}:{1:00}:{2:00}",
                        Time.Hours,
                        Time.Minutes,
                        Time.Seconds);
        }

        /// <summary>
        /// Follows the same day-dropping rule without seconds: 1 day 2 h 3 min gives "02:03".
        /// </summary>
        public static string FormatSpanNoSecond(TimeSpan Time)
        {

            return String.Format("{0:00}:{1:00}",
                        Time.Hours,
                        Time.Minutes);
        }

        /// <summary>
        /// The numbering matches DayOfWeek, from 0 for Sunday to 6 for Saturday, and any other
        /// number gives "". The names are read from Resources by key.
        /// </summary>
        public static string WeekDayDescription(int WeekDay)
        {
            string strRetorno = "";

            if (WeekDay == 1)
            {
                strRetorno = Resources.GetString("Monday");
            }
            if (WeekDay == 2)
            {
                strRetorno = Resources.GetString("Tuesday");
            }
            if (WeekDay == 3)
            {
                strRetorno = Resources.GetString("Wednesday");
            }
            if (WeekDay == 4)
            {
                strRetorno = Resources.GetString("Thursday");
            }
            if (WeekDay == 5)
            {
                strRetorno = Resources.GetString("Friday");
            }
            if (WeekDay == 6)
            {
                strRetorno = Resources.GetString("Saturday");
            }
            if (WeekDay == 0)
            {
                strRetorno = Resources.GetString("Sunday");
            }

            return strRetorno;
        }

        /// <summary>
        /// Treats TimeWeek as minutes since the start of the week (day * 1440 plus the minutes of
        /// the day, as DateTimeToTimeWeek builds it) and keeps only the minutes within the day.
        /// Example: 3495 is day 2 with 615 minutes left, giving 10:15:00. Integer division
        /// truncates toward zero, so a negative input gives a negative span.
        /// </summary>
        public static TimeSpan TimeWeekToTimeSpan(int TimeWeek)
        {
            int intWeekDay;
            int intTimeWeek = 0;

            try
            {
                intWeekDay = TimeWeek / 1440;
                intTimeWeek = TimeWeek - (intWeekDay * 1440);

            }
            catch {; }

            return TimeSpan.FromSeconds(intTimeWeek * 60);
        }

        /// <summary>
        /// Up to 10080 (7 * 1440) the day is TimeWeek / 1440, so 3495 gives 2 and exactly 10080
        /// gives 7. Above 10080 the value is divided by 10080 instead, so 20160 gives 2.
        /// </summary>
        public static int TimeWeekToWeekDay(int TimeWeek)
        {

            int iRetorno = 0;
            try
            {
                if (TimeWeek > 10080)
                {
                    iRetorno = (TimeWeek / 10080);
                }
                else
                {
                    iRetorno = (TimeWeek / 1440);
                }
            }
            catch { }

            return iRetorno;
        }

        /// <summary>
        /// Counts the seconds between the value and midnight of the epoch, ignoring DateTime.Kind.
        /// The cast drops fractional seconds, so a value one day and 30.9 s after the epoch gives
        /// 86430.
        /// </summary>
        public static UInt32 DateTimeToUnix(DateTime DateTimeToConvert)
        {
            UInt32 uiRetorno = 0;

            try
            {

                uiRetorno = (UInt32)((DateTimeToConvert - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds);


            }
            catch { }
            return uiRetorno;
        }

        /// <summary>
        /// Zero gives "" and any other value its decimal text; by contrast, ConvertZeroToNull gives
        /// "null" for zero.
        /// </summary>
        public static string IntToEmptyStringWhenZero(int Value)
        {
            string strRetorno = "";

            try
            {

                if (Value != 0)
                {
                    strRetorno = Value.ToString();
                }


            }
            catch { }
            return strRetorno;
        }

        /// <summary>
        /// Returns today's date at local midnight, taken from the local clock.
        /// </summary>
        public static DateTime DateTimeNowStartDay()
        {
            DateTime tdNow = DateTime.Now;

            return new DateTime(tdNow.Year, tdNow.Month, tdNow.Day, 0, 0, 0, 0);
        }

        /// <summary>
        /// Returns today at 23:59:59 with zero milliseconds, the last whole second of the local
        /// day.
        /// </summary>
        public static DateTime DateTimeNowEndDay()
        {
            DateTime tdNow = DateTime.Now;

            return new DateTime(tdNow.Year, tdNow.Month, tdNow.Day, 23, 59, 59, 0);
        }

        /// <summary>
        /// Goes through TimeSpanToDateTimeUnix and reads the hour and minute of the result, so the
        /// seconds and whole days of Time are dropped. Example: 10:15:40 with WeekDay 2 gives 615 +
        /// 2 * 1440 = 3495.
        /// </summary>
        public static int TimeSpanToTimeWeek(TimeSpan Time, int WeekDay)
        {
            DateTime dtValue = TimeSpanToDateTimeUnix(Time);

            return (dtValue.Minute + (dtValue.Hour * 60)) + (WeekDay * 1440);
        }

        /// <summary>
        /// Counts minutes since Sunday 00:00 of the value's week, since DayOfWeek numbers Sunday as
        /// 0. Example: a Tuesday at 10:15 gives 2 * 1440 + 615 = 3495.
        /// </summary>
        public static int DateTimeToTimeWeek(DateTime DateTime)
        {
            return (DateTime.Hour * 60) + DateTime.Minute + ((int)DateTime.DayOfWeek * 1440);
        }

        /// <summary>
        /// Rewinds the given moment to Sunday 00:00 of its own week by subtracting its week
        /// minutes, then adds TimeWeek minutes. Example: a Thursday at 14:20:35 is 6620 week
        /// minutes; subtracting them gives Sunday 00:00:35, adding 3495 gives Tuesday 10:15:35, and
        /// the seconds step then gives Tuesday 10:15:00 of that week.
        /// </summary>
        public static DateTime TimeWeekToDateTime(int TimeWeek, DateTime DateTime)
        {

            int intHoraAtual, intDifHoras;

            try
            {
                intHoraAtual = DateTimeToTimeWeek(DateTime);
                DateTime = DateTime.AddMinutes(intHoraAtual * (-1));

                DateTime = DateTime.AddMinutes(TimeWeek);


                // The rewind keeps the input's seconds, so they are removed here; milliseconds are
                // not touched.
                intDifHoras = DateTime.Second;
                if (intDifHoras > 0)
                {
                    DateTime = DateTime.AddSeconds(DateTime.Second * (-1));
                }


            }
            catch
            {
            }

            return DateTime;
        }

        /// <summary>
        /// Both results are evaluated by the caller before the call, unlike with the ?: operator;
        /// only the choice between them is made here.
        /// </summary>
        public static uint ifthen(bool Condition, uint Result1, uint Result2)
        {
            if (Condition == true)
            {

                return Result1;
            }

            return Result2;
        }

        /// <summary>
        /// String overload with the same rule; a null argument is returned as is when it is chosen.
        /// </summary>
        public static string ifthen(bool Condition, string Result1, string Result2)
        {
            if (Condition == true)
            {

                return Result1;
            }

            return Result2;
        }

        /// <summary>
        /// Doubles every backslash: the text is split on each backslash and rejoined with the
        /// verbatim two-backslash text, so C:\a\b becomes C:\\a\\b. Text without a backslash comes
        /// back unchanged, and null gives "".
        /// </summary>
        public static string ConcatAnotherBarWithName(string Text)
        {
            string strRetorno = "";
            try
            {
                string[] strSplit = Text.Split('\\');
                for (int i = 0; i < strSplit.Length - 1; i++)
                {
                    strRetorno += strSplit[i] + @"\\";
                }
                strRetorno += strSplit[strSplit.Length - 1];
            }
            catch { }

            return strRetorno;
        }

        /// <summary>
        /// Null or empty text gives "0"; any other text, whitespace included, is returned
        /// unchanged. StringToZeroWhenEmpty follows the same rule.
        /// </summary>
        public static string WhenEmptyReturnZero(string Text)
        {
            string strRetorno = Text;

            if (Text == null || Text.Length == 0)
            {

                strRetorno = "0";

            }


            return strRetorno;

        }

        /// <summary>
        /// Starts the program named by PathAndApplication with its own folder as the working
        /// directory. When WaitTerminate is set, the owner form is disabled and the UI thread loops
        /// on Application.DoEvents until the process exits, so the form still repaints; the finally
        /// block re-enables it even if waiting throws. Returns true once the process has started,
        /// and finished if waiting was asked for; any exception, such as a missing file, gives
        /// false.
        /// </summary>
        public static bool ProcessStart(string PathAndApplication, bool WaitTerminate, System.Windows.Forms.Form OwnerForm, string Arguments)
        {
            string strFileName;
            string strPathAux;
            string strExtensionAux;

            bool bRetorno = false;
            try
            {
                // Splits the full path so that WorkingDirectory gets the folder and FileName gets
                // only the name plus extension; a path with no folder leaves WorkingDirectory
                // empty.
                strFileName = Path.GetFileNameWithoutExtension(PathAndApplication);
                strExtensionAux = Path.GetExtension(PathAndApplication);
                strPathAux = Path.GetDirectoryName(PathAndApplication);

                Process curProcess = new Process();
                curProcess.EnableRaisingEvents = false;
                curProcess.StartInfo.WorkingDirectory = strPathAux;
                curProcess.StartInfo.FileName = strFileName + strExtensionAux;
                curProcess.StartInfo.Arguments = Arguments;

                curProcess.Start();
                if (WaitTerminate)
                {
                    try
                    {
                        if (OwnerForm != null) OwnerForm.Enabled = false;
                        while (!curProcess.HasExited)
                        {

                            Application.DoEvents();
                        }
                    }
                    finally
                    {
                        if (OwnerForm != null) OwnerForm.Enabled = true;
                    }
                }
                bRetorno = true;

            }
            catch
            {

            }
            return bRetorno;
        }

        /// <summary>
        /// Null gives 0. Other values go through their text, so DBNull, whose text is empty, fails
        /// to parse and gives 0, as do negative numbers and anything over 65535.
        /// </summary>
        public static ushort RowStringToUShort(object Value)
        {
            ushort uiRetorno = 0;
            try
            {
                if (Value != null)
                {
                    uiRetorno = Convert.ToUInt16((Value).ToString());
                }

            }
            catch
            {
            }


            return uiRetorno;
        }

        /// <summary>
        /// Uses the same text route for Int16: null, DBNull, non-numeric text and values outside
        /// -32768 to 32767 all give 0.
        /// </summary>
        public static short RowStringToShort(object Value)
        {
            short shRetorno = 0;
            try
            {
                if (Value != null)
                {
                    shRetorno = Convert.ToInt16((Value).ToString());
                }

            }
            catch
            {
            }


            return shRetorno;
        }

        /// <summary>
        /// Uses the same text route for Int32; anything Convert.ToInt32 rejects gives 0.
        /// </summary>
        public static Int32 RowStringToInt(object Value)
        {
            Int32 inRetorno = 0;
            try
            {
                if (Value != null)
                {
                    inRetorno = Convert.ToInt32((Value).ToString());
                }

            }
            catch
            {
            }


            return inRetorno;
        }

        /// <summary>
        /// Null and DBNull give ""; anything else gives its ToString text.
        /// </summary>
        public static string RowToString(object Value)
        {
            string strRetorno = "";
            try
            {
                if (Value != null && !(Value is DBNull))
                {
                    strRetorno = Value.ToString();
                }

            }
            catch
            {
            }


            return strRetorno;
        }

        /// <summary>
        /// Truncates the text to End characters when it is longer. A negative End makes Substring
        /// throw after the full text has already been assigned, so the untruncated text is
        /// returned; null and DBNull still give "".
        /// </summary>
        public static string RowToString(object Value, int End)
        {
            string strRetorno = "";

            try
            {
                if (Value != null && !(Value is DBNull))
                {

                    strRetorno = Value.ToString();
                    if ((strRetorno.Length) >= End)
                    {
                        strRetorno = strRetorno.Substring(0, End);

                    }
                }

            }
            catch
            {
            }


            return strRetorno;
        }

        /// <summary>
        /// Has no try, unlike the Row* helpers, so a null Value or a negative End throws to the
        /// caller. Text of End characters or fewer is returned unchanged.
        /// </summary>
        public static string TruncString(string Value, int End)
        {
            {

                if ((Value.Length) >= End)
                {
                    return Value.Substring(0, End);

                }
                return Value;
            }
        }

        /// <summary>
        /// DateTimeSqlToDateTime turns DBNull and unconvertible values into DateTime.MinValue, so
        /// they are formatted as that minimum date rather than as an empty string.
        /// </summary>
        public static string RowDateTimeToString(object Value)
        {
            string strRetorno = "";
            try
            {
                strRetorno = DateTimeToString(DateTimeSqlToDateTime(Value));
            }
            catch
            {
            }

            return strRetorno;
        }

        /// <summary>
        /// Formats with a custom or standard pattern; an invalid Picture throws FormatException,
        /// which gives "".
        /// </summary>
        public static string RowDateTimeToString(object Value, string Picture)
        {
            string strRetorno = "";
            try
            {
                strRetorno = DateTimeSqlToDateTime(Value).ToString(Picture);
            }
            catch
            {
            }

            return strRetorno;
        }

        /// <summary>
        /// Uses the current culture's short date plus long time, so seconds are included, unlike in
        /// DateTimeUnixToString.
        /// </summary>
        public static string DateTimeToString(DateTime Value)
        {
            string strRetorno = "";
            try
            {
                strRetorno = Value.ToShortDateString() + " " + Value.ToLongTimeString();
            }
            catch
            {
            }

            return strRetorno;
        }

        /// <summary>
        /// Formats with Picture; an invalid pattern gives "".
        /// </summary>
        public static string DateTimeToString(DateTime Value, string Picture)
        {
            string strRetorno = "";
            try
            {
                strRetorno = Value.ToString(Picture);
            }
            catch
            {
            }

            return strRetorno;
        }


        /// <summary>
        /// Prefixes "0" to the text so that empty text, and DBNull whose text is empty, parse as 0,
        /// while "123" becomes "0123" and parses as 123. The prefix also makes signed text such as
        /// "-5" unparsable, so it gives 0, as do null and overflow.
        /// </summary>
        public static Int64 RowStringToLong(object Value)
        {
            Int64 lgRetorno = 0;
            try
            {
                lgRetorno = Convert.ToInt64("0" + (Value).ToString());
            }
            catch
            {
            }


            return lgRetorno;
        }

        /// <summary>
        /// Applies the same "0" prefix rule for UInt32: empty text and DBNull give 0, and so do
        /// non-digits and values over 4294967295.
        /// </summary>
        public static uint RowStringToUInt32(object Value)
        {
            uint uiRetorno = 0;
            try
            {
                uiRetorno = Convert.ToUInt32("0" + (Value).ToString());
            }
            catch
            {
            }


            return uiRetorno;
        }

        /// <summary>
        /// Applies the same prefix rule for UInt16, so values over 65535 give 0.
        /// </summary>
        public static ushort RowStringToUInt16(object Value)
        {
            ushort unshRetorno = 0;
            try
            {
                unshRetorno = Convert.ToUInt16("0" + (Value).ToString());
            }
            catch
            {
            }


            return unshRetorno;
        }

        /// <summary>
        /// Reads the text as hex pairs from left to right, with the first pair becoming byte 0. An
        /// odd length gets a leading "0": "ABC" becomes "0ABC" and gives 0x0A, 0xBC. Empty text
        /// gives an empty array, and null gives the one-byte array {0}. A non-hex pair throws, and
        /// the array built so far is returned with its remaining bytes left at 0.
        /// </summary>
        public static byte[] HexaStringToByte(string Value)
        {
            int inPos;
            string strAux;
            byte[] bRetorno = new byte[1];
            bRetorno[0] = 0;

            try
            {
                if ((Value.Length % 2) != 0)
                {
                    Value = "0" + Value;
                }


                bRetorno = new byte[Value.Length / 2];
                for (inPos = 0; inPos < Value.Length; inPos = inPos + 2)
                {
                    strAux = Value.Substring(inPos, 1) + Value.Substring(inPos + 1, 1);
                    bRetorno[inPos / 2] = byte.Parse(strAux, System.Globalization.NumberStyles.HexNumber);
                }

            }
            catch
            {
            }


            return bRetorno;
        }

        /// <summary>
        /// Reads only text of exactly eight hex digits, using HexaStringToLong for the conversion;
        /// any other length gives 0.
        /// </summary>
        public static long HexaStringToUnixDateTime(string Value)
        {
            long lRetorno = 0;

            try
            {
                if (Value.Length == 8)
                {

                    lRetorno = CCustomFunction.HexaStringToLong(Value);

                }

            }
            catch
            {
            }

            return lRetorno;
        }

        public static int HexaStringToInt(string Value)
        {
            // Casts the long from HexaStringToLong to int, so in the default unchecked context
            // values above 0x7FFFFFFF wrap: "FFFFFFFF" gives -1.
            return (int)HexaStringToLong(Value);


        }

        /// <summary>
        /// Pads the text on the left with "0" to eight digits, or keeps its first eight, then
        /// stores the pairs from last to first so BitConverter.ToUInt32 reads them as one number on
        /// a little-endian machine. Example: "1F" becomes "0000001F" and gives 31, while
        /// "123456789A" is cut to "12345678". A non-hex pair stops parsing with the unparsed bytes
        /// left at 0, and null gives 0.
        /// </summary>
        public static long HexaStringToLong(string Value)
        {
            byte[] bRetorno = new byte[4];


            try
            {
                Value = CCustomFunction.ConcatAndFillWithLeftChar(Value, "0", 8);
                if (Value.Length == 8)
                {
                    bRetorno[3] = byte.Parse(Value.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                    bRetorno[2] = byte.Parse(Value.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                    bRetorno[1] = byte.Parse(Value.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                    bRetorno[0] = byte.Parse(Value.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
                }
            }
            catch { }

            return BitConverter.ToUInt32(bRetorno, 0);
        }

        /// <summary>
        /// Writes two uppercase hex digits per byte in array order, so {0x0A, 0xBC} gives "0ABC",
        /// which HexaStringToByte reads back; null gives "".
        /// </summary>
        public static string ByteToStringHex(byte[] Bytes)
        {
            int inPos = 0;
            string strRetorno = "";

            try
            {
                for (inPos = 0; inPos < Bytes.Length; inPos++)
                {
                    strRetorno += string.Format("{00:X2}", Bytes[inPos]);
                }
            }
            catch { }

            return strRetorno;
        }



        /// <summary>
        /// Drops a trailing separator, then the last segment: C:\a\b\ becomes C:\a\b and then C:\a,
        /// and C:\a becomes C:. A lone separator at index 0 is kept, since the second step needs
        /// one after position 0. Null comes back as null, and empty text comes back empty.
        /// </summary>
        public static string GetPriorPath(string Path)
        {
            string strRetorno = Path;

            try
            {
                if (strRetorno != null && strRetorno.LastIndexOf(System.IO.Path.DirectorySeparatorChar) == Path.Length - 1)
                {
                    strRetorno = strRetorno.Substring(0, strRetorno.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
                }

                if (strRetorno != null && strRetorno.LastIndexOf(System.IO.Path.DirectorySeparatorChar) > 0)
                {
                    strRetorno = strRetorno.Substring(0, strRetorno.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
                }


            }
            catch
            {
            }

            return strRetorno;

        }

        public static string GetCurrentPath()
        {
            // Returns the folder of the running executable, passed through GetPathDesenv, which
            // swaps a folder containing its marker text for the fixed path.
            return GetPathDesenv(Path.GetDirectoryName(Application.ExecutablePath));


        }

        /// <summary>
        /// Reads the InstallPath value from a fixed key under HKLM\SOFTWARE, trying the native view
        /// first and the Wow6432Node view second. A missing key or value gives "". A value that is
        /// not a string makes the cast throw to the caller, since there is no try.
        /// </summary>
        public static string GetInstallationPath()
        {
            RegistryKey rkHKLM = Registry.LocalMachine;
            RegistryKey rkRetorno = null;
            string strRetorno = "";

            rkRetorno = rkHKLM.OpenSubKey("SOFTWARE\\NORRIDOR");
            if (rkRetorno == null)
            {
                rkRetorno = rkHKLM.OpenSubKey("SOFTWARE\\Wow6432Node\\NORRIDOR");
            }
            if (rkRetorno != null)
            {
                strRetorno = (string)rkRetorno.GetValue("InstallPath", "");

            }


            return strRetorno;
        }

        /// <summary>
        /// Drops the last four characters of the executable's file name, so "Client.exe" gives
        /// "Client".
        /// </summary>
        public static string GetApplicationName()
        {

            string strRetorno = Path.GetFileName(Application.ExecutablePath);
            return strRetorno.Remove(strRetorno.Length - 4);

        }


        /// <summary>
        /// Uses the same two-view registry lookup as GetInstallationPath to read the ProgramData
        /// value, giving "" when it is missing.
        /// </summary>
        public static string GetProgramDataPath()
        {
            RegistryKey rkHKLM = Registry.LocalMachine;
            RegistryKey rkRetorno = null;
            string strRetorno = "";

            rkRetorno = rkHKLM.OpenSubKey("SOFTWARE\\NORRIDOR");
            if (rkRetorno == null)
            {
                rkRetorno = rkHKLM.OpenSubKey("SOFTWARE\\Wow6432Node\\NORRIDOR");
            }
            if (rkRetorno != null)
            {
                strRetorno = (string)rkRetorno.GetValue("ProgramData", "");

            }


            return strRetorno;
        }



        /// <summary>
        /// Returns true only when the registry install path is non-empty and either a debug.txt
        /// file sits beside the executable or the executable's folder contains the install path,
        /// compared case-insensitively through ToUpper. Example: install path C:\App with the
        /// program in C:\App\bin gives true. The registry is read up to three times.
        /// </summary>
        public static bool CheckPath()
        {
            bool bRetorno = false;


            if (GetInstallationPath() != null && GetInstallationPath().Length > 0)
            {

                if (File.Exists(PathCombine(false, new string[] { Path.GetDirectoryName(Application.ExecutablePath), "debug.txt" })) || Path.GetDirectoryName(Application.ExecutablePath).ToUpper().Contains(GetInstallationPath().ToUpper()))
                {
                    bRetorno = true;
                }

            }

            return bRetorno;

        }



        //=================================================================
        // Descrição: Função que converte string para inteiro
        // Par metros: Value - Valor que será convertido
        // Retorno : int
        //=================================================================
        public static int ConvertStringToInt32(string Value)
        {
            // Convert.ToInt32 returns 0 for null; text that is not an integer or is outside the
            // Int32 range throws and also gives 0.
            int iRetorno = 0;
            try
            {
                iRetorno = Convert.ToInt32(Value);
            }
            catch
            {
            }
            return iRetorno;

        }



        //=================================================================
        // Descrição: Função que converte string para inteiro
        // Par metros: Value - Valor que será convertido
        // Retorno : long
        //=================================================================
        public static long ConvertStringToLong(string Value)
        {
            // Same rule as ConvertStringToInt32, using the Int64 range.
            long iRetorno = 0;
            try
            {
                iRetorno = Convert.ToInt64(Value);
            }
            catch
            {
            }
            return iRetorno;

        }



        //=================================================================
        // Descrição: Aplica Xor em um pacote
        // Par metros: DataToEncrypt - Vetor de bytes a ser criptografado
        // Retorno : Vetor de bytes já criptografados
        //=================================================================
        public static byte[] MaskWithXor(byte[] DataToEncrypt, byte Key)
        {
            // XORs every byte in place, so the caller's array is changed and the same reference is
            // returned; running it again with the same Key restores the input. A null array gives
            // null.
            try
            {
                for (int i = 0; i < DataToEncrypt.Length; i++)
                {
                    DataToEncrypt[i] = (byte)(DataToEncrypt[i] ^ Key);
                }
            }
            catch { }
            return DataToEncrypt;
        }

        //=================================================================
        // Descrição: Retorna o caminho de desenvolvimento quando necessário
        // Parâmetros: PriorPath
        // Retorno : string
        //=================================================================
        public static string GetPathDesenv(string PriorPath)
        {
            // Any path without the marker text, as well as null or empty input, is returned
            // unchanged.
            string strRetorno = PriorPath;
            // A path containing "PriterenDados" is replaced by a fixed path, with StructApplication
            // appended as a subfolder when it is set.
            if (PriorPath != null && PriorPath.Length > 0 && PriorPath.Contains(@"PriterenDados"))
            {
                strRetorno = PriorPath;

                strRetorno = @"C:\Arquivos de programas\Priteren\Gol";
                if (StructApplication != null && StructApplication.Length > 0)
                {
                    // PathCombine with true appends a trailing separator, so the result ends with
                    // one whenever StructApplication is added.
                    strRetorno = PathCombine(true, new string[] { strRetorno, StructApplication });
                }


            }


            return strRetorno;
        }

        //=================================================================
        // Descrição: Método para validar o campo de coordenadas de imagens
        //=================================================================
        public static void ValidPictureCoordinate(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // KeyPress handler for a TextBox holding a coordinate. Backspace (char 8) always
            // passes, and digits pass. A '.' is rejected when the box is empty or already holds a
            // '.' after its first character. A '-' is rejected unless the caret is at the start
            // and no '-' follows position 0. Every other key is rejected. The sender cast sits
            // outside the try, so a sender that is not a TextBox throws.
            System.Windows.Forms.TextBox tbCurrentBox = (System.Windows.Forms.TextBox)sender;

            try
            {
                if (e.KeyChar != 8)
                {
                    if ((e.KeyChar >= '0' && e.KeyChar <= '9') || e.KeyChar == '.' || e.KeyChar == '-')
                    {
                        if (e.KeyChar == '.')
                        {
                            if (tbCurrentBox.Text.IndexOf(".") > 0 || tbCurrentBox.Text.Length == 0)
                            {
                                e.Handled = true;
                            }
                        }
                        if (e.KeyChar == '-')
                        {
                            if (tbCurrentBox.Text.IndexOf("-") > 0 || (tbCurrentBox.SelectionStart > 0))
                            {
                                e.Handled = true;
                            }
                        }
                    }
                    else
                    {
                        e.Handled = true;
                    }
                }
            }
            catch { }
        }

        //=================================================================
        // Descrição: Método para adicionar o DirectorySeparatorChar no final da string caso esteja faltando
        // Par metros: Directory
        //=================================================================
        public static void SetDirectorySeparatorAndCreate(ref String Directory)
        {
            // Appends a separator when the last character is not one, writes that back through the
            // ref, then creates the folder along with any missing parents. Null is ignored. Empty
            // text gets no separator, and the create call throws inside the try, so nothing
            // happens.
            try
            {
                if (Directory != null)
                {

                    if (Directory.Length > 0)
                    {
                        string strAux = Directory.Substring(Directory.Length - 1);
                        char chAux = Path.DirectorySeparatorChar;


                        if (strAux != chAux.ToString())
                        {
                            Directory = Directory + Path.DirectorySeparatorChar;
                        }
                    }

                    if (!System.IO.Directory.Exists(Directory))
                    {
                        System.IO.Directory.CreateDirectory(Directory);
                    }

                }
            }
            catch { }
        }

        //=================================================================
        // Descrição: Método que cria o diretório caso não exista
        //=================================================================
        public static void CreateDirectory(String Directory)
        {
            // Creates the folder and any missing parent folders; null is ignored, and any failure,
            // such as an invalid path or missing rights, is swallowed.
            try
            {
                if (Directory != null)
                {
                    if (!System.IO.Directory.Exists(Directory))
                    {
                        System.IO.Directory.CreateDirectory(Directory);
                    }
                }
            }
            catch { }
        }

        //=================================================================
        // Descrição: Verifica se o debug está ativo
        // Retorno : Bool
        //=================================================================
        public static bool DebugMode()
        {
            // Only the presence of debug.txt beside the executable counts, and its contents are
            // not read; CheckPath tests the same file.
            return File.Exists(Path.GetDirectoryName(Application.ExecutablePath) + Path.DirectorySeparatorChar + "debug.txt");
        }

        //=================================================================
        // Descrição: Método que seta a hora em determinada data
        // Parâmetros: DateTime, Time
        // Retorno : DateTime
        //=================================================================
        public static DateTime DateTimeSetTime(DateTime DateTime, TimeSpan Time)
        {
            // Strips the time of day and adds Time, keeping the date: 15:30 with Time 08:00 gives
            // 08:00 on the same day, and a 26-hour Time gives 02:00 on the next day.
            DateTime = DateTime.Subtract(DateTime.TimeOfDay);
            DateTime = DateTime.Add(Time);

            return DateTime;
        }

        //=================================================================
        // Descrição: Método que faz o merge de pastas e pode inserir o DirectorySeparatorChar se necessário
        // Parâmetros: InsertSeparatorChar, Path
        //=================================================================
        public static string PathCombine(bool InsertSeparatorChar, params String[] Path)
        {
            // Folds the segments left to right with Path.Combine, where a rooted later segment
            // replaces everything before it. When InsertSeparatorChar is set, a separator is
            // appended whether or not the result already ends with one: (true, C:\a, b) gives
            // C:\a\b\. No segments gives "" or just the separator. A null segment throws, and the
            // partial result comes back without the separator.
            uint i = 0;
            string strRetorno = "";
            try
            {
                if (Path.Length > 0)
                {
                    strRetorno = Path[i++];
                    while (i < Path.Length)
                    {
                        strRetorno = System.IO.Path.Combine(strRetorno, Path[i++]);
                    }
                }

                if (InsertSeparatorChar)
                {
                    strRetorno += System.IO.Path.DirectorySeparatorChar;
                }
            }
            catch { }

            return strRetorno;
        }

        //=================================================================
        // Descrição: Método que converte caracteres especiais para utilização em ASP
        // Parâmetros: Text
        //=================================================================
        public static string StringDump(string Text)
        {
            // Keeps printable ASCII 32 to 126 and writes every other character as an HTML-style
            // hex reference: a newline becomes "&#xA;" and 'é' becomes "&#xE9;". Convert.ToByte
            // throws for a character above 0xFF, so the text built up to that point is returned;
            // null gives "".
            char[] chChar;
            string strRetorno = "";


            try
            {

                chChar = Text.ToCharArray();

                foreach (char Character in chChar)
                {


                    if (Character < 32 || Character > 126)
                    {
                        strRetorno = strRetorno + "&#x" + Convert.ToByte(Character).ToString("X") + ";";
                    }
                    else
                    {
                        strRetorno = strRetorno + Character;
                    }
                }
            }
            catch { }
            return strRetorno;
        }

        //=================================================================
        // Descrição: Método que converte um texto possibilitando inserir no sql
        // Parâmetros: Text
        // Retorno : Text convertido
        //=================================================================
        public static string ConvertStringToSqlString(string Text)
        {
            // Copies the text, replacing each single quote with one backtick and each double quote
            // with two backticks, then wraps the result in single quotes: O'Neil gives 'O`Neil'.
            // Null gives two single quotes with nothing between them.
            StringBuilder strRetorno = new StringBuilder();
            int intCharPos = 0;

            try
            {
                if (Text != null)
                {
                    while (intCharPos < Text.Length)
                    {
                        if (Text[intCharPos] != '\'' && Text[intCharPos] != '"')
                        {
                            strRetorno.Append(Text[intCharPos]);
                        }
                        else
                        {
                            if (Text[intCharPos] == '\'')
                            {
                                strRetorno.Append("`");
                            }
                            else if (Text[intCharPos] == '"')
                            {
                                strRetorno.Append("``");
                            }
                        }

                        intCharPos++;
                    }
                }
            }
            catch { }

            return "'" + strRetorno.ToString() + "'";
        }

        //=================================================================
        // Descrição: Método para converter uma string. Caso seja vazio ele troca para "0"
        // Parâmetros: Value
        // Retorno : string
        //=================================================================
        public static string StringToZeroWhenEmpty(string Value)
        {
            // Same rule as WhenEmptyReturnZero: null or empty text gives "0", and everything else
            // is returned as is.
            try
            {
                if (Value == null || Value.Length == 0)
                {
                    Value = "0";
                }
            }
            catch { }

            return Value;
        }

        //=================================================================
        // Descrição: Método para converter uma string
        // Parâmetros: Value
        // Retorno : Bool
        //=================================================================
        public static bool ConvertStringToBool(string Value)
        {
            // Accepts "1", "S", "s", "Y" and "y" as true; anything else, null included, is false.
            // StringToBool accepts only "1" and "S".
            return (Value != null && (Value == "1" || Value == "S" || Value == "s" || Value == "Y" || Value == "y"));
        }

        //=================================================================
        // Descrição: Método para Converter coordenada para identificador
        // Parâmetros: Value
        // Retorno : string
        //=================================================================
        public static string ConvertCoordinateToIdentifier(string Value)
        {
            // Encodes one decimal coordinate as hex pairs: "70" for a negative value or "71" for a
            // non-negative one, then the integer part's digits two at a time as hex bytes, then
            // "72", then four fraction digits as two hex bytes. Each digit pair encodes a number
            // from 0 to 99, at most 0x63, so it can never look like a marker from 70 to 73.
            // Example: "-23.5505" gives 70 17 72 37 05, joined as "7017723705".
            string strRetorno = "";
            decimal decimalPosition;
            decimal decimalDecimalPosition;
            decimal deximalIntPosition;
            try
            {

                System.Globalization.NumberFormatInfo NumberFormatInfoProvider = new System.Globalization.NumberFormatInfo();
                NumberFormatInfoProvider.NumberDecimalSeparator = ".";
                // Parsed with '.' as the decimal separator whatever the current culture; this
                // variable holds the whole value, sign and fraction included.
                deximalIntPosition = decimal.Parse(Value, NumberFormatInfoProvider);
                // Holds the fraction with the value's sign: for -23.5505 it is -0.5505, and the
                // next line leaves the integer part, -23.
                decimalPosition = deximalIntPosition - (int)deximalIntPosition;

                decimalDecimalPosition = deximalIntPosition - decimalPosition;

                // The sign comes from the whole value, so -0.5 still gets "70" even though its
                // integer part is 0.
                if (deximalIntPosition < 0)
                {
                    strRetorno = strRetorno + "70";
                    decimalDecimalPosition = decimalDecimalPosition * -1;

                }
                else
                {
                    strRetorno = strRetorno + "71";
                }

                if (decimalPosition < 0)
                {
                    decimalPosition = decimalPosition * -1;
                }

                //Int

                string strValue;
                // The explicit decimal-to-byte conversion throws for an integer part above 255,
                // and the catch then returns only the sign pair.
                strValue = ((byte)(decimalDecimalPosition)).ToString();

                // Pads to an even number of digits so they split into pairs: 7 becomes "07", and
                // 123 becomes "0123", giving pairs 01 and 17.
                if (strValue.Length == 1 || strValue.Length == 3)
                {
                    strValue = "0" + strValue;
                }
                ///graus

                if (strValue.Length >= 2)
                {
                    // Writes the first two digits as one hex byte: "23" is 23, written "17".
                    strRetorno = strRetorno + String.Format("{0:X2}", Int32.Parse(strValue.Substring(0, 2)));

                }

                ///minutos

                if (strValue.Length >= 4)
                {
                    // Writes the third and fourth digits, which exist only for a padded
                    // three-digit integer part.
                    strRetorno = strRetorno + String.Format("{0:X2}", Int32.Parse(strValue.Substring(2, 2)));

                }

                // Separates the integer pairs from the fraction pairs; the decoder turns this
                // marker back into '.'.
                strRetorno = strRetorno + "72";

                ///Decimal
                decimalPosition = decimalPosition * 10000;
                // Scales the fraction to ten-thousandths and truncates, so digits past the fourth
                // are dropped: 0.55059 gives 5505.
                strValue = ((Int64)(decimalPosition)).ToString();
                if (strValue.Length < 4)
                {
                    // The fraction counts ten-thousandths, so it is padded on the left to four
                    // digits. Example: 5 becomes "0005".
                    strValue = strValue.PadLeft(4, '0');
                }
                ///graus

                if (strValue.Length >= 2)
                {
                    // Writes the first two fraction digits: "55" is written "37".
                    strRetorno = strRetorno + String.Format("{0:X2}", Int32.Parse(strValue.Substring(0, 2)));

                }

                ///minutos

                if (strValue.Length >= 4)
                {
                    // Writes the last two fraction digits: "05" is written "05".
                    strRetorno = strRetorno + String.Format("{0:X2}", Int32.Parse(strValue.Substring(2, 2)));

                }
            }
            catch { };
            return strRetorno;
        }

        //=================================================================
        // Descrição: Método para Converter identificador para coordenada
        // Parâmetros: Value
        // Retorno : string
        //=================================================================
        public static string ConvertIdentifierToCoordinate(string Value)
        {
            // Reverses ConvertCoordinateToIdentifier(Latitude, Longitude). The input must start
            // with "F2". Each following two-character pair is read as one token: "70" becomes "-",
            // "71" (positive) adds nothing, "72" becomes ".", "73" becomes ",", and any other pair
            // is written as the two-digit decimal value of its hex byte. A null, short or other-prefixed
            // input returns "".
            string strRetorno = "";
            // The loop bound leaves out the final pair, which is the check byte appended by
            // ConvertCoordinateToIdentifier(Latitude, Longitude). Example: F2 70 17 72 37 05 73 70
            // 2E 72 3F 21 followed by the check pair decodes to "-23.5505,-46.6333".
            int i = 0;
            if (Value != null && Value.Length > 2 && Value.Substring(0, 2) == "F2")
            {
                i = i + 2;
                while (i < Value.Length - 2)
                {
                    if (Value.Substring(i, 2) == "70")
                    {
                        strRetorno = strRetorno + "-";
                    }
                    else if (Value.Substring(i, 2) == "71")
                    {

                    }
                    else if (Value.Substring(i, 2) == "72")
                    {
                        strRetorno = strRetorno + ".";
                    }
                    else if (Value.Substring(i, 2) == "73")
                    {
                        strRetorno = strRetorno + ",";
                    }
                    else
                    {
                        // Turns a pair back into its two decimal digits: "17" gives 23 and "05"
                        // gives "05", so the fraction keeps its leading zeros.
                        strRetorno = strRetorno + CCustomFunction.HexaStringToInt(Value.Substring(i, 2)).ToString("00");
                    }
                    i = i + 2;
                }
            }

            return strRetorno;
        }

        //=================================================================
        // Descrição: Método que converte latitude e longitude em identificador
        // Parâmetros: Latitude, Longitude
        // Retorno : string
        //=================================================================
        public static string ConvertCoordinateToIdentifier(string Latitude, string Longitude)
        {
            // Builds "F2", then the latitude pairs, "73", the longitude pairs, and finally one
            // check byte as two hex digits. Example: "-23.5505" and "-46.6333" give F2 7017723705
            // 73 702E723F21 before the check byte.
            string strRetorno = "F2";

            byte[] bData;
            byte bCRC = 0;

            strRetorno = strRetorno + ConvertCoordinateToIdentifier(Latitude);
            strRetorno = strRetorno + "73";
            strRetorno = strRetorno + ConvertCoordinateToIdentifier(Longitude);


            bData = CCustomFunction.HexaStringToByte(strRetorno);

            if (bData.Length >= 2)
            {
                // For the check byte, every byte after the leading F2 is put in reverse order,
                // then the whole array is passed to CRC.CCRC8.Calc with seed 0; CalcIndentifierCRC
                // rebuilds the same array from a finished identifier. With fewer than two bytes,
                // the check byte stays 0.
                Array.Reverse(bData, 1, bData.Length - 1);
                bCRC = CRC.CCRC8.Calc(0, bData, (uint)bData.Length);
            }

            strRetorno = strRetorno + String.Format("{00:X2}", bCRC);

            return strRetorno;
        }

        //=================================================================
        // Descrição: Retorna a latitude do identificador
        // Parâmetros: Value
        // Retorno : string
        //=================================================================
        public static string GetLatitude(string Value)
        {
            // Returns the text before the first comma. Split returns at least one element, so
            // input without a comma comes back whole, and null throws to the caller.
            string[] Position;
            string strRetorno = "0.00";

            Position = Value.Split(',');
            if (Position.Length >= 1)
            {
                strRetorno = Position[0];
            }

            return strRetorno;
        }

        //=================================================================
        // Descrição: Retorna a longitude do identificador
        // Parâmetros: Value
        // Retorno : string
        //=================================================================
        public static string GetLongitude(string Value)
        {
            // Returns the text between the first and second comma, or "0.00" when there is no
            // comma.
            string[] Position;
            string strRetorno = "0.00";

            Position = Value.Split(',');
            if (Position.Length >= 2)
            {
                strRetorno = Position[1];
            }

            return strRetorno;
        }

        //=================================================================
        // Descrição: Retorna a Altitude do identificador
        // Parâmetros: Value
        // Retorno : string
        //=================================================================
        public static string GetAltitude(string Value)
        {
            // Returns the third comma-separated field, or "0.00" when there are fewer than three
            // fields.
            string[] Position;
            string strRetorno = "0.00";

            Position = Value.Split(',');
            if (Position.Length >= 3)
            {
                strRetorno = Position[2];
            }

            return strRetorno;
        }

        //=================================================================
        // Descrição: Converte string para Double
        // Parâmetros: Value
        // Retorno : double
        //=================================================================
        public static double StringToDouble(string Value)
        {
            // Parses with the current culture, so whether '.' or ',' is the decimal separator
            // depends on that culture; null or unparsable text gives 0.
            double douRetorno = 0;
            try
            {

                douRetorno = double.Parse(Value);

            }
            catch { }

            return douRetorno;
        }

        //=================================================================
        // Descrição: Calcula o CRC de um identificador
        // Parâmetros: Identifier
        // Retorno : byte
        //=================================================================
        public static byte CalcIndentifierCRC(string Identifier)
        {
            // Converts the whole identifier, check byte included, to bytes. With eight or more
            // bytes, it reverses everything between the first and last byte and passes all but the
            // last byte to CRC.CCRC8.Calc. That rebuilds the array
            // ConvertCoordinateToIdentifier(Latitude, Longitude) used, so the result can be
            // compared with the identifier's last byte; shorter input gives 0.
            byte[] bData;
            byte bCRC = 0;

            bData = CCustomFunction.HexaStringToByte(Identifier);

            if (bData.Length >= 8)
            {
                Array.Reverse(bData, 1, bData.Length - 2);
                bCRC = CRC.CCRC8.Calc(0, bData, (uint)(bData.Length - 1));
            }
            return bCRC;
        }

        //=================================================================
        // Descrição: Método que faz o truncate de um valor decimal
        // Parâmetros: Value, Count
        // Retorno : string
        //=================================================================
        public static string CoordinateDecimalTrunc(String Value, int Count)
        {
            // Keeps at most four digits after the first '.', cutting without rounding:
            // "-23.550512" gives "-23.5505". Text with no '.', or with '.' as its first character,
            // is returned unchanged, and null gives null.
            String strRetorno = Value;
            int iPos;

            try
            {

                iPos = Value.IndexOf('.');

                if (iPos > 0)
                {
                    if (Value.Length - iPos > 4)
                    {
                        strRetorno = Value.Substring(0, iPos + 5);
                    }
                }

            }
            catch { }

            return strRetorno;
        }

        //=================================================================
        // Descrição: Cria segurança para o Mutex.
        // Retorno : MutexSecurity.
        //=================================================================
        public static System.Security.AccessControl.MutexSecurity CreateMutexSecurity()
        {
            // Builds a MutexSecurity with a single rule that allows FullControl to the world SID,
            // which covers every account.
            System.Security.AccessControl.MutexSecurity masRetorno = new System.Security.AccessControl.MutexSecurity();
            System.Security.AccessControl.MutexAccessRule curRule = new System.Security.AccessControl.MutexAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null), System.Security.AccessControl.MutexRights.FullControl, System.Security.AccessControl.AccessControlType.Allow);
            masRetorno.AddAccessRule(curRule);

            return masRetorno;
        }
    }
}
