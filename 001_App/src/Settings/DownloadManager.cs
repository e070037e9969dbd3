/*
 * Runs the download service: it keeps a list of local download interfaces (serial, USB, USB cable
 * and collector USB) plus five network or link listeners, and keeps them in step with the
 * CommCenter configuration. The constructor registers OnRefreshTick as a status handler. Each time
 * it runs, it uploads pending program files and then calls EnsureDownloads. EnsureDownloads drops
 * interfaces that are disabled, not ready or on the wrong port, and starts the ones that are
 * enabled. Every device payload goes through HandlePayload, which queues records for the database
 * before passing them to the base class. A live session borrows an interface out of the shared
 * list through TakeInterface and gives it back through ReleaseInterface.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Threading;

using App.Protocol;

using App.Usb;

using ApplicationConfig;

using App.Hardware;

using App.Commands;

using App.Remote;

using App.Devices;

using App.Monitoring;

using App.Files;
using App.Messages;
using App.Resources2;
using Priteren.GolComm.Properties;

namespace App.Settings
{
	public class DownloadManager : MonitorServiceBase, DownloadSession.IDownloadSessionHost, Connection.IConnectionHandler
	{
		/// <summary>
		/// Despite its name, this returns the process configuration from the shared AppContext. It
		/// is read again on every access, and UploadPendingFiles takes its UserCode and Password
		/// from it for each login.
		/// </summary>
		public CConfigProcess NotifyStatusChanged
		{
			get
			{
				return (App.Monitoring.AppContext.Get().Process);
			}
		}
		/// <summary>
		/// Fetched from AppContext on every access, so a configuration change takes effect at the
		/// next EnsureDownloads pass without restarting the service.
		/// </summary>
		public CConfigCommCenter CommCenter
		{
			get
			{
				return (App.Monitoring.AppContext.Get().CommCenter);
			}
		}
		/// <summary>
		/// The service identifies itself by the configured server process port.
		/// </summary>
		public override int CurrentId
		{
			get
			{
				return (this.CommCenter.ServerProcessPort);
			}
		}
		// Interfaces
		private List<IMonitor> liInterfaces = new List<IMonitor>();

		// Download
		private ActiveGuardLink downloadActiveGuard = new ActiveGuardLink();
		/// <summary>
		/// Together with downloadActiveGuard, these five links sit outside liInterfaces.
		/// StartConfiguredDownloads starts them, EnsureDownloads checks them against the
		/// configuration, and StopAllInterfaces calls their Ready or Reconnect methods.
		/// </summary>
		private CollectorNetLink downloadNetCollector = new CollectorNetLink();
		private FileTransferHandler downloadNetGPS = new FileTransferHandler();
		private NetLink downloadNet = new NetLink();
		private M8000Link downloadM8000 = new M8000Link();

		// Live
		private LiveSession live;
		/// <summary>
		/// Makes the first EnsureDownloads call run Sender.CheckDownload exactly once; Stop runs it
		/// again when shutting down.
		/// </summary>
		private bool bFirstLoopConnect = true;
		/// <summary>
		/// Hooking OnRefreshTick here ties uploads and interface reconciliation to the base class's
		/// status callbacks.
		/// </summary>
		public DownloadManager() : base(StringTable.ServiceTitle(), ConnectionMode.Direct)
		{
			base.AddStatusHandler(new EventHandler(this.OnRefreshTick));
		}
		/// <summary>
		/// The registrar's completion is routed into HandlePayload, so its result is queued like
		/// any other device payload.
		/// </summary>
		protected void RegisterCollector(UsbKeyDevice device)
		{
			CollectorRegistrar registrar = new CollectorRegistrar();
			registrar.Completed = (EventHandler)Delegate.Combine(registrar.Completed, new EventHandler(this.HandlePayload));
			registrar.Register(device);
		}
		protected void RegisterInterface(IMonitor monitor)
		{
			InterfaceRegistrar registrar = new InterfaceRegistrar();
			registrar.Completed = (EventHandler)Delegate.Combine(registrar.Completed, new EventHandler(this.HandlePayload));
			registrar.Register(monitor);
		}
		/// <summary>
		/// Reacts to a state change raised by an interface's EventRelay; senders of any other type
		/// are ignored. Collector USB kinds go to RegisterCollector. The cast to UsbKeyDevice
		/// matches what CreateInterface builds for that kind.
		/// </summary>
		protected void HandleInterfaceEvent(object sender, EventArgs e)
		{
			if (sender is EventRelay)
			{
				IMonitor monitor = ((EventRelay)sender).Source;
				ItemRecord item = monitor.Connection.Item;
				DeviceKind kind = ProtocolUtilities.NormalizeConnectionType(item.Kind);
				if (kind == DeviceKind.CollectorUSB)
				{
					this.RegisterCollector((UsbKeyDevice)monitor);
					return;
				}
				this.RegisterInterface(((EventRelay)sender).Source);
			}
		}
		/// <summary>
		/// True only while a live session holds a device whose connection kind equals the argument.
		/// The kinds are compared after normalizing.
		/// </summary>
		protected bool IsConnected(DeviceKind _interface)
		{
			bool result = false;
			if (live != null && live.Device != null && live.Device.Connection != null)
			{
				if (ProtocolUtilities.NormalizeConnectionType(live.Device.Connection.Item.Kind) == ProtocolUtilities.NormalizeConnectionType(_interface))
				{
					result = true;
				}
			}
			return result;
		}
		/// <summary>
		/// Returns the first listed interface whose queried kind matches after normalizing, or
		/// null. Each candidate is asked through ReadStatus with a 1000 timeout, so one lookup can
		/// wait on several devices. The list is not locked here.
		/// </summary>
		protected IMonitor FindInterface(DeviceKind _interface)
		{
			DeviceKind kind = ProtocolUtilities.NormalizeConnectionType(_interface);
			TypeMatcher matcher = new TypeMatcher(kind);
			return this.liInterfaces.Find(new Predicate<IMonitor>(matcher.Matches));
		}
		/// <summary>
		/// Builds an interface for the normalized kind. Serial ports become the COM prefix plus the
		/// number, for example port 3 gives the prefix followed by "3". Only an interface that
		/// reports IsReady is wired to this manager's handlers, added to the list and announced.
		/// Otherwise the method returns null, and an unknown kind throws.
		/// </summary>
		protected IMonitor CreateInterface(DeviceKind _interface, int port)
		{
			IMonitor interface2 = null;
			switch (ProtocolUtilities.NormalizeConnectionType(_interface))
			{
			case DeviceKind.DownloadISerial:
				interface2 = new SerialInterface(StringTable.ComPortPrefix() + port.ToString());
				((IUsbPort)interface2).HasKey();
				break;
			case DeviceKind.DownloadIUSB:
				interface2 = new UsbInterface(port);
				// When the USB interface finds no key, a LegacyDevice on the same port is tried in
				// its place.
				if (!((IUsbPort)interface2).HasKey())
				{
					interface2 = new LegacyDevice(port);
					((IUsbPort)interface2).HasKey();
				}
				break;
			case DeviceKind.USBCable1Wire:
				// In automatic mode the cable interface is created without a port name and the
				// configured port is ignored.
				if (this.CommCenter.DownloadUSBCableAutomaticPort)
				{
					interface2 = new UsbCableInterface();
				}
				else
				{
					interface2 = new UsbCableInterface(StringTable.ComPortPrefix() + port.ToString());
				}
				((IUsbPort)interface2).HasKey();
				break;
			case DeviceKind.CollectorUSB:
				interface2 = new UsbKeyDevice();
				((IUsbPort)interface2).HasKey();
				break;
			default:
				throw new Exception(string.Format(Resources.errUnknownInterface, _interface.ToString()));
			}
			if (interface2 != null && interface2.IsReady())
			{
				interface2.Receive = (EventHandler)Delegate.Combine(interface2.Receive, new EventHandler(this.HandlePayload));
				EventRelay relay = interface2.Connection;
				relay.StateChanged = (EventHandler)Delegate.Combine(relay.StateChanged, new EventHandler(this.HandleInterfaceEvent));
				relay.PackageReceived = (PackageCallback)Delegate.Combine(relay.PackageReceived, new PackageCallback(this.BroadcastStatus));
				// Locked because TakeInterface and ReleaseInterface change the same list when a
				// live session borrows or returns an interface.
				lock (this.liInterfaces)
				{
					this.liInterfaces.Add(interface2);
				}
				// Announces the new interface through the normal payload path. The second value
				// must be a ushort, because HandlePayload unboxes Values[1] as ushort.
				this.HandlePayload(this, new ValueEventArgs(new object[]
				{
					interface2.Connection.Item,
					(ushort)0
				}));
			}
			else
			{
				interface2 = null;
			}
			return interface2;
		}
		/// <summary>
		/// Closes the interface, unhooks this manager's handlers and removes it from the list.
		/// Finding nothing still counts as success, so false means only that an exception occurred.
		/// </summary>
		protected bool DisconnectInterface(DeviceKind _interface)
		{
			bool result;
			try
			{
				IMonitor @interface = this.FindInterface(_interface);
				if (@interface != null)
				{
					@interface.Closed();
					EventRelay relay = @interface.Connection;
					relay.StateChanged = (EventHandler)Delegate.Remove(relay.StateChanged, new EventHandler(this.HandleInterfaceEvent));
					relay.PackageReceived = (PackageCallback)Delegate.Remove(relay.PackageReceived, new PackageCallback(this.BroadcastStatus));
					lock (this.liInterfaces)
					{
						this.liInterfaces.Remove(@interface);
					}
				}
				result = true;
			}
			catch
			{
				result = false;
			}
			return result;
		}
		/// <summary>
		/// An interface of this kind that already exists on the requested port is left alone and
		/// counts as success. If it exists on another port, the call fails with InterfaceLocked
		/// unless the port is -1, which means automatic. For example, an existing serial interface
		/// on 3 with a request for 5 fails and is logged. No interface is created while the live
		/// session holds one of this kind.
		/// </summary>
		protected bool ConnectInterface(DeviceKind _interface, int port)
		{
			bool result;
			try
			{
				IMonitor @interface = this.FindInterface(_interface);
				if (@interface != null)
				{
					if (@interface.Connection.Item.NumericId != port && port != -1)
					{
						throw new Exception(StringTable.InterfaceLocked());
					}
				}
				if (@interface == null && !this.IsConnected(_interface))
				{
					@interface = this.CreateInterface(_interface, port);
					if (@interface == null)
					{
						// A bare exception sends control to the catch below, which logs
						// errStartingInterface and returns false.
						throw new Exception();
					}
					if (this.CommCenter.EnableHandshakeGuardusG)
					{
						// Handshake steps are added in this order, each with 650 as its parameter.
						// The 9600 variant is added only when the interface reports IsSupported.
						@interface.Connection.Handshakes.Add(new HandshakeStep(Option.GuardusG, 650));
						if (@interface.IsSupported())
						{
							@interface.Connection.Handshakes.Add(new HandshakeStep(Option.GuardusG9600, 650));
						}
					}
					if (this.CommCenter.EnableHandshakeGuardusT)
					{
						@interface.Connection.Handshakes.Add(new HandshakeStep(Option.GuardusT, 650));
					}
					if (this.CommCenter.EnableHandshakeThePipe)
					{
						@interface.Connection.Handshakes.Add(new HandshakeStep(Option.ThePipe, 650));
					}
					FileLogger.WriteFormatted(this, Resources.StartingInterface, new object[]
					{
						Resources.ResourceManager.GetString(_interface.ToString())
					});
				}
				result = true;
			}
			catch
			{
				result = false;
				FileLogger.WriteFormatted(this, Resources.errStartingInterface, new object[]
				{
					_interface.ToString()
				});
			}
			return result;
		}
		/// <summary>
		/// Reconciles the running interfaces and links with the configuration and reports whether
		/// every step succeeded. The results are combined with the non-short-circuit &amp;=, so a
		/// failed step never skips later ones.
		/// </summary>
		protected bool EnsureDownloads()
		{
			bool state = true;
			if (bFirstLoopConnect)
			{
				bFirstLoopConnect = false;
				try
				{
					Sender.CheckDownload();
				}
				catch
				{
				}
			}
			// The loop walks backwards because DisconnectInterface removes entries from this same
			// list.
			for (int i = this.liInterfaces.Count - 1; i >= 0; i--)
			{
				IMonitor @interface = this.liInterfaces[i];
				ItemRecord item = @interface.Connection.Item;
				switch (ProtocolUtilities.NormalizeConnectionType(item.Kind))
				{
				case DeviceKind.DownloadISerial:
					// If the port setting changes from 3 to 5, the item's NumericId of 3 no longer
					// matches, so the interface is dropped here. StartConfiguredDownloads then
					// finds none and creates a new one on port 5.
					if (!this.CommCenter.DownloadSerialEnabled || !@interface.IsReady() || @interface.Connection.Item.NumericId != this.CommCenter.DownloadSerialPort)
					{
						state &= this.DisconnectInterface(DeviceKind.DownloadISerial);
					}
					break;
				case DeviceKind.DownloadIUSB:
					if (!this.CommCenter.DownloadUSBEnabled || !@interface.IsReady())
					{
						state &= this.DisconnectInterface(DeviceKind.DownloadIUSB);
					}
					break;
				case DeviceKind.USBCable1Wire:
					// The port is compared only when automatic port selection is off; in automatic
					// mode any cable port is kept.
					if (!this.CommCenter.DownloadUSBCableEnabled || !@interface.IsReady() || (!this.CommCenter.DownloadUSBCableAutomaticPort && @interface.Connection.Item.NumericId != this.CommCenter.DownloadUSBCablePort))
					{
						state &= this.DisconnectInterface(DeviceKind.USBCable1Wire);
					}
					break;
				case DeviceKind.CollectorUSB:
					if (!this.CommCenter.DownloadCollectorEnabled || !@interface.IsReady())
					{
						state &= this.DisconnectInterface(DeviceKind.CollectorUSB);
					}
					break;
				}
			}
			// For each network link, Ready is called on a link that is connected but has been
			// disabled, or whose configured port no longer equals GetPort.
			if (!this.CommCenter.DownloadActiveGuardEnabled || this.CommCenter.DownloadActiveGuardPort != this.downloadActiveGuard.GetPort())
			{
				if (this.downloadActiveGuard.IsConnected())
				{
					state &= this.downloadActiveGuard.Ready();
				}
			}
			if (!this.CommCenter.DownloadCollectorNetEnabled || this.CommCenter.DownloadCollectorNetPort != this.downloadNetCollector.GetPort())
			{
				if (this.downloadNetCollector.IsConnected())
				{
					state &= this.downloadNetCollector.Ready();
				}
			}
			if (!this.CommCenter.DownloadGPSEnabled || this.CommCenter.DownloadGPSPort != this.downloadNetGPS.GetPort())
			{
				if (this.downloadNetGPS.IsConnected())
				{
					state &= this.downloadNetGPS.Ready();
				}
			}
			if (!this.CommCenter.DownloadNetEnabled || this.CommCenter.DownloadNetPort != this.downloadNet.GetPort())
			{
				if (this.downloadNet.IsConnected())
				{
					state &= this.downloadNet.Ready();
				}
			}
			// M8000 has no port setting, so only its enable flag is checked, and Reconnect is
			// called rather than Ready.
			if (!this.CommCenter.DownloadM8000Enabled && this.downloadM8000.IsConnected())
			{
				state &= this.downloadM8000.Reconnect();
			}
			// The single & ensures StartConfiguredDownloads runs even after an earlier failure.
			return state & this.StartConfiguredDownloads();
		}
		/// <summary>
		/// Starts every enabled interface and every enabled link that is not yet connected, passing
		/// HandlePayload as each link's payload callback. USB and collector pass port 0. The USB
		/// cable passes -1 in automatic mode, so ConnectInterface accepts an existing cable
		/// interface on any port.
		/// </summary>
		protected bool StartConfiguredDownloads()
		{
			bool state = true;
			if (this.CommCenter.DownloadSerialEnabled)
			{
				state &= this.ConnectInterface(DeviceKind.DownloadISerial, this.CommCenter.DownloadSerialPort);
			}
			if (this.CommCenter.DownloadUSBEnabled)
			{
				state &= this.ConnectInterface(DeviceKind.DownloadIUSB, 0);
			}
			if (this.CommCenter.DownloadUSBCableEnabled)
			{
				state &= this.ConnectInterface(DeviceKind.USBCable1Wire, this.CommCenter.DownloadUSBCableAutomaticPort ? -1 : this.CommCenter.DownloadUSBCablePort);
			}
			if (this.CommCenter.DownloadCollectorEnabled)
			{
				state &= this.ConnectInterface(DeviceKind.CollectorUSB, 0);
			}
			if (this.CommCenter.DownloadActiveGuardEnabled && !this.downloadActiveGuard.IsConnected())
			{
				state &= this.downloadActiveGuard.Start(this.CommCenter.DownloadActiveGuardPort, new EventHandler(this.HandlePayload));
			}
			if (this.CommCenter.DownloadGPSEnabled && !this.downloadNetGPS.IsConnected())
			{
				state &= this.downloadNetGPS.Start(this.CommCenter.DownloadGPSPort, new EventHandler(this.HandlePayload));
			}
			if (this.CommCenter.DownloadCollectorNetEnabled && !this.downloadNetCollector.IsConnected())
			{
				state &= this.downloadNetCollector.Start(this.CommCenter.DownloadCollectorNetPort, new EventHandler(this.HandlePayload));
			}
			if (this.CommCenter.DownloadNetEnabled && !this.downloadNet.IsConnected())
			{
				state &= this.downloadNet.Start(this.CommCenter.DownloadNetPort, new EventHandler(this.HandlePayload));
			}
			if (this.CommCenter.DownloadM8000Enabled && !this.downloadM8000.IsConnected())
			{
				state &= this.downloadM8000.Start(new EventHandler(this.HandlePayload));
			}
			return state;
		}
		/// <summary>
		/// Asks each listed interface for its kind through ReadStatus, with the header reused
		/// across iterations, and disconnects by that kind. It then calls Ready or Reconnect on all
		/// five links whatever their enable flags. Any exception makes the result false.
		/// </summary>
		protected bool StopAllInterfaces()
		{
			bool result = true;
			try
			{
				MessageHeader e = default(MessageHeader);
				int num = this.liInterfaces.Count;
				for (int i = num - 1; i >= 0; i--)
				{
					IMonitor @interface = this.liInterfaces[i];
					@interface.ReadStatus(ref e, 1000);
					result &= this.DisconnectInterface(e.GetKind());
				}
				result &= this.downloadActiveGuard.Ready();
				result &= this.downloadNetCollector.Ready();
				result &= this.downloadNetGPS.Ready();
				result &= this.downloadNet.Ready();
				result &= this.downloadM8000.Reconnect();
			}
			catch
			{
				result = false;
			}
			return result;
		}
		/// <summary>
		/// Values[0] carries the payload object and Values[1] a ushort. CollectorDevice and
		/// ItemRecord payloads are added to PendingCommands only while the database is active.
		/// Errors are swallowed, and the base handler runs in every case.
		/// </summary>
		protected override void HandlePayload(object sender, EventArgs e)
		{
			try
			{
				object obj = ((ValueEventArgs)e).Values[0];
				ushort num = (ushort)((ValueEventArgs)e).Values[1];
				if (this.Database.Active && (obj is CollectorDevice || obj is ItemRecord))
				{
					// This behaves like a lock statement on PendingCommands. Exit runs only if
					// Enter actually took the lock.
					bool lockTaken = false;
					object @lock;
					object obj2 = @lock = this.PendingCommands;
					try
					{
						Monitor.Enter(@lock, ref lockTaken);
						this.PendingCommands.Add(obj);
					}
					finally
					{
						if (lockTaken)
						{
							Monitor.Exit(obj2);
						}
					}
				}
			}
			catch (Exception)
			{
			}
			base.HandlePayload(sender, e);
		}
		/// <summary>
		/// Dispatches a new connection by its job type. A Live job replaces conn with a started
		/// DownloadSession on the same packet. Client jobs get the current state through
		/// OnTaskCreated, and ActionRequest is accepted unchanged. Any other type is closed, conn
		/// is nulled and the method returns false.
		/// </summary>
		public override bool TryRegisterTask(ref Connection conn)
		{
			bool result = true;
			try
			{
				CommandPacket packet = conn.GetConnection();
				switch (conn.JobType)
				{
				case Sequence.Live:
					conn = new DownloadSession();
					conn.Handler = this;
					conn.SetConnection(packet);
					conn.Start();
					// Only one LiveSession exists at a time. A second Live job keeps this manager
					// as its handler, and those handler methods do nothing. ReleaseInterface
					// clears the field.
					if (this.live != null)
					{
						break;
					}
					// The live session takes interfaces out of the shared list through
					// TakeInterface and returns them through ReleaseInterface. Its change events
					// feed HandlePayload.
					this.live = new LiveSession((DownloadSession)conn, this);
					this.live.SetChangedHandler((EventHandler)Delegate.Combine(this.live.GetChangedHandler(), new EventHandler(this.HandlePayload)));
					this.live.Factory = new LiveSession.StateFactory(this.TakeInterface);
					this.live.Releaser = new LiveSession.StateCallback(this.ReleaseInterface);
					conn.Handler = this.live;
					break;
				case Sequence.Client:
					this.OnTaskCreated((Session)(object)conn);
					break;
				case Sequence.ActionRequest:
					break;
				default:
					conn.Error = ProtocolError.InvalidType;
					conn.GetConnection().Closed();
					conn = null;
					result = false;
					break;
				}
			}
			catch (Exception)
			{
				result = false;
			}
			return result;
		}
		/// <summary>
		/// Seeds a new client with the current state: one item per listed interface, plus the
		/// context of each enabled link, all enqueued with 0 as the second argument before the base
		/// handling.
		/// </summary>
		protected override void OnTaskCreated(Session cli)
		{
			for (int i = 0; i < this.liInterfaces.Count; i++)
			{
				cli.Enqueue((IPacketComparable)this.liInterfaces[i].Connection.Item, 0);
			}
			if (this.CommCenter.DownloadActiveGuardEnabled)
			{
				cli.Enqueue((IPacketComparable)this.downloadActiveGuard.GetContext(), 0);
			}
			if (this.CommCenter.DownloadCollectorNetEnabled)
			{
				cli.Enqueue((IPacketComparable)this.downloadNetCollector.GetContext(), 0);
			}
			if (this.CommCenter.DownloadGPSEnabled)
			{
				cli.Enqueue((IPacketComparable)this.downloadNetGPS.GetContext(), 0);
			}
			if (this.CommCenter.DownloadNetEnabled)
			{
				cli.Enqueue((IPacketComparable)this.downloadNet.GetContext(), 0);
			}
			if (this.CommCenter.DownloadM8000Enabled)
			{
				cli.Enqueue((IPacketComparable)this.downloadM8000.Session(), 0);
			}
			base.OnTaskCreated(cli);
		}
		/// <summary>
		/// Passes a serial from an interface's PackageReceived event to every Live task. The loop
		/// walks backwards, and a failure on one task is ignored so the remaining tasks still get
		/// the serial.
		/// </summary>
		public void BroadcastStatus(DeviceSerial serial)
		{
			try
			{
				for (int i = this.GetActiveTasks().Count - 1; i >= 0; i--)
				{
					try
					{
						if (this.GetActiveTasks()[i].JobType == Sequence.Live)
						{
							((DownloadSession)(object)this.GetActiveTasks()[i]).SetSerial(serial);
						}
					}
					catch
					{
					}
				}
			}
			catch (Exception)
			{
			}
		}
		/// <summary>
		/// Deletes the first update-pattern file whose enterprise, reader and server codes and both
		/// program date-times match dau. It returns UpToDate if a program-pattern file matches on
		/// the same five fields, Ready if none does, and Failed on any exception. It performs the
		/// same steps as SendRaw.
		/// </summary>
		private DownloadSession.DownloadStatus CheckUploadFile(FileRecord dau)
		{
			DownloadSession.DownloadStatus result = DownloadSession.DownloadStatus.Ready;
			try
			{
				string[] files = Directory.GetFiles(this.CommCenter.PathProgram, StringTable.UpdateFilePattern());
				if (files.Length > 0)
				{
					// One FileRecord is reused, and each Load overwrites it with the next file's
					// contents.
					FileRecord upDate = default(FileRecord);
					foreach (string path in files)
					{
						upDate.Load(path);
						if (dau.GetEnterpriseCode() == upDate.GetEnterpriseCode() && dau.GetReaderCode() == upDate.GetReaderCode() && dau.GetServerCode() == upDate.GetServerCode() && dau.GetDateTimeProgram() == upDate.GetDateTimeProgram() && dau.GetDateTimeToProgram() == upDate.GetDateTimeToProgram())
						{
							File.Delete(path);
							break;
						}
					}
				}
				files = Directory.GetFiles(this.CommCenter.PathProgram, StringTable.ProgramFilePattern());
				if (files.Length > 0)
				{
					FileRecord depeet = default(FileRecord);
					foreach (string path2 in files)
					{
						depeet.Load(path2);
						if (dau.GetEnterpriseCode() == depeet.GetEnterpriseCode() && dau.GetReaderCode() == depeet.GetReaderCode() && dau.GetServerCode() == depeet.GetServerCode() && dau.GetDateTimeProgram() == depeet.GetDateTimeProgram() && dau.GetDateTimeToProgram() == depeet.GetDateTimeToProgram())
						{
							result = DownloadSession.DownloadStatus.UpToDate;
							break;
						}
					}
				}
			}
			catch (Exception)
			{
				result = DownloadSession.DownloadStatus.Failed;
			}
			return result;
		}
		/// <summary>
		/// Removes the matching interface from the list under the lock, so EnsureDownloads neither
		/// checks nor disconnects it while the live session owns it. The connection is suspended
		/// and this manager's handlers are removed. Returns null when nothing matches.
		/// </summary>
		private IMonitor TakeInterface(DeviceKind _interface)
		{
			IMonitor monitor = null;
			lock (this.liInterfaces)
			{
				DeviceKind kind = ProtocolUtilities.NormalizeConnectionType(_interface);
				TypeMatcher matcher = new TypeMatcher(kind);
				monitor = this.liInterfaces.Find(new Predicate<IMonitor>(matcher.Matches));
				this.liInterfaces.Remove(monitor);
			}
			if (monitor != null)
			{
				monitor.Connection.Suspend();
				EventRelay relay = monitor.Connection;
				relay.StateChanged = (EventHandler)Delegate.Remove(relay.StateChanged, new EventHandler(this.HandleInterfaceEvent));
				relay.PackageReceived = (PackageCallback)Delegate.Remove(relay.PackageReceived, new PackageCallback(this.BroadcastStatus));
			}
			return monitor;
		}
		private void ReleaseInterface(IMonitor monitor)
		{
			if (monitor != null)
			{
				lock (this.liInterfaces)
				{
					// The Contains check keeps a monitor from being listed twice and getting its
					// handlers attached twice.
					if (!this.liInterfaces.Contains(monitor))
					{
						monitor.Connection.Resume();
						EventRelay relay = monitor.Connection;
						relay.StateChanged = (EventHandler)Delegate.Combine(relay.StateChanged, new EventHandler(this.HandleInterfaceEvent));
						relay.PackageReceived = (PackageCallback)Delegate.Combine(relay.PackageReceived, new PackageCallback(this.BroadcastStatus));
						this.liInterfaces.Add(monitor);
					}
				}
			}
			// Cleared even when monitor is null, so the next Live job can create a fresh
			// LiveSession.
			this.live = null;
		}
		/// <summary>
		/// Tries every upload-pattern file in the program folder. The endpoint comes from the
		/// file's host and port, and IPAddress.Parse accepts only a literal address. The file is
		/// deleted only after the key check, login and RequestSend all succeed; otherwise it stays
		/// for the next attempt. A single session object is reused for all files.
		/// </summary>
		protected void UploadPendingFiles()
		{
			try
			{
				string[] files = Directory.GetFiles(this.CommCenter.PathProgram, StringTable.UploadFilePattern());
				FileRecord record = default(FileRecord);
				DownloadSession session = new DownloadSession();
				foreach (string path in files)
				{
					try
					{
						if (!record.Load(path))
						{
							throw new Exception();
						}
						((Connection)session).SetConnection(new RemoteEndpoint(IPAddress.Parse(record.GetHost()), record.GetPort()));
						((Connection)session).GetConnection().Delay(60000);
						if (!((Connection)session).GetConnection().HasKey())
						{
							throw new Exception();
						}
						if (!session.Login(record.GetEnterpriseCode(), this.NotifyStatusChanged.UserCode, this.NotifyStatusChanged.Password))
						{
							throw new Exception();
						}
						if (!session.RequestSend(record))
						{
							throw new Exception();
						}
						File.Delete(path);
					}
					catch
					{
					}
					// Logout and close run after every file, successful or not, so the reused
					// session starts fresh for the next one.
					session.Logout();
					((Connection)session).GetConnection().Closed();
				}
			}
			catch (Exception)
			{
			}
		}
		/// <summary>
		/// Uploads run before reconciliation in each refresh.
		/// </summary>
		protected void OnRefreshTick(object sender, EventArgs e)
		{
			this.UploadPendingFiles();
			this.EnsureDownloads();
		}
		// Overrides
		protected override string LocalizeText(string text)
		{
			// Returns the text unchanged when no resource of that name exists.
			return Resources.ResourceManager.GetString(text) ?? text;
		}
		public override bool Start2()
		{
			bool result = base.Start2();
			return result;
		}
		/// <summary>
		/// Stops the base service first, then the interfaces and links, and finally runs
		/// CheckDownload, ignoring its errors.
		/// </summary>
		public override bool Stop()
		{
			bool state = base.Stop();
			state &= this.StopAllInterfaces();
			try
			{
				Sender.CheckDownload();
			}
			catch
			{
			}
			return state;
		}
		/// <summary>
		/// These IDownloadSessionHost members return Unknown and have no other effect; out
		/// parameters are set to false or 0.
		/// </summary>
		DownloadSession.DownloadStatus DownloadSession.IDownloadSessionHost.Connect(DeviceKind _interface)
		{
			return DownloadSession.DownloadStatus.Unknown;
		}
		DownloadSession.DownloadStatus DownloadSession.IDownloadSessionHost.CurrentId()
		{
			return DownloadSession.DownloadStatus.Unknown;
		}
		DownloadSession.DownloadStatus DownloadSession.IDownloadSessionHost.Start2()
		{
			return DownloadSession.DownloadStatus.Unknown;
		}
		DownloadSession.DownloadStatus DownloadSession.IDownloadSessionHost.Standby(uint key_id)
		{
			return DownloadSession.DownloadStatus.Unknown;
		}
		DownloadSession.DownloadStatus DownloadSession.IDownloadSessionHost.Stop()
		{
			return DownloadSession.DownloadStatus.Unknown;
		}
		DownloadSession.DownloadStatus DownloadSession.IDownloadSessionHost.Authenticate(RequestHeader header)
		{
			return DownloadSession.DownloadStatus.Unknown;
		}
		DownloadSession.DownloadStatus DownloadSession.IDownloadSessionHost.GetActiveTasks()
		{
			return DownloadSession.DownloadStatus.Unknown;
		}
		DownloadSession.DownloadStatus DownloadSession.IDownloadSessionHost.Database()
		{
			return DownloadSession.DownloadStatus.Unknown;
		}
		DownloadSession.DownloadStatus DownloadSession.IDownloadSessionHost.IsRunning()
		{
			return DownloadSession.DownloadStatus.Unknown;
		}
		DownloadSession.DownloadStatus DownloadSession.IDownloadSessionHost.Transmit(Reserved _state)
		{
			return DownloadSession.DownloadStatus.Unknown;
		}
		DownloadSession.DownloadStatus DownloadSession.IDownloadSessionHost.ListFiles(ref List<DownloadSession.SessionItem> _states)
		{
			return DownloadSession.DownloadStatus.Unknown;
		}
		DownloadSession.DownloadStatus DownloadSession.IDownloadSessionHost.StopEvent()
		{
			return DownloadSession.DownloadStatus.Unknown;
		}
		DownloadSession.DownloadStatus DownloadSession.IDownloadSessionHost.BuildMutexSecurity()
		{
			return DownloadSession.DownloadStatus.Unknown;
		}
		DownloadSession.DownloadStatus DownloadSession.IDownloadSessionHost.Identify()
		{
			return DownloadSession.DownloadStatus.Unknown;
		}
		DownloadSession.DownloadStatus DownloadSession.IDownloadSessionHost.ReadCard(ref DataHeader _state)
		{
			return DownloadSession.DownloadStatus.Unknown;
		}
		DownloadSession.DownloadStatus DownloadSession.IDownloadSessionHost.Send(FileRecord d)
		{
			return DownloadSession.DownloadStatus.Unknown;
		}
		/// <summary>
		/// Same lookup and deletion as CheckUploadFile, with the same Ready, UpToDate and Failed
		/// results.
		/// </summary>
		DownloadSession.DownloadStatus DownloadSession.IDownloadSessionHost.SendRaw(FileRecord dau)
		{
			DownloadSession.DownloadStatus result = DownloadSession.DownloadStatus.Ready;
			try
			{
				string[] files = Directory.GetFiles(this.CommCenter.PathProgram, StringTable.UpdateFilePattern());
				if (files.Length > 0)
				{
					FileRecord upDate = default(FileRecord);
					foreach (string path in files)
					{
						upDate.Load(path);
						if (dau.GetEnterpriseCode() == upDate.GetEnterpriseCode() && dau.GetReaderCode() == upDate.GetReaderCode() && dau.GetServerCode() == upDate.GetServerCode() && dau.GetDateTimeProgram() == upDate.GetDateTimeProgram() && dau.GetDateTimeToProgram() == upDate.GetDateTimeToProgram())
						{
							File.Delete(path);
							break;
						}
					}
				}
				files = Directory.GetFiles(this.CommCenter.PathProgram, StringTable.ProgramFilePattern());
				if (files.Length > 0)
				{
					FileRecord depeet = default(FileRecord);
					foreach (string path2 in files)
					{
						depeet.Load(path2);
						if (dau.GetEnterpriseCode() == depeet.GetEnterpriseCode() && dau.GetReaderCode() == depeet.GetReaderCode() && dau.GetServerCode() == depeet.GetServerCode() && dau.GetDateTimeProgram() == depeet.GetDateTimeProgram() && dau.GetDateTimeToProgram() == depeet.GetDateTimeToProgram())
						{
							result = DownloadSession.DownloadStatus.UpToDate;
							break;
						}
					}
				}
			}
			catch (Exception)
			{
				result = DownloadSession.DownloadStatus.Failed;
			}
			return result;
		}
		DownloadSession.DownloadStatus DownloadSession.IDownloadSessionHost.IsPresent(out bool saved)
		{
			saved = false;
			return DownloadSession.DownloadStatus.Unknown;
		}
		DownloadSession.DownloadStatus DownloadSession.IDownloadSessionHost.IsReady(out bool saved)
		{
			saved = false;
			return DownloadSession.DownloadStatus.Unknown;
		}
		DownloadSession.DownloadStatus DownloadSession.IDownloadSessionHost.TryCheckPin(string command, out bool saved)
		{
			saved = false;
			return DownloadSession.DownloadStatus.Unknown;
		}
		DownloadSession.DownloadStatus DownloadSession.IDownloadSessionHost.LocalizeText(string text)
		{
			return DownloadSession.DownloadStatus.Unknown;
		}
		DownloadSession.DownloadStatus DownloadSession.IDownloadSessionHost.Unlock()
		{
			return DownloadSession.DownloadStatus.Unknown;
		}
		DownloadSession.DownloadStatus DownloadSession.IDownloadSessionHost.ReadCounter(out ushort number)
		{
			number = 0;
			return DownloadSession.DownloadStatus.Unknown;
		}
		DownloadSession.DownloadStatus DownloadSession.IDownloadSessionHost.ReadStatusWord(out ushort number)
		{
			number = 0;
			return DownloadSession.DownloadStatus.Unknown;
		}
		DownloadSession.DownloadStatus DownloadSession.IDownloadSessionHost.ReadFlags()
		{
			return DownloadSession.DownloadStatus.Unknown;
		}
		/// <summary>
		/// Sessions that keep this manager as their handler get no reaction to change or close
		/// events.
		/// </summary>
		void Connection.IConnectionHandler.HandleSessionChanged(object terminal)
		{
		}
		void Connection.IConnectionHandler.HandleSessionClosed(object terminal)
		{
		}
		/// <summary>
		/// Appends each CommCenter setting in a fixed order. If reading any setting throws, the
		/// remaining ones are skipped and CfgError with the exception message is appended, so the
		/// output can be partial.
		/// </summary>
		public override string ToString()
		{
			string text = base.ToString();
			try
			{
				text += string.Format(StringTable.CfgPathUnlicenced(), this.CommCenter.PathUnlicenced.ToString());
				text += string.Format(StringTable.CfgHost(), this.CommCenter.Host.ToString());
				text += string.Format(StringTable.CfgServerProcessPort(), this.CommCenter.ServerProcessPort.ToString());
				text += string.Format(StringTable.CfgLocationAutomatic(), this.CommCenter.LocationAutomatic.ToString());
				text += string.Format(StringTable.CfgPath(), this.CommCenter.Path.ToString());
				text += string.Format(StringTable.CfgAutoStart(), this.CommCenter.AutoStart.ToString());
				text += string.Format(StringTable.CfgActive(), this.CommCenter.Active.ToString());
				text += string.Format(StringTable.CfgDownloadNetPort(), this.CommCenter.DownloadNetPort.ToString());
				text += string.Format(StringTable.CfgDownloadNetEnabled(), this.CommCenter.DownloadNetEnabled.ToString());
				text += string.Format(StringTable.CfgDownloadCollectorNetEnabled(), this.CommCenter.DownloadCollectorNetEnabled.ToString());
				text += string.Format(StringTable.CfgDownloadGPSEnabled(), this.CommCenter.DownloadGPSEnabled.ToString());
				text += string.Format(StringTable.CfgDownloadActiveGuardEnabled(), this.CommCenter.DownloadActiveGuardEnabled.ToString());
				text += string.Format(StringTable.CfgDownloadM8000Enabled(), this.CommCenter.DownloadM8000Enabled.ToString());
				text += string.Format(StringTable.CfgDownloadSerialPort(), this.CommCenter.DownloadSerialPort.ToString());
				text += string.Format(StringTable.CfgDownloadCollectorNetPort(), this.CommCenter.DownloadCollectorNetPort.ToString());
				text += string.Format(StringTable.CfgDownloadGPSPort(), this.CommCenter.DownloadGPSPort.ToString());
				text += string.Format(StringTable.CfgDownloadActiveGuardPort(), this.CommCenter.DownloadActiveGuardPort.ToString());
				text += string.Format(StringTable.CfgDownloadSerialEnabled(), this.CommCenter.DownloadSerialEnabled.ToString());
				text += string.Format(StringTable.CfgDownloadUSBEnabled(), this.CommCenter.DownloadUSBEnabled.ToString());
				text += string.Format(StringTable.CfgDownloadUSBCablePort(), this.CommCenter.DownloadUSBCablePort.ToString());
				text += string.Format(StringTable.CfgDownloadUSBCableAutomaticPort(), this.CommCenter.DownloadUSBCableAutomaticPort.ToString());
				text += string.Format(StringTable.CfgDownloadUSBCableEnabled(), this.CommCenter.DownloadUSBCableEnabled.ToString());
				text += string.Format(StringTable.CfgDownloadCollectorEnabled(), this.CommCenter.DownloadCollectorEnabled.ToString());
				text += string.Format(StringTable.CfgPathBackup(), this.CommCenter.PathBackup.ToString());
				text += string.Format(StringTable.CfgPathDownload(), this.CommCenter.PathDownload.ToString());
				text += string.Format(StringTable.CfgPathInvalid(), this.CommCenter.PathInvalid.ToString());
				text += string.Format(StringTable.CfgPathProgram(), this.CommCenter.PathProgram.ToString());
				text += string.Format(StringTable.CfgClearGuardusData(), this.CommCenter.ClearGuardusData.ToString());
				text += string.Format(StringTable.CfgSetGuardusClock(), this.CommCenter.SetGuardusClock.ToString());
				text += string.Format(StringTable.CfgPathDownloadCopy(), this.CommCenter.PathDownloadCopy.ToString());
				text += string.Format(StringTable.CfgMakeDownloadCopy(), this.CommCenter.MakeDownloadCopy.ToString());
				text += string.Format(StringTable.CfgPathDump(), this.CommCenter.PathDump.ToString());
				text += string.Format(StringTable.CfgEnableHandshakeGuardusT(), this.CommCenter.EnableHandshakeGuardusT.ToString());
				text += string.Format(StringTable.CfgEnableHandshakeGuardusG(), this.CommCenter.EnableHandshakeGuardusG.ToString());
				text += string.Format(StringTable.CfgEnableHandshakeThePipe(), this.CommCenter.EnableHandshakeThePipe.ToString());
			}
			catch (Exception ex)
			{
				text += string.Format(StringTable.CfgError(), ex.Message);
			}
			return text;
		}
		/// <summary>
		/// Wraps a kind so it can be used as a List predicate. Matches queries the device through
		/// ReadStatus with a 1000 timeout instead of reading the stored item, and compares both
		/// kinds after normalizing.
		/// </summary>
		private class TypeMatcher
		{
			private DeviceKind kind;
			public bool Matches(IMonitor monitor)
			{
				MessageHeader header = default(MessageHeader);
				monitor.ReadStatus(ref header, 1000);
				return ProtocolUtilities.NormalizeConnectionType(header.GetKind()) == ProtocolUtilities.NormalizeConnectionType(kind);
			}
			public TypeMatcher(DeviceKind kind)
			{
				this.kind = kind;
			}
		}
	}
}
