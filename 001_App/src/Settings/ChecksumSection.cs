using System.IO;
using App.Monitoring;
using App.Protocol;

namespace App.Settings
{
    /// <summary>
    /// The program's report profile (a section of ArchiveStore): its name, the report header and
    /// the words a report uses for each kind of identifier and patrol result.
    /// </summary>
    public class ChecksumSection : DataBlockBase
    {
        /// <summary>
        /// The index is the text's position in the stream. Reordering these slots changes the
        /// stored format: 0 is the name, 1 the report header, 2 to 13 singular and plural pairs,
        /// and 14 to 17 the patrol results.
        /// </summary>
        private string[] texts = new string[18];

        public ChecksumSection(MonitorCommand id) : base(id)
        {
            // Every text starts as "", so a profile that is never read holds no nulls.
            this.Reset();
        }

        public string GetName() { return this.texts[0]; }
        public void SetName(string value) { this.texts[0] = value; }
        public void SetReportHeader(string value) { this.texts[1] = value; }
        public void SetCheckpoint(string value) { this.texts[2] = value; }
        public void SetCheckpoints(string value) { this.texts[3] = value; }
        public void SetEmployee(string value) { this.texts[4] = value; }
        public void SetEmployees(string value) { this.texts[5] = value; }
        public void SetEvent(string value) { this.texts[6] = value; }
        public void SetEvents(string value) { this.texts[7] = value; }
        public void SetMasterButton(string value) { this.texts[8] = value; }
        public void SetMasterButtons(string value) { this.texts[9] = value; }
        public void SetPatrolOfficer(string value) { this.texts[10] = value; }
        public void SetPatrolOfficers(string value) { this.texts[11] = value; }
        public void SetAdditionalButton(string value) { this.texts[12] = value; }
        public void SetAdditionalButtons(string value) { this.texts[13] = value; }
        public void SetPatrolSuccess(string value) { this.texts[14] = value; }
        public void SetPatrolFailure(string value) { this.texts[15] = value; }
        public void SetPatrolNotPerformed(string value) { this.texts[16] = value; }
        public void SetIncompletePatrol(string value) { this.texts[17] = value; }

        /// <summary>
        /// Empties every text (an empty profile has the name "", not null).
        /// </summary>
        public override void Reset()
        {
            for (int i = 0; i < this.texts.Length; i++)
                this.texts[i] = string.Empty;
            // The profile's own texts are emptied before the base state is reset.
            base.Reset();
        }

        protected override bool Transfer(Stream stream, bool reading)
        {
            bool result = true;
            // This stops at the first text that fails and returns false. When reading, the texts
            // before that point are already replaced and the rest keep their old values.
            for (int i = 0; result && i < this.texts.Length; i++)
                result = BinaryIo.Transfer(ref this.texts[i], stream, reading);
            return result;
        }
    }
}
