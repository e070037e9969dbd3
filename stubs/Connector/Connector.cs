// Stand-in for the M8000 link's device SDK (Connector, its listener, DataArgs and StatusArgs), holding
// one simulated M8000 reader: its serial number, clock and records. DoOpen runs what the SDK does with a
// reader on its own thread: the open, the download of the reader's records with progress, then the
// clock phase, in which the link may set the reader's clock. No port or hardware is touched.
using System;
using System.Collections.Generic;
using System.Threading;
using App.Protocol;

public class Connector : M8000Download
{
	public interface IConnectorListener
	{
		void OnBeginPractice(object sender, DataArgs e);
		void OnOpenDevice(object sender, EventArgs e);
		void OnFinishPractice(object sender, StatusArgs e);
		void OnPracticeProgress(object sender, DataArgs e);
		void OnPracticeStarted(object sender, EventArgs e);
		void OnPracticeFinished(object sender, StatusArgs e);
	}

	public class DataArgs : EventArgs
	{
		int value;
		public DataArgs(int value) { this.value = value; }
		public int GetValue() { return value; }
	}

	public class StatusArgs : EventArgs
	{
		bool success;
		public StatusArgs(bool success) { this.success = success; }
		public bool IsSuccess() { return success; }
	}

	/// <summary>The simulated reader; its clock runs Offset ahead of the PC's.</summary>
	public class Reader
	{
		public string Serial = "2400000012345678";
		public TimeSpan Offset = TimeSpan.FromMinutes(-3);
		public List<string> Records = new List<string> { "01102B7C05000000 2020-12-01 05:30:00", "01202B7C05000000 2020-12-01 06:30:00" };
		public DateTime Now { get { return DateTime.Now + Offset; } }
	}

	/// <summary>The reader on the link; null takes it away.</summary>
	public static Reader Device = new Reader();

	enum Phase { None, Practice, EndDownData, Finished }
	IConnectorListener listener;
	int state;
	Phase phase;
	bool aborted;
	string serial;
	DateTime time;
	List<string> entries = new List<string>();

	public Connector(IConnectorListener listener) { this.listener = listener; }

	public bool DoOpen()
	{
		if (Device == null) return false;
		state = 1;
		aborted = false;
		new Thread(Run) { IsBackground = true }.Start();
		return true;
	}

	public bool DoClose() { state = 0; phase = Phase.None; return true; }
	public void AbortPractice() { aborted = true; }
	public int GetConnectionState() { return state; }
	public string GetDeviceSerial() { return serial; }
	public bool EvmevelClockIsValid() { return Device != null; }
	public DateTime GetPCTimeNow() { return Device.Now; }
	public bool AllowSetPCTime() { return state != 0 && phase == Phase.EndDownData; }
	public void StartSynchronizationTime() { Device.Offset = TimeSpan.Zero; }
	/// <summary>The clock phase lasts one tick: after it the practice is finished.</summary>
	public void OnEvmevelClockTick() { if (phase == Phase.EndDownData) phase = Phase.Finished; }
	public bool IsInPractice() { return phase == Phase.Practice; }
	public bool IsEndDownData() { return phase == Phase.EndDownData; }
	public bool IsPracticeFinished() { return phase == Phase.Finished; }
	/// <summary>Tells the reader its records were taken: it erases them (sent at once, so nothing queues).</summary>
	public void TellEvmevelPracticeFinished() { if (Device != null) Device.Records.Clear(); }
	public int GetPacketSendQueueCount() { return 0; }

	public override string GetSerial() { return serial; }
	public override string GetTitle() { return null; }
	public override string GetDescription() { return null; }
	public override DateTime GetTimestamp() { return time; }
	public override IEnumerable<string> GetEntries() { return entries; }

	void Run()
	{
		Reader reader = Device;
		listener.OnOpenDevice(this, EventArgs.Empty);
		listener.OnFinishPractice(this, new StatusArgs(reader != null));
		if (reader == null) return;
		phase = Phase.Practice;
		serial = reader.Serial;
		time = reader.Now;
		entries.Clear();
		listener.OnPracticeStarted(this, EventArgs.Empty);
		for (int i = 0; i < reader.Records.Count && !aborted; i++)
		{
			entries.Add(reader.Records[i]);
			listener.OnPracticeProgress(this, new DataArgs(100 * (i + 1) / reader.Records.Count));
		}
		phase = Phase.EndDownData;
		listener.OnPracticeFinished(this, new StatusArgs(!aborted));
	}
}
