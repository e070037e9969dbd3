/*
 * Gathers the string names of tables, row types and display labels as constants, so every use
 * refers to one spelling.
 */
namespace App.Monitoring
{
    /// <summary>
    /// Because these are const, their values are copied into each compiled caller, so changing one
    /// requires rebuilding the code that uses it.
    /// </summary>
    public class TableNames
    {
        public const string EventTableName = "EventTable";

        public const string IdentifierTableName = "IdentifierTable";

        public const string ClearLabel = "Clear";

        public const string ProfileTableName = "Profile";

        public const string MasterButtonsTableName = "MasterButtons";

        public const string CheckpointsTableName = "Checkpoints";

        public const string PatrolOfficersTableName = "PatrolOfficers";

        public const string EmployeesTableName = "Employees";

        public const string EventsTableName = "Events";

        public const string AdditionalButtonsTableName = "AdditionalButtons";

        /// <summary>
        /// Same text as CheckpointName, just as EmployeeLabel matches EmployeeName, EventLabel
        /// matches EventName and HolidayLabel matches HolidayTableName. Labels containing spaces
        /// differ from their matching names.
        /// </summary>
        public const string CheckpointLabel = "Checkpoint";

        public const string MasterButtonLabel = "Master Button";

        public const string EmployeeLabel = "Employee";

        public const string HolidayTableName = "Holiday";

        public const string ScheduleTableName = "Schedule";

        public const string EnterLabel = "Enter";

        public const string HolidayLabel = "Holiday";

        public const string ReportHeaderName = "ReportHeader";

        public const string MasterButtonTableName = "MasterButton";

        public const string CheckpointName = "Checkpoint";

        public const string PatrolOfficerName = "PatrolOfficer";

        public const string EmployeeName = "Employee";

        public const string EventName = "Event";

        public const string AdditionalButtonName = "AdditionalButton";

        public const string PatrolOfficerLabel = "Patrol Officer";

        public const string EventLabel = "Event";

        public const string GroupsTableName = "GroupsTable";
    }
}
